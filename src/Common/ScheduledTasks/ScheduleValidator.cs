using System.Collections.Generic;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Provides validation methods for the schedule.
    /// </summary>
    public static class ScheduleValidator
    {
        /// <summary>
        /// Possibe validation results.
        /// </summary>
        public enum ValidationResult
        {
            TimeRangeIsOutsideOfTheOperatingHours,
            TimeIsOutsideOfTheOperatingHours,
            TimeOnTheLastDayOfTheMonth
        }

        /// <summary>
        /// Validates the provided schedule.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        public static List<ValidationResult> Validate(Schedule schedule)
        {
            // An empty list means no warnings. Only Monthly schedules are checked.
            var results = new List<ValidationResult>();
            switch (schedule.Recurrence.Frequency)
            {
                case FrequencyType.Monthly:
                    // Values above 28 are flagged because not every month has more days than that.
                    // February in a common year has only 28.
                    if (schedule.Recurrence.Periodicity > 28)
                        results.Add(ValidationResult.TimeOnTheLastDayOfTheMonth);
                    break;
            }

            return results;
        }
    }
}
