using System;

namespace TrackIt.Core.DAL.BOM.Common.ScheduledTasks
{
    /// <summary>
    /// How often a schedule recurs.
    /// </summary>
    public enum FrequencyType
    {
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Periodically
    }

    /// <summary>
    /// The days of the week a weekly schedule runs on.
    /// </summary>
    [Flags]
    public enum WeekDays
    {
        NoneSelected = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// When a schedule recurs. Periodicity counts hours, days or weeks for hourly, daily and
    /// weekly schedules, and is the day of the month for monthly ones.
    /// </summary>
    [Serializable]
    public class Recurrence
    {
        public FrequencyType Frequency { get; set; }

        public int Periodicity { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        public WeekDays WeekDays { get; set; }
    }

    /// <summary>
    /// A recurring task's schedule.
    /// </summary>
    public class Schedule
    {
        public Recurrence Recurrence { get; set; } = new Recurrence();

        public DateTime? StartDate { get; set; }

        public DateTime? LastTaskExecutionDate { get; set; }
    }
}
