/*
 * Decides whether a monthly task is due, treating Periodicity as the day of the month and
 * reporting the start moment on that day as the scheduled time.
 */
using System;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Represents monthly scheduler to manage monthly recurring tasks
    /// </summary>
    public class MonthlyScheduler : Scheduler
    {
        public MonthlyScheduler(Schedule schedule)
            : base(schedule, null)
        {
        }

        protected override bool IsReadyToRunCore(DateTime dateTime, out DateTime? scheduledDateTime)
        {
            Log.LogStart();
            try
            {
                scheduledDateTime = null;
                var isReady = false;
                var maxDayInMonth = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
                var scheduledDay = _schedule.Recurrence.Periodicity;
                // A day beyond the month's length falls back to the month's last day, so day 31 in
                // a 30-day month runs on day 30.
                if (scheduledDay == dateTime.Day ||
                    (scheduledDay > maxDayInMonth && dateTime.Day == maxDayInMonth))
                {
                    var startDateTime = MergeDateAndTime(dateTime, _schedule.Recurrence.StartTime);
                    // Due once the start moment has passed, unless the last run is already at or
                    // after it, which allows one run per month.
                    isReady = dateTime >= startDateTime && (!_schedule.LastTaskExecutionDate.HasValue || _schedule.LastTaskExecutionDate.Value < startDateTime);
                    Log.Debug("isReady: {0}, startDateTime: {1}", isReady, startDateTime);
                    if (isReady)
                    {
                        scheduledDateTime = startDateTime;
                    }
                }

                return isReady;
            }
            finally
            {
                Log.LogFinish();
            }
        }
    }
}
