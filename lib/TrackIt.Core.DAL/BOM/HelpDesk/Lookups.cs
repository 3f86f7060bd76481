using System;

namespace TrackIt.Core.DAL.BOM.HelpDesk
{
    public enum IncidentTemplateField
    {
        ModuleSequence = IncidentTemplate.ModuleField,
        IsDisabled = IncidentTemplate.MarkForDeletionField
    }

    /// <summary>
    /// A template new records of a module start from (module 244).
    /// </summary>
    [Serializable]
    public class IncidentTemplate : BOMObject
    {
        public const int NameField = 2;
        public const int ModuleField = 3;
        public const int MarkForDeletionField = 4;
        public const int PublicDisplayField = 5;

        public static int ModuleSequence => 244;

        [ModuleField(NameField)]
        public string Name { get; set; }

        /// <summary>
        /// The module of the records the template fills.
        /// </summary>
        [ModuleField(ModuleField)]
        public int Module { get; set; }

        [ModuleField(MarkForDeletionField)]
        public bool MarkForDeletion { get; set; }

        /// <summary>
        /// Whether self service offers the template.
        /// </summary>
        [ModuleField(PublicDisplayField)]
        public bool PublicDisplay { get; set; }

        [ModuleField(6)]
        public string Summary { get; set; }
    }

    /// <summary>
    /// An activity code (module 245): the kind of work an entry of history records.
    /// </summary>
    [Serializable]
    public class ActivityCode : BOMObject
    {
        /// <summary>
        /// The mark-for-deletion flag of the incident module's codes.
        /// </summary>
        public const int ModuleColumnNumber = 4;
        public const int ActivityCodeTypeColumnNumber = 5;
        public const int IncidentDisplayColumnNumber = 6;
        public const int WorkOrderDisplayColumnNumber = 7;
        public const int HiddenSelfService = 8;

        public static int ModuleSequence => 245;

        [ModuleField(2)]
        public string Code { get; set; }

        [ModuleField(3)]
        public string Description { get; set; }

        [ModuleField(ModuleColumnNumber)]
        public bool MarkForDeletion { get; set; }

        /// <summary>
        /// The code's type; 80 to 84 are the system's own.
        /// </summary>
        [ModuleField(ActivityCodeTypeColumnNumber)]
        public int Type { get; set; }

        [ModuleField(IncidentDisplayColumnNumber)]
        public bool IncidentDisplay { get; set; }

        [ModuleField(WorkOrderDisplayColumnNumber)]
        public bool WorkOrderDisplay { get; set; }

        [ModuleField(HiddenSelfService)]
        public bool HiddenInSelfService { get; set; }
    }

    /// <summary>
    /// A status of the users' own (module 246), by category: 0 for incidents.
    /// </summary>
    [Serializable]
    public class UserDefinedStatus : BOMObject
    {
        public const int CategoryColumnNumber = 3;

        public static int ModuleSequence => 246;

        [ModuleField(2)]
        public string Name { get; set; }

        [ModuleField(CategoryColumnNumber)]
        public int Category { get; set; }
    }

    /// <summary>
    /// An incident priority (module 247).
    /// </summary>
    [Serializable]
    public class Priority : BOMObject
    {
        public const int IdField = 1;

        public static int ModuleSequence => 247;

        [ModuleField(2)]
        public string Name { get; set; }
    }

    public enum CategoryField
    {
        Id = 1,
        Parent = 3,
        IsDisabled = 4
    }

    /// <summary>
    /// An incident category (module 248), under its parent (none for a top-level one).
    /// </summary>
    [Serializable]
    public class Category : BOMObject
    {
        public const int IdField = 1;

        public static int ModuleSequence => 248;

        [ModuleField(2)]
        public string Name { get; set; }

        [ModuleField((int)CategoryField.Parent)]
        public int? Parent { get; set; }

        [ModuleField((int)CategoryField.IsDisabled)]
        public bool IsDisabled { get; set; }
    }
}
