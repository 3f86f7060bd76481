/*
 * Decides whether a daily recurring task is due at a given moment, and reports the start moment
 * built from that moment and the recurrence start time as the scheduled time when it is.
 */
using System;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Represents daily scheduler to manage daily recurring tasks
    /// </summary>
    public class DailyScheduler : Scheduler
    {
     
        public DailyScheduler(Schedule schedule)
            : base(schedule, null)
        {
        }

        public DailyScheduler()
        {
        }

        protected override bool IsReadyToRunCore(DateTime dateTime, out DateTime? scheduledDateTime)
        {
            Log.LogStart();
            try
            {
                var startDateTime = MergeDateAndTime(dateTime, _schedule.Recurrence.StartTime);
                // Due only when business is open at the start moment, that moment has passed, and
                // either the task never ran or at least Periodicity days separate the start date
                // from the last run date, comparing dates only; with Periodicity 2 and a last run
                // on day 3, day 4 gives 1 day and is not due, while day 5 gives 2 and is.
                var isReady = this.IsBusinessOpen(startDateTime) && 
                              dateTime >= startDateTime && 
                              (!_schedule.LastTaskExecutionDate.HasValue ||
                               startDateTime.Date - _schedule.LastTaskExecutionDate.Value.Date >= TimeSpan.FromDays(_schedule.Recurrence.Periodicity));
                scheduledDateTime = isReady ? startDateTime : (DateTime?)null;
                Log.Debug("isReady: {0}, startDateTime: {1}", isReady, startDateTime);
                return isReady;
            }
            finally
            {
                Log.LogFinish();
            }
        }
    }
}
