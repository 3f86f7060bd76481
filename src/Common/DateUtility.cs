using System;
using System.Globalization;

namespace TrackIt.Core.BLL.Common
{
    /// <summary>
    /// Dates and times as the settings store them.
    /// </summary>
    public static class DateUtility
    {
        /// <summary>
        /// A time of day written short, such as "2:30 PM" or "14:30", on the first day (0001-01-01).
        /// </summary>
        public static DateTime FromShortTimeString(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
        }
    }
}
