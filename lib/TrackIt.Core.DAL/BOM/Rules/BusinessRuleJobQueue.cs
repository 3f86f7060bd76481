using System;

namespace TrackIt.Core.DAL.BOM.Rules
{
    /// <summary>
    /// A job of a business rule waiting for the job monitor (module 51, table NAMSYSJOBQUEUE): the
    /// rule's action to run on a record at NextTime. JobSeq, ModuleName, WorkSchedule and RuleName
    /// are filled by the queue list only.
    /// </summary>
    [Serializable]
    public class BusinessRuleJobQueue : BOMObject
    {
        public static int ModuleSequence => 51;

        public enum Fields
        {
            Sequence = 1,
            SeqRule = 2,
            SeqEntity = 3,
            Method = 4,
            NextTime = 5,
            Repeat = 6,
            Retries = 7,
            Suspended = 8
        }

        public enum SuspensionState
        {
            Active = 0,
            Suspended = 1,
            Executing = 2,

            /// <summary>
            /// Failed and waiting to be retried; listed as Suspended once the retries reach
            /// namMBLJobRetryMax.
            /// </summary>
            Failed = 3
        }

        [ModuleField((int)Fields.Sequence)]
        public int Sequence { get; set; }

        [ModuleField((int)Fields.SeqRule)]
        public int RuleId { get; set; }

        /// <summary>
        /// The record the job works on.
        /// </summary>
        [ModuleField((int)Fields.SeqEntity)]
        public int SeqEntity { get; set; }

        [ModuleField((int)Fields.Method)]
        public int Action { get; set; }

        [ModuleField((int)Fields.NextTime)]
        public DateTime NextTime { get; set; }

        [ModuleField((int)Fields.Repeat)]
        public int Repeat { get; set; }

        [ModuleField((int)Fields.Retries)]
        public int Retries { get; set; }

        /// <summary>
        /// A <see cref="SuspensionState"/>.
        /// </summary>
        [ModuleField((int)Fields.Suspended)]
        public int Suspended { get; set; }

        public int JobSeq { get; set; }
        public string ModuleName { get; set; }
        public string WorkSchedule { get; set; }
        public string RuleName { get; set; }
    }
}
