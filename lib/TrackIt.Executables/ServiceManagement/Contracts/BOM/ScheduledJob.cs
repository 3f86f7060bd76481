using System;

namespace TrackIt.Executables.ServiceManagement.Contracts.BOM
{
    /// <summary>
    /// A recurring job of the infrastructure service; its dates are in the reader's time zone.
    /// </summary>
    public class ScheduledJob
    {
        /// <summary>
        /// The job's name, e.g. "Decision Support_5".
        /// </summary>
        public string Id { get; set; }

        public string TypeName { get; set; }

        public string Cron { get; set; }

        /// <summary>
        /// The arguments the job runs with, as JSON.
        /// </summary>
        public string Args { get; set; }

        /// <summary>
        /// Any additional fields, as JSON.
        /// </summary>
        public string CustomFields { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? NextExecution { get; set; }

        public DateTime? LastExecution { get; set; }

        /// <summary>
        /// Scheduled, or Enqueued once triggered.
        /// </summary>
        public string State { get; set; }
    }
}
