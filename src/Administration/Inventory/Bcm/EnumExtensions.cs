using System;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's [Description] text, such as "American" for Language.English.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return EnumOperation.GetDescription(value);
        }
    }
}
