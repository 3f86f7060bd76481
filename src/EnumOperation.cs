/*
 * Reflection helpers for enums: one looks up a member by its exact name, and the other two read
 * the Description attribute, or any other attribute type, declared on the member behind a value.
 */
using System;

namespace TrackIt.Core.BLL
{
    public class EnumOperation
    {
        /// <summary>
        /// Function to get the Object type based on the string passed
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static T GetEnum<T>(string enumValue)
        {
            // Activator creates the zero value of the enum, and that value is returned when no
            // member name matches. The comparison is exact and case-sensitive, so for DayOfWeek
            // "Monday" gives Monday while "monday" gives Sunday.
            T enumItem = (T)Activator.CreateInstance(typeof(T));

            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (item.ToString() == enumValue)
                {
                    enumItem = item;
                    break;
                }
            }
            return enumItem;
        }
        public static string GetDescription<T>(T source)
        {
            object[] attributes = source.GetType().GetField(source.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            // Falls back to the member name when no Description attribute is present.
            if (attributes != null && attributes.Length > 0)
                return ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
            else
                return source.ToString();

        }

        public static Attr GetAttribute<T, Attr>(T source)
        {
            Attr[] attributes = source.GetType().GetField(source.ToString()).GetCustomAttributes(typeof(Attr), false) as Attr[];

            // Only the first matching attribute is used. When there is none, default(Attr) is
            // returned, which is null for attribute classes.
            if (attributes != null && attributes.Length > 0)
                return attributes[0];
            else
                return default(Attr);
        }

    }
}
