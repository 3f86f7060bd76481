using System;

namespace TrackIt.Core.DAL.BOM.Announcements
{
    public enum AnnouncementModuleField
    {
        announce_sequence = 1,
        announce_title = 2,
        announce_text = 3,
        announce_entry_date = 4,
        announce_expire_date = 5,
        active_member = 6
    }

    /// <summary>
    /// An announcement shown to users until it expires or is made inactive (module 921).
    /// </summary>
    [Serializable]
    public class Announcement : BOMObject
    {
        public static int ModuleSequence => 921;

        [ModuleField((int)AnnouncementModuleField.announce_title)]
        public string Title { get; set; }

        [ModuleField((int)AnnouncementModuleField.announce_text)]
        public string Text { get; set; }

        [ModuleField((int)AnnouncementModuleField.announce_entry_date)]
        public DateTime EntryDate { get; set; }

        /// <summary>
        /// When the announcement stops being shown; null when it never does.
        /// </summary>
        [ModuleField((int)AnnouncementModuleField.announce_expire_date)]
        public DateTime? ExpireDate { get; set; }

        [ModuleField((int)AnnouncementModuleField.active_member)]
        public bool Active { get; set; }
    }
}
