using System;

namespace TrackIt.Core.DAL.BOM.Accelerators
{
    /// <summary>
    /// The priority rules of a group, or the global ones when GroupID is null (module 173).
    /// </summary>
    [Serializable]
    public class PriorityHierarchy : BOMObject
    {
        public enum Fields
        {
            Sequence = 1,
            GroupID = 2,
            Rules = 3
        }

        public static int ModuleSequence => 173;

        [ModuleField((int)Fields.GroupID)]
        public int? GroupID { get; set; }

        /// <summary>
        /// The order in which the sources of an incident's priority are applied.
        /// </summary>
        [ModuleField((int)Fields.Rules)]
        public string Rules { get; set; }
    }
}
