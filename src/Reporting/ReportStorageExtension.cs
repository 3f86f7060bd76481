/*
 * Connects the DevExpress web report designer's storage hooks to report records in the database.
 * Each call opens a short-lived ReportStorageHelper to load or persist the layout, and any
 * exception becomes a FaultException carrying a localized reporting error code plus the original
 * message. Loading refreshes the report's data sources before serializing the layout to XML.
 * Saving first wraps the report in an XtraReportTemplate and, for XtraReport-type records,
 * rebuilds the "id" parameter and filter before the layout is written.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Parameters;
using System.IO;
using TrackIt.Core.Utilities.Web;
using TrackIt.Core.DAL.BOM.Reporting;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.DAL.Reporting;
using static TrackIt.Core.DAL.DataAccess.DataAccess;
using System.Linq;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.BOM;

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    /// https://documentation.devexpress.com/#XtraReports/CustomDocument12488
    /// </summary>
    public class ReportStorageExtension : ReportStorageWebExtension
    {
        private ApplicationContext ApplicationContext { get; set; }

        public ReportStorageExtension(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        /// <summary>
        /// Factory equivalent to the constructor; every call yields a new instance bound to the
        /// given context.
        /// </summary>
        public static ReportStorageExtension GetExtension(ApplicationContext applicationContext)
        {
            return new ReportStorageExtension(applicationContext);
        }

        public override Dictionary<string, string> GetUrls()
        {
            try
            {
                using (ReportStorageHelper reportStorageHelper = new ReportStorageHelper(ApplicationContext))
                {
                    return reportStorageHelper.GetUrls();
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ErrorManager.GetMessage(ReportingErrorCode.GetReportsListError, ex.Message).ToString());
            }
        }

        /// <summary>
        /// Only a string that parses as an int is accepted, e.g. "42" passes but a title such as
        /// "Sales" fails, even though ReportStorageHelper can also look reports up by title.
        /// </summary>
        public override bool IsValidUrl(string url)
        {
            int id;
            return int.TryParse(url, out id);
        }

        public override byte[] GetData(string url)
        {
            try
            {
                using (ReportStorageHelper reportStorageHelper = new ReportStorageHelper(ApplicationContext))
                {
                    // Loads the stored layout bytes by numeric id; a non-numeric or unknown id
                    // throws here and surfaces as GetReportError.
                    XtraReport xtraReport = reportStorageHelper.LoadXtraReport(url);

                    //Refresh datasource for almost all controls
                    using (ReportDataSourceFactory reportDataSourceFactory =  new ReportDataSourceFactory(ApplicationContext, null))
                    {
                        // The refresh runs before serialization, so whatever it changes is
                        // included in the XML returned to the designer.
                        reportDataSourceFactory.RefreshDataSource(xtraReport);
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        xtraReport.SaveLayoutToXml(ms);
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ErrorManager.GetMessage(ReportingErrorCode.GetReportError, ex.Message).ToString());
            }
        }

        public override bool CanSetData(string url)
        {
            int id;
            return int.TryParse(url, out id);
        }

        public override void SetData(XtraReport xtraReport, string url)
        {
            try
            {
                // Reports arriving from the designer are wrapped so the saved layout is always an
                // XtraReportTemplate, the same type LoadXtraReport builds.
                if (!(xtraReport is XtraReportTemplate))
                {
                    xtraReport = new XtraReportTemplate(xtraReport, true);
                }
                using (ReportStorageHelper reportStorageHelper = new ReportStorageHelper(ApplicationContext))
                {
                    // Parameters and filter are adjusted before SaveReport because SaveReport
                    // serializes the layout and derives HasParameters from visible parameters; the
                    // visible "id" parameter added here therefore makes HasParameters true for
                    // XtraReport-type records.
                    AddDefaultParameters(xtraReport, url, reportStorageHelper);
                    reportStorageHelper.SaveReport(xtraReport, url);
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ErrorManager.GetMessage(ReportingErrorCode.SaveReportError, ex.Message).ToString());
            }
        }

        /// <summary>
        /// Acts only when the stored record's Type is ReportType.XtraReport, looked up through
        /// LoadReportInfo by id or title.
        /// </summary>
        private void AddDefaultParameters(XtraReport xtraReport, string url, ReportStorageHelper reportStorageHelper)
        {
            if (reportStorageHelper.LoadReportInfo(url).Type == ReportType.XtraReport)
            {
                // Remove existing definition of id parameter
                Parameter idParameter = xtraReport.Parameters.Cast<Parameter>().FirstOrDefault(param => param.Name == "id");

                // Removing the old definition first keeps exactly one "id" parameter, whatever
                // type or settings the designer had given it.
                if(idParameter != null)
                {
                    xtraReport.Parameters.Remove(idParameter);
                }

                // Always add definition of id parameter as an argument of ObjectDataSource
                idParameter = new Parameter
                {
                    Name = "id",
                    Type = typeof(int),
                    Description = ApplicationContext.ResourceManager.GetLocalizedString(7731, 0),
                    MultiValue = false,
                    Visible = true
                };
                xtraReport.Parameters.Add(idParameter);


                // A filter is generated only for a SqlReportDataSource with no filter yet, so a
                // filter the user already set is kept unchanged.
                if (xtraReport.DataSource is SqlReportDataSource dataSource && string.IsNullOrEmpty(xtraReport.FilterString))
                {
                    if (string.IsNullOrEmpty(xtraReport.DataMember))
                    {
                        // With no data member chosen, the first query becomes the data member,
                        // which requires the data source to hold at least one query.
                        xtraReport.DataMember = dataSource.Queries[0].Name;
                    }

                    string idParameterName = dataSource.GetIdParameterName(xtraReport.DataMember);

                    // Example: if GetIdParameterName returns "OrderId", the filter becomes
                    // "[OrderId] = ?id", tying that column to the parameter added above.
                    if (!string.IsNullOrEmpty(idParameterName))
                    {
                        // Always re-assign id parameter to find instances by object id
                        xtraReport.FilterString = string.Format(@"[{0}] = ?id", idParameterName);
                    }
                }
            }
        }

        public override string SetNewData(XtraReport xtraReport, string newUrl)
        {
            try
            {
                using (ReportStorageHelper reportStorageHelper = new ReportStorageHelper(ApplicationContext))
                {
                    // The url becomes the title of a new record unless a report with that id or
                    // title already exists; the persisted record's id is returned as the new url.
                    int newId = reportStorageHelper.SaveReport(xtraReport, newUrl).Id;
                    return newId.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ErrorManager.GetMessage(ReportingErrorCode.SaveReportError, ex.Message).ToString());
            }
        }
    }
}
