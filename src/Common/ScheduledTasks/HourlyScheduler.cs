/*
 * Decides whether an hourly recurring task is due. It lists the day's slots between the recurrence
 * start and end times, stepping by Periodicity hours and keeping only slots when business is open.
 * It then checks the latest slot already reached against the last run. When the task is due, that
 * slot is reported as the scheduled time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Represents hourly scheduler to manage hourly recurring tasks
    /// </summary>
    public class HourlyScheduler : Scheduler
    {
        public HourlyScheduler(Schedule schedule)
            : base(schedule, null)
        {
        }

        protected override bool IsReadyToRunCore(DateTime dateTime, out DateTime? scheduledDateTime)
        {
            Log.LogStart();
            try
            {
                scheduledDateTime = null;
                var startDateTime = MergeDateAndTime(dateTime, _schedule.Recurrence.StartTime);
                // EndTime must have a value here, since reading Value on an empty one throws.
                var endDateTime = MergeDateAndTime(dateTime, _schedule.Recurrence.EndTime.Value);
                var ranges = new List<Range<DateTime>>();
                // A start later than the end means the window crosses midnight, so it is split in
                // two: from midnight plus the start's minute up to the end, and from the start to
                // 23:59; start 22:30, end 02:00 and Periodicity 1 give slots 00:30, 01:30, 22:30
                // and 23:30.
                if (startDateTime <= endDateTime)
                {
                    ranges.Add(new Range<DateTime>(startDateTime, endDateTime));
                }
                else
                {
                    ranges.Add(new Range<DateTime>(dateTime.Date.AddMinutes(startDateTime.Minute), endDateTime));
                    ranges.Add(new Range<DateTime>(startDateTime, dateTime.Date.AddDays(1).AddMinutes(-1)));
                }

                var scheduledTimes = new List<TimeSpan>();
                foreach (var range in ranges)
                {
                    for (var time = range.Start.TimeOfDay; time <= range.End.TimeOfDay; time = time.Add(TimeSpan.FromHours(_schedule.Recurrence.Periodicity)))
                    {
                        if (this.IsBusinessOpen(dateTime.Date, time))
                        {
                            scheduledTimes.Add(time);
                        }
                    }
                }

                var isReady = false;
                // Nothing is due before the first slot of the day is reached.
                if (scheduledTimes.Count > 0 && dateTime.TimeOfDay >= scheduledTimes[0])
                {
                    // Slots are in ascending order, so reversing finds the latest slot not after
                    // now; at 01:45 with the slots above the target is 01:30, which is due unless
                    // the last run is at or after it.
                    var targetDateTime = dateTime.Date.Add(scheduledTimes.AsEnumerable().Reverse().First(time => time <= dateTime.TimeOfDay));
                    isReady = !_schedule.LastTaskExecutionDate.HasValue || _schedule.LastTaskExecutionDate.Value < targetDateTime;

                    Log.Debug("isReady: {0}, startDateTime: {1}, targetDateTime: {2}", isReady, startDateTime, targetDateTime);
                    if (isReady)
                    {
                        scheduledDateTime = targetDateTime;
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
