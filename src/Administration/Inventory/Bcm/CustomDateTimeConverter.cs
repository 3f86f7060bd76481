/*
 * Lets Json.NET read and write DateTime and nullable DateTime values as invariant-culture text in
 * one fixed format, parsing that text as UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    /// <summary>
    /// Reads and writes the server's dates: UTC text "yyyy-MM-dd HH:mm:ss", where the epoch
    /// "1970-01-01 00:00:00" stands for never. Dates are read as UTC.
    /// </summary>
    public class CustomDateTimeConverter : JsonConverter
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                // A JSON null gives default(DateTime) for a plain DateTime and null for DateTime?.
                return objectType == typeof(DateTime) ? (object)default(DateTime) : null;
            }
            // If the reader has already parsed the text into a DateTime, that value is returned as
            // it is, without the UTC handling below.
            if (reader.Value is DateTime date)
            {
                return date;
            }
            // Text that is not exactly in this format throws FormatException. Parsed values come
            // back with Kind Utc.
            return DateTime.ParseExact(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), DateFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // Writes the value's clock time as it stands; its Kind is not converted.
            writer.WriteValue(((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
        }
    }
}
