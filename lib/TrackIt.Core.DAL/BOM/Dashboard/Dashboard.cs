using System;

namespace TrackIt.Core.DAL.BOM.Dashboard
{
    /// <summary>
    /// The saved state of a user's console in a group (module 904).
    /// </summary>
    [Serializable]
    public class Dashboard : BOMObject
    {
        public const int UserSequenceField = 2;
        public const int GroupSequenceField = 3;

        public static int ModuleSequence => 904;

        [ModuleField(UserSequenceField)]
        public int UserSequence { get; set; }

        [ModuleField(GroupSequenceField)]
        public int GroupSequence { get; set; }

        [ModuleField(4)]
        public string State { get; set; }
    }
}
