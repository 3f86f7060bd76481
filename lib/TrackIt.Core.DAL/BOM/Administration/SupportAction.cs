using System;

namespace TrackIt.Core.DAL.BOM.Administration
{
    /// <summary>
    /// A support action (module 249): what writes a system row to an incident's history.
    /// </summary>
    [Serializable]
    public class SupportAction : BOMObject
    {
        public const int PublicDisplayField = 3;

        public static int ModuleSequence => 249;

        [ModuleField(2)]
        public string Name { get; set; }

        /// <summary>
        /// Whether self service shows the rows the action writes.
        /// </summary>
        [ModuleField(PublicDisplayField)]
        public bool PublicDisplay { get; set; }
    }
}
