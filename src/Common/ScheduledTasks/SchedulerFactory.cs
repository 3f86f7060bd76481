/*
 * Picks the scheduler subclass that matches a recurrence frequency. The schedule overload builds a
 * scheduler bound to the given schedule for hourly, daily, weekly or monthly recurrences, and the
 * frequency-only overload builds an unbound one.
 */
using System;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// SchedulerFactory provide access to raw schedulers.
    /// </summary>
    public static class SchedulerFactory
    {
        #region Public Methods

        /// <summary>
        /// Create scheduler based on the schedule.
        /// </summary>
        /// <param name="schedule">The schedule configuration.</param>
        /// <returns></returns>
        public static Scheduler CreateScheduler(Schedule schedule)
        {
            Scheduler scheduler;
            // Any frequency outside these four cases throws NotSupportedException, so this
            // overload returns a scheduler or throws, and never returns null.
            switch (schedule.Recurrence.Frequency)
            {
                case FrequencyType.Hourly:
                    scheduler = new HourlyScheduler(schedule);
                    break;
                case FrequencyType.Daily:
                    scheduler = new DailyScheduler(schedule);
                    break;
                case FrequencyType.Weekly:
                    scheduler = new WeeklyScheduler(schedule);
                    break;
                case FrequencyType.Monthly:
                    scheduler = new MonthlyScheduler(schedule);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return scheduler;
        }

        /// <summary>
        /// Create scheduler based on the schedule. Used for multischeduler approach.
        /// </summary>
        /// <param name="frequencyType">The frequency time.</param>
        /// <returns></returns>
        public static Scheduler CreateScheduler(FrequencyType frequencyType)
        {
            // Starts at null, so the Hourly, Weekly and Monthly cases, which break without
            // creating anything, return null. Only Daily produces an instance, built with no
            // schedule, and any other value throws NotSupportedException.
            Scheduler scheduler = null;
            switch (frequencyType)
            {
                case FrequencyType.Daily:
                    scheduler = new DailyScheduler();
                    break;
                case FrequencyType.Hourly:
                case FrequencyType.Weekly:
                case FrequencyType.Monthly:
                    break;
                default:
                    throw new NotSupportedException();
            }

            return scheduler;
        }

        #endregion
    }
}
