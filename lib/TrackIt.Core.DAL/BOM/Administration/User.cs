using System;

namespace TrackIt.Core.DAL.BOM
{
    /// <summary>
    /// Field sequences of the users module (10).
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
    /// A user of the help desk: a requestor (module 10), who may own assets.
    /// </summary>
    [Serializable]
    public class User : BOMObject
    {
        public const int WinUserIdField = 4;

        public static int ModuleSequence => 10;

        [ModuleField((int)UserField.Id)]
        public int Sequence { get; set; }

        [ModuleField((int)UserField.LoginName)]
        public string LoginName { get; set; }

        /// <summary>
        /// 0 for an active user.
        /// </summary>
        [ModuleField((int)UserField.IsDisabled)]
        public int InActive { get; set; }

        /// <summary>
        /// The Windows account, "DOMAIN\login".
        /// </summary>
        [ModuleField(WinUserIdField)]
        public string WinUserId { get; set; }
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
