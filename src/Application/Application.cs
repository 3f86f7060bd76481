/*
 * Reads and saves application-wide records through the DataAccess layer inherited from Component:
 * departments, locations, user data, user tracking entries and bar code device settings. Each
 * lookup gets the store's field name from a module field enum with GetModuleField, formats it with
 * a value into a filter, and passes the filter to RetrieveObject or RetrieveObjects. Each save
 * hands the object and the optional MData values straight to PersistObject. The list methods fall
 * back to a default filter when the caller gives none.
 */
using NAMDATALib;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TrackIt.Core.BLL.Application
{
    using NAMMETADATALib;
    using TrackIt.Core.DAL.BOM;
    using TrackIt.Core.DAL.BOM.Application;
    using TrackIt.Core.DAL.DataAccess;
    using TrackIt.Core.Utilities.Common;

    public class Application : Component
    {
        public Application(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// To get the department type data for dashboard
        /// </summary>
        /// <param name="filter">To filter the department records.</param>
        /// <param name="context">To get the details of specified department.</param>
        /// <returns>List of Department type objects.</returns>
        public IList<Department> GetDepartments(string filter, DataAccess.RetrieveContext context = null)
        {
            // A null or empty filter is replaced by a default that keeps only departments whose
            // deleted flag is false, ordered by sequence. A caller's own filter is used unchanged,
            // so it must add that deleted check itself if deleted rows should stay hidden.
            if (string.IsNullOrEmpty(filter))
            {
                string deletedMember = this.GetModuleField<Department>((int)DepartmentModuleField.dept_deleted_member).name;
                string sequenceField = this.GetModuleField<Department>((int)DepartmentModuleField.dept_sequence).name;
                filter = string.Format(DataAccess.FilterFormat, deletedMember, KeyValues.FalseValue);
                filter += string.Format(OrderByFormat, sequenceField);
            }

            return this.DataAccess.RetrieveObjects<Department>(filter, context);
        }

        /// <summary>
        /// This method fetches the list of locations of a given sequence.
        /// </summary>
        /// <param name="filter">The filter to be applied for fetching the locations.</param>
        /// <param name="context">Context for data retrieval.</param>
        /// <returns>List of locations</returns>
        public IList<Location> GetLocations(string filter, DataAccess.RetrieveContext context = null)
        {
            // Same default as GetDepartments, applied to locations.
            if (string.IsNullOrEmpty(filter))
            {
                string deletedMember = this.GetModuleField<TrackIt.Core.DAL.BOM.Application.Location>((int)LocationModuleField.loc_deleted_member).name;
                string sequenceField = this.GetModuleField<TrackIt.Core.DAL.BOM.Application.Location>((int)LocationModuleField.loc_sequence).name;
                filter = string.Format(DataAccess.FilterFormat, deletedMember, KeyValues.FalseValue);
                filter += string.Format(OrderByFormat, sequenceField);
            }

            return this.DataAccess.RetrieveObjects<TrackIt.Core.DAL.BOM.Application.Location>(filter, context);
        }

        /// <summary>
        /// Looks up one UserData record by user sequence and returns what RetrieveObject returns,
        /// with no check here for a missing record.
        /// </summary>
        public UserData GetUserData(int userSequence)
        {
            IMField employeeSequenceField = this.GetModuleField<UserData>((int)UserDataModuleField.user_sequence);

            return this.DataAccess.RetrieveObject<UserData>(string.Format(DataAccess.FilterFormat,employeeSequenceField.name, userSequence));
        }

        public UserTrack GetActiveUser(int userSequence)
        {
            IMField employeeSequenceField = this.GetModuleField<UserTrack>((int)UserTrackModuleField.ustra_user_sequence);

            return this.DataAccess.RetrieveObject<UserTrack>(string.Format(DataAccess.FilterFormat, employeeSequenceField.name, userSequence));
        }

        /// <summary>
        /// The refresh token goes through StringHelper.GetSafeString before it is formatted into
        /// the filter. The int overload above formats its value directly.
        /// </summary>
        public UserTrack GetActiveUser(string refreshToken)
        {
            IMField refreshTokenField = this.GetModuleField<UserTrack>((int)UserTrackModuleField.ustra_refresh_token);

            return this.DataAccess.RetrieveObject<UserTrack>(string.Format(DataAccess.FilterFormat, refreshTokenField.name, StringHelper.GetSafeString(refreshToken)));
        }

        /// <summary>
        /// Both Persist overloads return whatever PersistObject returns for the object.
        /// </summary>
        public UserData Persist(UserData userData, MData vParams = null, MData vOptions = null)
        {
            return this.DataAccess.PersistObject<UserData>(userData, vParams, vOptions);
        }

        public UserTrack Persist(UserTrack userData, MData vParams = null, MData vOptions = null)
        {
            return this.DataAccess.PersistObject<UserTrack>(userData, vParams, vOptions);
        }

        /// <summary>
        /// Persist Bar code device config
        /// </summary>
        /// <param name="device"></param>
        /// <param name="vParams"></param>
        /// <param name="vOptions"></param>
        public BarCodeDeviceConfiguration PersistBarCodeDevice(BarCodeDeviceConfiguration device, MData vParams = null, MData vOptions = null)
        {
            return this.DataAccess.PersistObject<BarCodeDeviceConfiguration>(device, vParams, vOptions);
        }

        /// <summary>
        /// Moves browserDt back by the database offset and then forward by the user offset, both in
        /// hours. Example: 10:00 with dbOffSet 2 and userOffset 5 gives 08:00, then 13:00, which is
        /// returned as text by DateTime.ToString.
        /// </summary>
        private static string GetTimeZoneDiff(double userOffset, double dbOffSet, DateTime browserDt)
        {
            DateTime database = browserDt.AddHours(-dbOffSet);
            return database.AddHours(userOffset).ToString();
        }
    }
}
