using System;

namespace TrackIt.Core.DAL.BOM.HelpDesk
{
    /// <summary>
    /// An entry of an incident's history (module 242): a note, or a system row written by a support
    /// action.
    /// </summary>
    [Serializable]
    public class IncidentDetail : BOMObject
    {
        public const int IdField = 1;
        public const int ParentIdField = 2;
        public const int CreationDateField = 3;
        public const int FilteredField = 4;

        public static int ModuleSequence => 242;

        [ModuleField(ParentIdField)]
        public int IncidentId { get; set; }

        [ModuleField(CreationDateField)]
        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// A filtered row is left out of the history.
        /// </summary>
        [ModuleField(FilteredField)]
        public bool Filtered { get; set; }

        [ModuleField(5)]
        public bool IsSystem { get; set; }

        [ModuleField(6)]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// The support action that wrote a system row.
        /// </summary>
        [ModuleField(7)]
        public int Action { get; set; }

        [ModuleField(8)]
        public string Description { get; set; }
    }

    /// <summary>
    /// An assignment, a work order (module 27): a piece of work on an incident.
    /// </summary>
    [Serializable]
    public class Assignment : BOMObject
    {
        public const int IdField = 1;
        public const int LinkIdField = 2;
        public const int StateField = 3;

        public static int ModuleSequence => 27;

        /// <summary>
        /// The incident the assignment belongs to.
        /// </summary>
        [ModuleField(LinkIdField)]
        public int IncidentId { get; set; }

        [ModuleField(StateField)]
        public string State { get; set; }

        [ModuleField(4)]
        public string Summary { get; set; }
    }

    /// <summary>
    /// An entry of an assignment's history (module 243).
    /// </summary>
    [Serializable]
    public class AssignmentDetail : BOMObject
    {
        public static int ModuleSequence => 243;

        [ModuleField(2)]
        public int AssignmentId { get; set; }

        [ModuleField(3)]
        public DateTime? CreationDate { get; set; }

        [ModuleField(4)]
        public string Description { get; set; }
    }
}
