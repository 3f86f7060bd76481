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
    /// The kind of task a schedule starts; a configured service names the kind it runs.
    /// </summary>
    public enum ScheduleType
    {
        None = 0,
        DecisionSupport = 1
    }

    /// <summary>
    /// A recurring task's schedule; the schedule of each kind of task is a record of its own module.
    /// </summary>
    [Serializable]
    public class Schedule : BOMObject
    {
        public Recurrence Recurrence { get; set; } = new Recurrence();

        public DateTime? StartDate { get; set; }

        public DateTime? LastTaskExecutionDate { get; set; }

        public FrequencyType Frequency => this.Recurrence.Frequency;

        public virtual ScheduleType ScheduleType => ScheduleType.None;
    }

    /// <summary>
    /// The schedule of the decision support task (module 174).
    /// </summary>
    [Serializable]
    public class DecisionSupportSchedule : Schedule
    {
        public static int ModuleSequence => 174;

        public override ScheduleType ScheduleType => ScheduleType.DecisionSupport;
    }

    public static class ScheduleFactory
    {
        /// <summary>
        /// A new schedule of the module's kind, or null for a module that holds no schedules.
        /// </summary>
        public static Schedule GetSchedule(int scheduleModuleSequence)
        {
            return scheduleModuleSequence == DecisionSupportSchedule.ModuleSequence ? new DecisionSupportSchedule() : null;
        }
    }
}
