/*
 * Decides whether a weekly recurrence is due at a given moment. The run must fall on a weekday
 * selected in the recurrence, after today's start time, and later than the last execution. Extra
 * runs inside the same week are allowed on other selected days, while a new week is accepted only
 * once enough weeks have passed. The week distance comes from culture-based week numbers, or from
 * week start dates when the year has changed.
 */
using System;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Common.ScheduledTasks
{
    /// <summary>
    /// Scheduler class for weekly based executes.
    /// </summary>
    public class WeeklyScheduler : Scheduler
    {
        #region Don't Use From GenRX

        public WeeklyScheduler(Schedule schedule) : base(schedule)
        {
        }

        #endregion

        #region Private/Internal Methods

        protected override bool IsReadyToRunCore(DateTime dateTime, out DateTime? scheduledDateTime)
        {
            Log.LogStart();

            try
            {
                scheduledDateTime = null;
                bool isReady = false;

                // The AND of the selected days with today's flag is non-zero only when today is
                // among the selected days.
                var weekDay = _schedule.Recurrence.WeekDays & ConvertToWeekDays(dateTime.DayOfWeek);
                if (weekDay != WeekDays.NoneSelected)
                {
                    var startDateTime = MergeDateAndTime(dateTime, _schedule.Recurrence.StartTime);

                    if (dateTime >= startDateTime)
                    {
                        // A schedule that has never run is ready on the first selected day once
                        // its start time is reached.
                        if (_schedule.LastTaskExecutionDate == null)
                            isReady = true;
                        else if (startDateTime > _schedule.LastTaskExecutionDate.Value)
                        {
                            int weekDiff =
                                GetWeekNumber(startDateTime.Date) - GetWeekNumber(_schedule.LastTaskExecutionDate.Value);
                            // Week numbers restart at a year end, so across one the weeks between
                            // the first days of the two weeks are counted instead. For example, a
                            // last run on Friday 18 December and today Friday 1 January give 2.
                            if (startDateTime.Year > _schedule.LastTaskExecutionDate.Value.Date.Year)
                                weekDiff = (GetWeekStart(startDateTime) - GetWeekStart(_schedule.LastTaskExecutionDate.Value)).Days / 7;

                            // && binds tighter than ||. With Monday and Thursday selected and
                            // Periodicity 2, after a Monday run in week 10, Thursday of week 10
                            // gives weekDiff 0 on another day and true. Monday of week 11 then
                            // gives 1 and false, and Monday of week 12 gives 2 and true.
                            isReady = _schedule.LastTaskExecutionDate.Value.DayOfWeek != startDateTime.Date.DayOfWeek &&
                                      weekDiff == 0 ||
                                      weekDiff >= _schedule.Recurrence.Periodicity;
                            Log.Debug("diff: {0}", weekDiff);
                        }
                    }

                    Log.Debug("isReady: {0}, startDateTime: {1}", isReady, startDateTime);

                    if (isReady)
                        scheduledDateTime = startDateTime;
                }

                return isReady;
            }
            finally
            {
                Log.LogFinish();
            }
        }

        private static int GetWeekNumber(DateTime date)
        {
            // Numbers weeks with the current thread culture's calendar, week rule and first day,
            // so the result depends on that culture.
            var ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            return ci.Calendar.GetWeekOfYear(date, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
        }

        private static DateTime GetWeekStart(DateTime date)
        {
            var firstDay = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Steps back to the culture's first weekday. With Monday first, a Sunday gives (7 + 0
            // - 1) % 7 = 6 and moves back six days; the added 7 keeps the remainder from going
            // negative.
            return date.Date.AddDays(-((7 + (int)date.DayOfWeek - (int)firstDay) % 7));
        }

        private static WeekDays ConvertToWeekDays(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return WeekDays.Sunday;
                case DayOfWeek.Monday:
                    return WeekDays.Monday;
                case DayOfWeek.Tuesday:
                    return WeekDays.Tuesday;
                case DayOfWeek.Wednesday:
                    return WeekDays.Wednesday;
                case DayOfWeek.Thursday:
                    return WeekDays.Thursday;
                case DayOfWeek.Friday:
                    return WeekDays.Friday;
                case DayOfWeek.Saturday:
                    return WeekDays.Saturday;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeek));
            }
        }

        #endregion
    }
}
