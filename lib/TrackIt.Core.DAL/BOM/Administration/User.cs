using System;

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

        [ModuleField(1)]
        public int Sequence { get; set; }

        /// <summary>
        /// 0 for an active user.
        /// </summary>
        [ModuleField(3)]
        public int InActive { get; set; }

        /// <summary>
        /// The Windows account, "DOMAIN\login".
        /// </summary>
        [ModuleField(WinUserIdField)]
        public string WinUserId { get; set; }
    }
}
