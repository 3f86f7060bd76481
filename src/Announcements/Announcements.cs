using System;
using System.Collections.Generic;
using System.ComponentModel;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Application;
using NAMDATALib;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Announcements
{
    using TrackIt.Core.DAL.DataAccess;
    using TrackIt.Core.DAL.BOM.Announcements;

    /// <summary>
    /// Announcements class for operation on Announcements list
    /// </summary>
    public class Announcements : Component
    {
        /// <summary>
        /// constructor for Announcements class
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        public Announcements(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// To fetch announcement data
        /// </summary>
        /// <returns>list of anouncements</returns>
        public List<Announcement> GetAnnouncements()
        {
            string expirationDateField = this.GetModuleField<Announcement>((int)AnnouncementModuleField.announce_expire_date).name;
            string activeField = this.GetModuleField<Announcement>((int)AnnouncementModuleField.active_member).name;
            string entryDateField = this.GetModuleField<Announcement>((int)AnnouncementModuleField.announce_entry_date).name;


            // Active means flagged active with an expiry that is unset or not yet passed, compared
            // against DateTime.Now on the server clock. Example: an announcement expiring at 09:00
            // stays listed until 09:00 and drops out after that.
            string activeQueryFilter = string.Format(AndFilterFormat
                            , string.Format(DataAccess.FilterFormat, activeField, KeyValues.TrueValue)
                            , string.Format(
                                     ORFilterFormat
                                     , string.Format(IsNullFilterFormat, expirationDateField)
                                     , string.Format(GreaterEqualFilterFormat, expirationDateField, DataAccess.GetFilterClauseForDates(DateTime.Now))
                                     )

                            );
            // The order clause is appended after the whole filter so it applies to the combined
            // condition, newest entry first.
            string filter = activeQueryFilter + string.Format(OrderByFormatDescending, entryDateField);
            return this.GetAnnouncements(filter);

        }

        /// <summary>
        /// To fetch announcement details 
        /// </summary>
        /// <param name="filter">The filter to be applied for fetching the announcements.</param>
        /// <returns>list of anouncements</returns>
        private List<Announcement> GetAnnouncements(string filter)
        {
            // The cast requires RetrieveObjects to return a List<Announcement>. Any other IList
            // implementation throws InvalidCastException.
            return (List<Announcement>)this.DataAccess.RetrieveObjects<Announcement>(filter);
        }

        /// <summary>
        /// To fetch announcement data
        /// </summary>
        /// <param name="filter">The filter to be applied for fetching the announcement.</param>
        /// <returns>announcement for particular id</returns>
        private Announcement GetAnnouncement(string filter)
        {
            return this.DataAccess.RetrieveObject<Announcement>(filter);
        }

        /// <summary>
        /// To fetch announcement data by id
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// announcement for particular id
        /// </returns>
        private Announcement GetAnnouncement(int id)
        {
            // Matched on announce_sequence, the announcement's own key.
            IMField announcementIdField = this.GetModuleField<Announcement>((int)AnnouncementModuleField.announce_sequence);

            return this.GetAnnouncement(string.Format(DataAccess.FilterFormat, announcementIdField.name, id));
        }

        /// <summary>
        /// To save announcement details
        /// </summary>
        /// <param name="announcement">To save announcement details in the system.</param>
        /// <param name="vParams">To set announcement parameters.</param>
        /// <param name="vOptions">To set announcement options.</param>
        /// <returns>announcement</returns>
        private Announcement PersistAnnouncement(Announcement announcement, MData vParams = null, MData vOptions = null)
        {

            // Saves through CreateObject, not PersistObject as elsewhere. CopyAnnouncement passes
            // in a clone, so the source object is never handed to the data layer.
            return this.DataAccess.CreateObject<Announcement>(announcement, vParams, vOptions);
        }

        /// <summary>
        /// Copy particular announcement.
        /// </summary>
        /// <param name="id">To get the announcement id of the announcement to copy it.</param>
        /// <returns>announcement</returns>
        public Announcement CopyAnnouncement(int id)
        {
            // If no announcement has this id, Clone runs on null and throws
            // NullReferenceException.
            Announcement announcementFound = GetAnnouncement(id).Clone();
            return PersistAnnouncement(announcementFound);
        }
    }
}
