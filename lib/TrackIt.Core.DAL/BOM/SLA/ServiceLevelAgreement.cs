/*
 * Maps the service level agreement module (171) onto its numbered fields through the Fields enum.
 * Sequence (1) has no property here, and LastModified is nullable, so an agreement may carry no
 * modification date.
 */
using System;

namespace TrackIt.Core.DAL.BOM.SLA
{
    /// <summary>
    /// A service level agreement (module 171); its milestones link to it.
    /// </summary>
    [Serializable]
    public class ServiceLevelAgreement : BOMObject
    {
        public enum Fields
        {
            Sequence = 1,
            Name = 2,
            Description = 3,
            LastModified = 4
        }

        public static int ModuleSequence => 171;

        [ModuleField((int)Fields.Name)]
        public string Name { get; set; }

        [ModuleField((int)Fields.Description)]
        public string Description { get; set; }

        [ModuleField((int)Fields.LastModified)]
        public DateTime? LastModified { get; set; }
    }
}
