using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;

namespace TrackIt.Executables.ServiceManagement.Core.Common.Helpers
{
    /// <summary>
    /// Cron expressions ("minute hour day-of-month month day-of-week") of recurring jobs.
    /// </summary>
    public static class Cron
    {
        /// <summary>
        /// Every day at the time given.
        /// </summary>
        public static string Daily(int hour, int minute)
        {
            return string.Format("{0} {1} * * *", minute, hour);
        }

        /// <summary>
        /// A day that never comes (31 February): the job runs only when triggered.
        /// </summary>
        public static string Never()
        {
            return "0 0 31 2 *";
        }

        /// <summary>
        /// When a recurrence runs, at its start time: hourly every Periodicity hours up to the end
        /// time (past midnight when that is earlier); daily on every Periodicity-th day of the
        /// month; weekly on its week days (all when none); monthly on day Periodicity (the last
        /// day for 31); periodically every minute, the job waiting Periodicity minutes between runs.
        /// </summary>
        public static string GetExpression(Recurrence recurrence)
        {
            var start = recurrence.StartTime;
            var period = Math.Max(1, recurrence.Periodicity);
            switch (recurrence.Frequency)
            {
                case FrequencyType.Hourly:
                    var window = ((recurrence.EndTime ?? new TimeSpan(23, 59, 0)) - start).TotalMinutes;
                    var hours = new SortedSet<int>();
                    for (var hour = 0; hour * 60 <= (window < 0 ? window + 1440 : window); hour += period)
                        hours.Add((start.Hours + hour) % 24);
                    return string.Format("{0} {1} * * *", start.Minutes, string.Join(",", hours));
                case FrequencyType.Daily:
                    return period == 1 ? Daily(start.Hours, start.Minutes) : string.Format("{0} {1} */{2} * *", start.Minutes, start.Hours, period);
                case FrequencyType.Weekly:
                    var days = Enumerable.Range(0, 7).Where(day => recurrence.WeekDays.HasFlag((WeekDays)(1 << day))).ToList();
                    return string.Format("{0} {1} * * {2}", start.Minutes, start.Hours, days.Count == 0 ? "*" : string.Join(",", days));
                case FrequencyType.Monthly:
                    return string.Format("{0} {1} {2} * *", start.Minutes, start.Hours, period >= 31 ? "L" : period.ToString());
                default:
                    return "* * * * *";
            }
        }
    }
}
