using System;
using System.Collections.Generic;

namespace TrackIt.Core.DAL.BOM.SLA
{
    /// <summary>
    /// A milestone of a service level agreement (module 172): a target time for the records of a
    /// module that meet its conditions, stored in criteria form "[[seq¬op¬value¬join¬type],...]".
    /// </summary>
    [Serializable]
    public class ServiceLevelAgreementMilestone : BOMObject
    {
        public enum Fields
        {
            Sequence = 1,
            ServiceLevelAgreement = 2,
            Name = 3,
            Module = 4,
            Criteria = 5,
            Duration = 6
        }

        public static int ModuleSequence => 172;

        /// <summary>
        /// The fields a milestone's conditions may test, by module: incidents (24) and work
        /// orders (27).
        /// </summary>
        public static IEnumerable<KeyValuePair<int, IEnumerable<int>>> ConditionFields { get; } = new Dictionary<int, IEnumerable<int>>
        {
            { 24, new[] { 9, 96 } },
            { 27, new[] { 3 } }
        };

        /// <summary>
        /// The agreement's sequence: the field that links the milestone to it.
        /// </summary>
        [ModuleField((int)Fields.ServiceLevelAgreement)]
        public int ServiceLevelAgreementSequence { get; set; }

        [ModuleField((int)Fields.Name)]
        public string Name { get; set; }

        /// <summary>
        /// The module whose records the conditions test.
        /// </summary>
        [ModuleField((int)Fields.Module)]
        public int Module { get; set; }

        [ModuleField((int)Fields.Criteria)]
        public string Criteria { get; set; }

        /// <summary>
        /// The target, in minutes.
        /// </summary>
        [ModuleField((int)Fields.Duration)]
        public int Duration { get; set; }
    }
}
