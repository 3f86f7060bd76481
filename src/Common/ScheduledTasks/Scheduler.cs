/*
 * Decides whether a scheduled task is due now. Both IsReadyToRun overloads take the current time
 * from GetExecutedDateTime and let an optional caller check veto the run. They then reject a
 * missing start date or a first start that is still in the future, and hand over to an
 * IsReadyToRunCore overload, which also sets the time the run is scheduled for. Subclasses supply
 * the core check for the stored schedule, while the overload taking explicit dates uses a
 * once-a-day rule unless overridden.
 */
using System;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Defines common members to all scheduler.
    /// </summary>
    public abstract class Scheduler
    {
        /// <summary>
        /// Optional extra check; returning false stops either IsReadyToRun overload before any date
        /// test.
        /// </summary>
        public delegate bool IsReadyToRunCustom();

        #region Protected Fields

        protected Schedule _schedule;

        protected IsReadyToRunCustom _isReadyToRunCustom;

        #endregion

        #region Don't Use FROM GenRX

        protected Scheduler(Schedule schedule, IsReadyToRunCustom isReadyToRunCustom = null)
        {
            _schedule = schedule;
            _isReadyToRunCustom = isReadyToRunCustom;
        }

        /// <summary>
        /// Leaves _schedule null; of the two IsReadyToRun overloads, only the one taking the dates
        /// as arguments avoids reading it in the code here.
        /// </summary>
        protected Scheduler()
        {
        }

        #endregion

        #region Abstract Methods

        protected abstract bool IsReadyToRunCore(DateTime dateTime, out DateTime? scheduledDateTime);

        #endregion

        #region Properties

        public Schedule Schedule => _schedule;

        #endregion

        #region Public Methods

        public bool IsReadyToRun(out DateTime? scheduledDateTime)
        {
            Log.LogStart();

            try
            {
                // The out value must be set before any early return, and it stays null unless the
                // core check succeeds.
                scheduledDateTime = null;

                var executedDateTime = GetExecutedDateTime();

                if (_isReadyToRunCustom != null && !_isReadyToRunCustom())
                    return false;

                // Example: a start date of 1 March with start time 09:00 and now at 1 March 08:30
                // gives false; from 09:00 on, the core check decides.
                if (_schedule.StartDate == null || MergeDateAndTime(_schedule.StartDate.Value.Date, _schedule.Recurrence.StartTime) > executedDateTime)
                {
                    Log.Debug("Schedule startDate has no value or greater then executedDateTime.");
                    return false;
                }

                return IsReadyToRunCore(executedDateTime, out scheduledDateTime);
            }
            finally
            {
                Log.LogFinish();
            }
        }

        public bool IsReadyToRun(DateTime? startDate, TimeSpan startTime, DateTime? lastExecutedDateTime, out DateTime? scheduledDateTime)
        {
            Log.LogStart();

            try
            {
                scheduledDateTime = null;

                var executedDateTime = GetExecutedDateTime();

                if (_isReadyToRunCustom != null && !_isReadyToRunCustom())
                    return false;

                if (startDate == null || MergeDateAndTime(startDate.Value.Date, startTime) > executedDateTime)
                {
                    Log.Debug("Schedule startDate has no value or greater then executedDateTime.");
                    return false;
                }

                return IsReadyToRunCore(executedDateTime, startTime, lastExecutedDateTime, out scheduledDateTime);
            }
            finally
            {
                Log.LogFinish();
            }
        }

        #endregion

        #region Protected Methods

        public static DateTime MergeDateAndTime(DateTime date, TimeSpan time)
        {
            // Any time part of date is dropped, so 5 March 14:37 with 09:30 gives 5 March 09:30.
            return date.Date + time;
        }

        /// <summary>
        /// Every readiness check compares against this value, so an override changes what now means
        /// for all of them.
        /// </summary>
        protected virtual DateTime GetExecutedDateTime()
        {
            return DateTime.Now;
        }

        protected bool IsBusinessOpen(DateTime dateTime)
        {
            return true;
        }

        protected bool IsBusinessOpen(DateTime date, TimeSpan time)
        {
            return IsBusinessOpen(date.Date.Add(time));
        }

        protected virtual bool IsReadyToRunCore(DateTime dateTime, TimeSpan startTime, DateTime? lastExecutedDateTime,
            out DateTime? scheduledDateTime)
        {
            Log.LogStart();

            try
            {
                var startDateTime = MergeDateAndTime(dateTime, startTime);
                scheduledDateTime = null;
                // Ready once today's start time has passed, provided there was no earlier run or
                // the last run fell on an earlier calendar day. With start 08:00, now 08:05 and a
                // last run yesterday at 23:50, the gap is one day and the result is true; a last
                // run today at 08:01 gives zero and false.
                var isReady = IsBusinessOpen(startDateTime) && dateTime >= startDateTime && (lastExecutedDateTime == null ||
                             (startDateTime.Date - lastExecutedDateTime.Value.Date) >= TimeSpan.FromDays(1));

                scheduledDateTime = isReady ? startDateTime : (DateTime?) null;

                Log.Debug("isReady: {0}, startDateTime: {1}", isReady, startDateTime);

                return isReady;
            }
            finally
            {
                Log.LogFinish();
            }
        }

        #endregion
    }
}
