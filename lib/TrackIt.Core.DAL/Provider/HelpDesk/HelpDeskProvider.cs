using TrackIt.Core.DAL.BOM.HelpDesk;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.DAL.Provider.HelpDesk
{
    /// <summary>
    /// SQL of the help desk's own queries.
    /// </summary>
    public static class HelpDeskProvider
    {
        /// <summary>
        /// The incidents of a customer, oldest first: id, created, status, state, summary, requestor
        /// and, for a closed incident only, the date it was closed.
        /// </summary>
        public static string GetIncidentInformationByCustomerNameQuery(string customerName)
        {
            return string.Format(
                "SELECT \"SEQUENCE\", \"CREATEDDATE\", \"STATUS\", \"STATE\", \"SUMMARY\", \"REQUESTORNAME\", " +
                "CASE WHEN \"STATE\" = {0} THEN \"CLOSEDDATE\" END FROM \"_SMDBA_\".\"_INCIDENT_\" " +
                "WHERE \"REQUESTORNAME\" = {1} ORDER BY \"SEQUENCE\"",
                StringHelper.GetSafeString(IncidentState.ClosedState.ToString()), StringHelper.GetSafeString(customerName));
        }
    }
}
