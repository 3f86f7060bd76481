/*
 * Covers the scheduler classes that decide whether a recurring task is due. SchedulerFactory picks
 * one per frequency, and each IsReadyToRun compares the current time with the recurrence and last
 * execution, reporting the slot it found through an out parameter. The small subclasses replace
 * GetExecutedDateTime with a fixed moment so every case runs against a known clock, and
 * ScheduleValidator is checked for its monthly warning.
 */
using System;
using System.Globalization;
using System.Threading;
using TrackIt.Core.BLL.Common.ScheduledTasks;
using TrackIt.Core.DAL.BOM.Common.ScheduledTasks;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class SchedulerTests
    {

        /// <summary>
        /// The Fixed types differ only in their base class, and the injected time is what
        /// IsReadyToRun treats as now.
        /// </summary>
        private class FixedHourly : HourlyScheduler
        {
            private readonly DateTime now;
            public FixedHourly(Schedule s, DateTime now) : base(s) { this.now = now; }
            protected override DateTime GetExecutedDateTime() => now;
        }

        private class FixedDaily : DailyScheduler
        {
            private readonly DateTime now;
            public FixedDaily(Schedule s, DateTime now) : base(s) { this.now = now; }
            protected override DateTime GetExecutedDateTime() => now;
        }

        private class FixedWeekly : WeeklyScheduler
        {
            private readonly DateTime now;
            public FixedWeekly(Schedule s, DateTime now) : base(s) { this.now = now; }
            protected override DateTime GetExecutedDateTime() => now;
        }

        private class FixedMonthly : MonthlyScheduler
        {
            private readonly DateTime now;
            public FixedMonthly(Schedule s, DateTime now) : base(s) { this.now = now; }
            protected override DateTime GetExecutedDateTime() => now;
        }

        /// <summary>
        /// Every schedule shares one fixed start date, and last is the previous run, left null when
        /// a case does not need one.
        /// </summary>
        private static Schedule NewSchedule(FrequencyType frequency, int periodicity, TimeSpan start, DateTime? last = null)
        {
            return new Schedule
            {
                StartDate = new DateTime(2026, 1, 1),
                LastTaskExecutionDate = last,
                Recurrence = new Recurrence { Frequency = frequency, Periodicity = periodicity, StartTime = start }
            };
        }

        [Fact]
        public void FactoryPicksTheFrequencysScheduler()
        {
            // IsType requires the exact class, so a derived scheduler would not pass.
            Assert.IsType<HourlyScheduler>(SchedulerFactory.CreateScheduler(NewSchedule(FrequencyType.Hourly, 1, TimeSpan.Zero)));
            Assert.IsType<MonthlyScheduler>(SchedulerFactory.CreateScheduler(NewSchedule(FrequencyType.Monthly, 1, TimeSpan.Zero)));
            // Periodically has no scheduler and throws through the Schedule overload, while the
            // frequency-only overload returns null for Weekly instead of throwing.
            Assert.Throws<NotSupportedException>(() => SchedulerFactory.CreateScheduler(NewSchedule(FrequencyType.Periodically, 1, TimeSpan.Zero)));
            Assert.IsType<DailyScheduler>(SchedulerFactory.CreateScheduler(FrequencyType.Daily));
            Assert.Null(SchedulerFactory.CreateScheduler(FrequencyType.Weekly));
        }

        [Theory]
        [InlineData(0, 10, false, 0)]    // before the first slot at 00:30
        [InlineData(0, 40, true, 0)]     // early slot after midnight
        [InlineData(12, 10, true, 1)]    // outside the window: the last slot reached, 01:30
        [InlineData(23, 31, true, 23)]   // late slot
        public void HourlyWindowWrapsMidnight(int hour, int minute, bool ready, int slotHour)
        {
            // The window opens at 22:30 and closes at 02:00, so it spans midnight; with hourly
            // periodicity the slots fall at half past each hour.
            var s = NewSchedule(FrequencyType.Hourly, 1, new TimeSpan(22, 30, 0), new DateTime(2026, 3, 9, 12, 0, 0));
            s.Recurrence.EndTime = new TimeSpan(2, 0, 0);
            var now = new DateTime(2026, 3, 10, hour, minute, 0);
            Assert.Equal(ready, new FixedHourly(s, now).IsReadyToRun(out var when));
            if (ready)
                Assert.Equal(new DateTime(2026, 3, 10, slotHour, 30, 0), when);
        }

        [Fact]
        public void DailyCountsCalendarDays()
        {
            // Two-day periodicity counts calendar days, not hours: a run at 23:00 allows 08:00 on
            // the second day after, only 33 hours later rather than a full 48.
            var s = NewSchedule(FrequencyType.Daily, 2, new TimeSpan(8, 0, 0), new DateTime(2026, 3, 3, 23, 0, 0));
            Assert.False(new FixedDaily(s, new DateTime(2026, 3, 4, 9, 0, 0)).IsReadyToRun(out _));
            // On the due day the start time still gates the run: 07:00 is too early, while 09:00
            // is ready and reports 08:00 as its slot.
            Assert.False(new FixedDaily(s, new DateTime(2026, 3, 5, 7, 0, 0)).IsReadyToRun(out _));
            Assert.True(new FixedDaily(s, new DateTime(2026, 3, 5, 9, 0, 0)).IsReadyToRun(out var when));
            Assert.Equal(new DateTime(2026, 3, 5, 8, 0, 0), when);
            // Not started yet.
            s.StartDate = new DateTime(2026, 4, 1);
            Assert.False(new FixedDaily(s, new DateTime(2026, 3, 5, 9, 0, 0)).IsReadyToRun(out _));
        }

        [Fact]
        public void WeeklyRunsOnSelectedDaysEveryNWeeks()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is pinned so the result does not depend on the machine's culture
            // settings, and it is restored in finally for the tests that follow.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 2026-03-02 is a Monday.
                var s = NewSchedule(FrequencyType.Weekly, 2, new TimeSpan(8, 0, 0), new DateTime(2026, 3, 2, 8, 0, 0));
                s.Recurrence.WeekDays = WeekDays.Monday | WeekDays.Wednesday;
                // With periodicity 2, a selected day in the same week as the last run is due, the
                // following week is skipped, and the week after that is due again.
                Assert.True(new FixedWeekly(s, new DateTime(2026, 3, 4, 9, 0, 0)).IsReadyToRun(out _));   // same week, other day
                Assert.False(new FixedWeekly(s, new DateTime(2026, 3, 5, 9, 0, 0)).IsReadyToRun(out _));  // Thursday not selected
                Assert.False(new FixedWeekly(s, new DateTime(2026, 3, 9, 9, 0, 0)).IsReadyToRun(out _));  // one week later
                Assert.True(new FixedWeekly(s, new DateTime(2026, 3, 16, 9, 0, 0)).IsReadyToRun(out _));  // two weeks later

                // Across a year end: Fridays 2026-12-18 and 2026-12-25, then 2027-01-01.
                s.Recurrence.WeekDays = WeekDays.Friday;
                s.LastTaskExecutionDate = new DateTime(2026, 12, 18, 8, 0, 0);
                // These two cases show that the week distance keeps counting across the year end
                // instead of restarting.
                Assert.True(new FixedWeekly(s, new DateTime(2027, 1, 1, 9, 0, 0)).IsReadyToRun(out _));   // two weeks later
                s.LastTaskExecutionDate = new DateTime(2026, 12, 25, 8, 0, 0);
                Assert.False(new FixedWeekly(s, new DateTime(2027, 1, 1, 9, 0, 0)).IsReadyToRun(out _));  // one week later
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MonthlyDayPastMonthEndFallsOnLastDay()
        {
            // For a monthly schedule the periodicity is the day of the month, 31 here, with the
            // last run on a 31st at 06:00.
            var s = NewSchedule(FrequencyType.Monthly, 31, new TimeSpan(6, 0, 0), new DateTime(2026, 3, 31, 6, 0, 0));
            Assert.False(new FixedMonthly(s, new DateTime(2026, 4, 29, 7, 0, 0)).IsReadyToRun(out _));
            // A month with only 30 days runs on its last day at the start time instead; the 29th
            // is too early, and 05:00 on the 30th is before 06:00.
            Assert.True(new FixedMonthly(s, new DateTime(2026, 4, 30, 7, 0, 0)).IsReadyToRun(out var when));
            Assert.Equal(new DateTime(2026, 4, 30, 6, 0, 0), when);
            Assert.False(new FixedMonthly(s, new DateTime(2026, 4, 30, 5, 0, 0)).IsReadyToRun(out _));
        }

        [Fact]
        public void ValidatorWarnsPastDay28()
        {
            // Day 29 yields exactly one result, the last-day-of-month warning, while 28 exists in
            // every month and yields none.
            Assert.Equal(ScheduleValidator.ValidationResult.TimeOnTheLastDayOfTheMonth,
                Assert.Single(ScheduleValidator.Validate(NewSchedule(FrequencyType.Monthly, 29, TimeSpan.Zero))));
            Assert.Empty(ScheduleValidator.Validate(NewSchedule(FrequencyType.Monthly, 28, TimeSpan.Zero)));
            // The check applies only to monthly schedules, so a daily periodicity of 31 passes.
            Assert.Empty(ScheduleValidator.Validate(NewSchedule(FrequencyType.Daily, 31, TimeSpan.Zero)));
        }
    }
}
