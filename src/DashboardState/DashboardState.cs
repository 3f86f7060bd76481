/*
 * Reads, saves and clears saved dashboard state for a user and group pair through DataAccess.
 * Retrieval and clearing build the same filter: the user sequence and group sequence columns are
 * resolved through GetModuleField, and the two conditions are joined with AndFilterFormat.
 * Retrieval returns one Dashboard, while clearing deletes every matching row. The default state is
 * fetched by a fixed user sequence, and saving passes the object straight to PersistObject.
 */
using TrackIt.Core.DAL.BOM.Dashboard;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.DashboardState
{
    /// <summary>
    /// Dashboard state class
    /// </summary>
    public class DashboardState : Component
    {
        /// <summary>
        /// Dashboard state constructor
        /// </summary>
        /// <param name="applicationContext">The application context</param>
        public DashboardState(ApplicationContext applicationContext) : base(applicationContext) { }

        /// <summary>
        /// Returns the saved console state for the provided user and group
        /// </summary>
        /// <param name="userSeq">The user sequence.</param>
        /// <param name="groupSeq">The group sequence.</param>
        /// <returns>The console state, if there is not a saved state the function will return null.</returns>
        public Dashboard GetDashboardState(int userSeq, int groupSeq)
        {
            // Column names come from module metadata through GetModuleField rather than being
            // written into the filter, so the quoted names match however the Dashboard fields are
            // defined there.
            var userSequenceField = this.GetModuleField<Dashboard>(Dashboard.UserSequenceField).name;
            var groupSequenceField = this.GetModuleField<Dashboard>(Dashboard.GroupSequenceField).name;

            // For user 5 and group 3 this gives two clauses, the quoted user-sequence column = 5
            // and the quoted group-sequence column = 3, and AndFilterFormat requires both to hold.
            var filterString = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", userSequenceField, userSeq),
                string.Format(@"""{0}"" = {1}", groupSequenceField, groupSeq));

            return GetDashboardState(filterString);
        }

        /// <summary>
        /// Returns the default console state
        /// </summary>
        public Dashboard GetDefaultDashboardState()
        {
            // Looked up by Constants.DefaultUserSequence through the RetrieveObject overload that
            // takes a key, not by a user and group filter.
            return DataAccess.RetrieveObject<Dashboard>(Constants.DefaultUserSequence);
        }

        /// <summary>
        /// Update the console state object provided
        /// </summary>
        public Dashboard PersistDashboardState(Dashboard dashboard, NAMDATALib.MData vParams = null, NAMDATALib.MData vOptions = null)
        {
            // Returns whatever PersistObject returns; vParams and vOptions are passed through
            // unchanged.
            return DataAccess.PersistObject<Dashboard>(dashboard, vParams, vOptions);
        }

        /// <summary>
        /// Clears the saved state of a user's console
        /// </summary>
        public void ClearDashboardState(int userSeq, int groupSeq)
        {
            var userSequenceField = this.GetModuleField<Dashboard>(Dashboard.UserSequenceField).name;
            var groupSequenceField = this.GetModuleField<Dashboard>(Dashboard.GroupSequenceField).name;


            // Builds the same user-and-group filter as GetDashboardState, so clearing targets
            // exactly the rows that retrieval would read.
            var filterString = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", userSequenceField, userSeq),
                string.Format(@"""{0}"" = {1}", groupSequenceField, groupSeq));

            // DeleteObjects removes every row matching both values, so more than one saved state
            // for the same pair would all be cleared.
            DataAccess.DeleteObjects<Dashboard>(filterString);
        }

        #region Private Methods

        /// <summary>
        /// Returns the saved console state for the provided filter
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <returns>The console state, if there is not a saved state the function will return null.</returns>
        private Dashboard GetDashboardState(string filter)
        {
            // RetrieveObject yields a single Dashboard for the filter.
            return DataAccess.RetrieveObject<Dashboard>(filter);
        }

        #endregion
    }
}
