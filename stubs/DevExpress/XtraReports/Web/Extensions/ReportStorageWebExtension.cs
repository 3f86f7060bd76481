// Stand-in for the DevExpress web reporting library (ReportStorageWebExtension of
// DevExpress.XtraReports.Web.Extensions), which no package registry here serves: the storage
// back end the web report designer calls, written by the program as a derived class.
using System.Collections.Generic;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Web.Extensions
{
    /// <summary>
    /// Where the web report designer lists, loads and saves report layouts. A URL names one stored
    /// report.
    /// </summary>
    public abstract class ReportStorageWebExtension
    {
        /// <summary>
        /// The stored reports a user may open or overwrite, URL to display name.
        /// </summary>
        public abstract Dictionary<string, string> GetUrls();

        /// <summary>
        /// Whether the URL names a stored report.
        /// </summary>
        public abstract bool IsValidUrl(string url);

        /// <summary>
        /// The layout XML stored under the URL.
        /// </summary>
        public abstract byte[] GetData(string url);

        /// <summary>
        /// Whether a report may be saved under the URL.
        /// </summary>
        public abstract bool CanSetData(string url);

        /// <summary>
        /// Saves the report's layout under the URL.
        /// </summary>
        public abstract void SetData(XtraReport report, string url);

        /// <summary>
        /// Saves the report as a new stored report and returns its URL.
        /// </summary>
        public abstract string SetNewData(XtraReport report, string defaultUrl);
    }
}
