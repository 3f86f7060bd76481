using System;

namespace TrackIt.Core.DAL.BOM
{
    /// <summary>
    /// Field sequences of the users module (18).
    /// </summary>
    public enum UserField
    {
        Id = 1,
        LoginName = 2,
        IsDisabled = 3
    }
}

namespace TrackIt.Core.DAL.BOM.Administration
{
    /// <summary>
    /// A user of the program, a technician (module 18, table _PERSONNEL_).
    /// </summary>
    [Serializable]
    public class User : BOMObject
    {
        public static int ModuleSequence => 18;

        [ModuleField((int)UserField.LoginName)]
        public string LoginName { get; set; }

        [ModuleField((int)UserField.IsDisabled)]
        public bool IsDisabled { get; set; }
    }

    /// <summary>
    /// A group of users: its sequence and name.
    /// </summary>
    [Serializable]
    public class Groups
    {
        public int Seq { get; set; }
        public string Group { get; set; }
    }
}
