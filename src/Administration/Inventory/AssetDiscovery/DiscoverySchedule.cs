/*
 * Turns a discovery schedule read from the service into readable text. DiscoverySchedule.GetState
 * picks the activation text from validity.execution. For immediate schedules it also asks
 * ScheduleFrequency.GetScheduleState for the timing text, which branches on scheduleType into
 * daily, weekly or monthly wording built from day numbers and the periodAt time. ScheduleAttrs,
 * OutputResult and StatusValues are the bodies and replies used when saving a schedule and posting
 * an assignment status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class DiscoverySchedule
    {
        /// <summary>
        /// These are lowercase because GetState compares them with the lowercased execution value.
        /// </summary>
        public const string DISABLE_STATE = "disabled";
        public const string IMMEDIATE_STATE = "immediate";
        public const string RUNCOUNT = "runCount";
        public const string DEFAULT_PERIOD_AT = "*:*";

        public int id { get; set; }
        public string name { get; set; }
        public ScheduleValidity validity { get; set; }
        public ScheduleFrequency frequency { get; set; }

        /// <summary>
        /// Execution is lowercased before the match, so "Immediate" also counts. Any other value
        /// leaves both texts null, and a null execution or, for immediate schedules, a null
        /// frequency throws.
        /// </summary>
        internal ScheduleState GetState()
        {
            ScheduleState objScheduleState = new ScheduleState();
            switch (validity.execution.ToLower())
            {
                case DISABLE_STATE:
                    objScheduleState.ActiveState = "Disable Schedule";
                    objScheduleState.ScheduleTypeState = "This schedule is  disabled.";
                    break;
                case IMMEDIATE_STATE:
                    objScheduleState.ActiveState = "Immediately";
                    objScheduleState.ScheduleTypeState = frequency.GetScheduleState();
                    break;                
            }
            return objScheduleState;
        }
    }

    internal class ScheduleState
    {
        public string ActiveState { get; set; }
        public string ScheduleTypeState { get; set; }
    }

    public class ScheduleValidity
    {
        public string execution { get; set; }
        public string termination { get; set; }
        public int terminationRunCount { get; set; }
    }

    public class ScheduleFrequency
    {
        public string type { get; set; }
        public string scheduleType { get; set; }
        public int[] scheduleDayOfWeek { get; set; }
        public int[] scheduleDayOfMonth { get; set; }
        public string period { get; set; }
        public string periodAt { get; set; }

        public string GetScheduleState()
        {
            string objScheduleTypeState = string.Empty;
            // The type is matched without regard to case. An unknown type yields an empty string.
            switch (scheduleType.ToLower())
            {
                case "dayofmonth":
                    objScheduleTypeState = GetMonthlyState();
                    break;
                case "dayofweek":
                    objScheduleTypeState = GetWeeklyState();
                    break;
                case "daily":
                    objScheduleTypeState = GetDailyState();
                    break;
            }
            return objScheduleTypeState;
        }

        private string GetDailyState()
        {
            // The "*:*" value marks a one-off run. Any other periodAt must parse as a time, or
            // formatting throws.
            if (!periodAt.Equals(DiscoverySchedule.DEFAULT_PERIOD_AT))
                return string.Format("Every Day at {0}.", GetPeriodTimeIn12hFormat());
            else
                return "Run once, right now";
        }

        private string GetWeeklyState()
        {
            if (scheduleDayOfWeek != null && scheduleDayOfWeek.Length > 0)
            {
                List<string> daysOfWeekList = GetDaysOfWeek();

                // Joins the days with commas and puts " and " before the last one: [1, 3, 5] gives
                // "Monday, Wednesday and Friday". A single [2] gives "Tuesday", because Take(0) is
                // empty and no " and " is added.
                string daysOfWeek = string.Join(", ", daysOfWeekList.Take(daysOfWeekList.Count - 1)) +
                    (daysOfWeekList.Count > 1 ? " and " : "") + daysOfWeekList.LastOrDefault();
                return string.Format("Every {0} at {1}.", daysOfWeek, GetPeriodTimeIn12hFormat());
            }
            return string.Empty;
        }

        private string GetMonthlyState()
        {
            if (scheduleDayOfMonth != null && scheduleDayOfMonth.Length > 0)
            {
                // Combines ordinals with weekdays: dayOfMonth [1, 3] with dayOfWeek [1] gives
                // "First and Third Monday of the Month." Because GetDaysOfWeek loops over
                // scheduleDayOfWeek, that array must not be null here.
                List<string> daysOfWeekList = GetDaysOfWeek();
                List<string> daysOfMonthList = GetDaysOfMonth();

                string daysOfWeek = string.Join(", ", daysOfWeekList.Take(daysOfWeekList.Count - 1)) +
                    (daysOfWeekList.Count > 1 ? " and " : "") + daysOfWeekList.LastOrDefault();

                string daysOfMonth = string.Join(", ", daysOfMonthList.Take(daysOfMonthList.Count - 1)) +
                    (daysOfMonthList.Count > 1 ? " and " : "") + daysOfMonthList.LastOrDefault();

                return string.Format("{0} {1} of the Month.", daysOfMonth, daysOfWeek);
            }
            return string.Empty;
        }

        private string GetPeriodTimeIn12hFormat()
        {
            // Parses periodAt with the current culture and prints it in invariant 12-hour form:
            // "14:30" becomes "2:30 PM".
            return Convert.ToDateTime(this.periodAt).ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        private List<string> GetDaysOfMonth()
        {
            List<string> daysInMonthList = new List<string>();
            if (scheduleDayOfMonth != null && scheduleDayOfMonth.Length > 0)
            {
                foreach (int day in scheduleDayOfMonth)
                {
                    // Only 1 to 4 map to ordinals. Any other value adds nothing, so it disappears
                    // from the text.
                    switch (day)
                    {
                        case 1:
                            daysInMonthList.Add("First");
                            break;
                        case 2:
                            daysInMonthList.Add("Second");
                            break;
                        case 3:
                            daysInMonthList.Add("Third");
                            break;
                        case 4:
                            daysInMonthList.Add("Fourth");
                            break;
                    }
                }
            }
            return daysInMonthList;
        }

        private List<string> GetDaysOfWeek()
        {
            List<string> daysInWeekList = new List<string>();
            foreach (int day in scheduleDayOfWeek)
            {
                // 0 is Sunday through 6 Saturday, the same order as System.DayOfWeek. Values
                // outside 0 to 6 are skipped.
                switch (day)
                {
                    case 0:
                        daysInWeekList.Add("Sunday");
                        break;
                    case 1:
                        daysInWeekList.Add("Monday");
                        break;
                    case 2:
                        daysInWeekList.Add("Tuesday");
                        break;
                    case 3:
                        daysInWeekList.Add("Wednesday");
                        break;
                    case 4:
                        daysInWeekList.Add("Thursday");
                        break;
                    case 5:
                        daysInWeekList.Add("Friday");
                        break;
                    case 6:
                        daysInWeekList.Add("Saturday");
                        break;
                }
            }
            return daysInWeekList;
        }
    }


    public class ScheduleAttrs
    {
        public string name { get; set; }
        public ScheduleValidity validity { get; set; }
        public ScheduleFrequency frequency { get; set; }
    }

    public class OutputResult
    {
        public int errorCode { get; set; }
    }

    public class StatusValues
    {
        public string status { get; set; }
    }
}
