/*
 * Loads and persists report layouts for the web report designer through the Reporting business
 * object, which is opened and disposed around each operation. Reports are addressed by a url
 * string that is either a numeric id or a title. Unsaved reports get a generated template layout
 * built from their module data sources, while saved ones return the stored layout bytes. Saving
 * records whether the report has visible parameters and writes the XML layout onto the record.
 * GetUrls reads the current request's "url" and "cat" parameters to list other reports in the same
 * category, and a pair of AES methods encrypts and decrypts byte arrays with key material derived
 * from fixed byte arrays.
 */
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Parameters;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TrackIt.Core.DAL.BOM.Reporting;
using static TrackIt.Core.DAL.DataAccess.DataAccess;
using TrackIt.Core.DAL.Reporting;
using System.Collections.Generic;
using TrackIt.Core.Utilities.Web;
using TrackIt.Core.DAL.BOM;
using System.Linq;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    /// https://documentation.devexpress.com/#XtraReports/CustomDocument12488
    /// </summary>
    public class ReportStorageHelper : IDisposable
    {
        private ApplicationContext ApplicationContext { get; set; }
        /// <summary>
        /// Both AES methods feed these arrays to Rfc2898DeriveBytes, so decryption reverses
        /// encryption only while both use the same values.
        /// </summary>
        private byte[] passBytes = Encoding.UTF8.GetBytes("PASSPHRASE_PLACEHOLDER");
        private byte[] saltBytes = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

        public ReportStorageHelper(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Dictionary<string, string> GetUrls()
        {
            // Without a "url" request parameter there is no context and an empty dictionary is
            // returned.
            ReportStorageContext storageContext = GetReportStorageContext();
            if (storageContext != null)
            {
                using (Reporting reportBO = new Reporting(ApplicationContext))
                {
                    /* Only fetch the fields needed for the list, not the report's Layout,
                     * because it takes too long to fetch and will make the thread hang. */
                    RetrieveContext rc = new RetrieveContext { Fields = new int[]
                        { Report.Fields.RowNumber, Report.Fields.Title }};
                    // The current url is parsed as an int inside the filter, so a non-numeric url
                    // throws once the query runs. Example: with url "12" and reports 10, 12 and 15
                    // in the category, the result maps "10" and "15" to their titles.
                    return reportBO.GetReports(storageContext.Category.Id, rc)
                        // Exclude the current report from the list. It will
                        // be saved anyway. No need to ask for confirmation.
                        .Where(r => r.Id != int.Parse(storageContext.Url))
                        .ToList()
                        .ToDictionary(x => x.Id.ToString(), x => x.Title);
                }
            }
            else
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Builds a fresh template for unsaved reports and delegates to the id overload for saved
        /// ones.
        /// </summary>
        public byte[] LoadXtraReportLayout(Report report)
        {
            byte[] reportLayout;
            if (report.IsNew)
            {
                // The template takes the report title as both name and display name.
                XtraReportTemplate reportTemplate = new XtraReportTemplate { Name = report.Title, DisplayName = report.Title };

                using (Reporting reportBO = new Reporting(ApplicationContext))
                {
                    var reportDatasources = reportBO.GetReportDataSources();
                    var datasources = new List<int>();

                    // DataSources holds comma-separated integers, e.g. "3,5" becomes [3, 5]; for
                    // category 8 with an empty string the list stays empty, so no data source is
                    // matched below.
                    if (report.Category != 8 || report.DataSources != "")
                    {
                        //The category "Blank Reports" can be saved without any data source, which is different from all the other types of reports.
                        
                        datasources = report.DataSources.Split(',').Select(x => Convert.ToInt32(x)).ToList();
                    }

                    // The parsed numbers act as module ids: a report data source is kept when any
                    // of its Modules is in the list, and the list is replaced by those data source
                    // ids. Example: modules [3] with data sources A (modules 3, 4) and B (module
                    // 7) leaves only A's id.
                    datasources = reportDatasources.Where(rds => rds.Modules.Any(modId => datasources.Contains(modId))).Select(rds => rds.Id).ToList();

                    using (var dataSourceFactory = new ReportDataSourceFactory(ApplicationContext, new InMemoryCache()))
                    {
                        // Only the value of the first entry GetDataSources returns is attached to
                        // the template.
                        var dataSource = dataSourceFactory.GetDataSources(report, report.Category, datasources).FirstOrDefault().Value;

                        if (dataSource != null)
                        {
                            // RebuildResultSchema runs after assignment so the schema is refreshed
                            // before the layout is serialized below; the cast requires the factory
                            // to have returned a SqlReportDataSource.
                            reportTemplate.DataSource = dataSource;

                            (reportTemplate.DataSource as SqlReportDataSource).RebuildResultSchema();
                        }
                    }
                }

                // Return XML for report template
                using (MemoryStream stream = new MemoryStream())
                {
                    reportTemplate.SaveLayoutToXml(stream);
                    reportLayout = stream.ToArray();
                }
            }
            else
            {
                // Load xtra report from database
                reportLayout = LoadXtraReportLayout(report.Id);
            }
            return reportLayout;
        }

        /// <summary>
        /// The dynamic parameter accepts either an int id or a string; a non-numeric string throws,
        /// so unlike LoadReport this overload never looks a report up by title.
        /// </summary>
        public byte[] LoadXtraReportLayout(dynamic url)
        {
            int id;
            if (url is int)
            {
                // We always pass id of the report BOs
                id = url;
            }
            else if (!int.TryParse(url, out id))
            {
                throw new Exception(string.Format(@"Report for the url ({0}) could not be found", url));
            }

            using (Reporting reportBO = new Reporting(ApplicationContext))
            {
                // Fetches the full record including Layout; an unknown id throws instead of
                // returning null.
                Report report = reportBO.GetReport(id);
                if (report == null)
                {
                    throw new Exception(string.Format(@"Report ({0}) could not be found", id.ToString()));
                }

                return report.Layout;
            }
        }

        /// <summary>
        /// Used by ReportStorageExtension.GetData; only numeric urls work here because of the
        /// overload it calls.
        /// </summary>
        public XtraReport LoadXtraReport(string url)
        {
            using (MemoryStream stream = new MemoryStream(LoadXtraReportLayout(url)))
            {
                return new XtraReportTemplate(stream, true, true);
            }
        }

        /// <summary>
        /// Builds a new Report carrying only descriptive fields and passes it to
        /// LoadXtraReportLayout(Report); a null report yields null.
        /// </summary>
        public byte[] GetBlankReportLayout(Report report)
        {
            byte[] reportLayout = null;
            if (report != null)
            {
                // Create dummy report object for the loader
                var reportPreview = new Report
                {
                    Title = report.Title,
                    DataSources = report.DataSources,
                    Description = report.Description,
                    Type = report.Type,
                    Category = report.Category,
                    Module = report.Module
                };
                reportLayout = LoadXtraReportLayout(reportPreview);
            }
            return reportLayout;
        }

        public Report SaveReport(XtraReport xtraReport, string url)
        {
            // An unknown url creates a record titled with the url, e.g. saving to "Monthly totals"
            // with no match creates a report of that title.
            Report report = LoadReport(url) ?? new Report { Title = url };

            // HasParameters is recalculated on every save from visible parameters only, so a
            // report with only hidden parameters gets false.
            if (xtraReport.Parameters.Cast<Parameter>().Any(p => p.Visible == true))
            {
                report.HasParameters = true;
            }
            else
            {
                report.HasParameters = false;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // A report still carrying the default name "XtraReport" takes the record title as
                // name and display name before serialization.
                if (xtraReport.Name.Equals("XtraReport"))
                {
                    xtraReport.Name = report.Title;
                    xtraReport.DisplayName = report.Title;
                }
                xtraReport.SaveLayoutToXml(stream);
                report = SaveReport(report, stream.ToArray());
            }
            return report;
        }

        public Report LoadReportInfo(string url)
        {
            Report report;
            // Load report
            using (Reporting reportBO = new Reporting(ApplicationContext))
            {
                // Excludes DataView from the fetch; callers only need metadata such as Type.
                RetrieveContext rc = new RetrieveContext { ExcludeFields = new[] { Report.Fields.DataView } };
                if (int.TryParse(url, out int id))
                {
                    report = reportBO.GetReport(id, rc);
                }
                else
                {
                    report = reportBO.FindReportByTitle(url, rc);
                }
            }
            return report;
        }

        /// <summary>
        /// Same id-or-title lookup as LoadReportInfo but fetches every field; a null result is what
        /// makes SaveReport create a new record.
        /// </summary>
        public Report LoadReport(string url)
        {
            Report report;
            // Load report
            using (Reporting reportBO = new Reporting(ApplicationContext))
            {
                if (int.TryParse(url, out int id))
                {
                    report = reportBO.GetReport(id);
                }
                else
                {
                    report = reportBO.FindReportByTitle(url);
                }
            }
            return report;
        }

        public Report SaveReport(Report report, byte[] layout)
        {
            report.Layout = layout;
            // Save report
            using (Reporting reportBO = new Reporting(ApplicationContext))
            {
                // The persisted object replaces the input and is returned, so callers read the
                // saved Id from it, as SetNewData does.
                report = reportBO.PersistReport(report);
            }
            return report;
        }

        /// <summary>
        /// Key and IV are read in order from one Rfc2898DeriveBytes instance: the first 32 bytes
        /// (256 / 8) form the key and the next 16 (BlockSize 128 / 8) the IV; AESDecryptBytes
        /// repeats the same derivation to recover the bytes.
        /// </summary>
        public byte[] AESEncryptBytes(byte[] clearBytes)
        {
            byte[] cryptBytes = null;

            // Derive key material from the password and salt
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(passBytes, saltBytes, 32768);
            using (Aes aesAlg = new AesManaged())
            {
                // Size of a key in bits
                aesAlg.KeySize = 256;

                // Return the key for the algorithm using the specified password
                aesAlg.Key = pdb.GetBytes(aesAlg.KeySize / 8);

                // Specifies the input block size in bits every time you encrypt a block
                aesAlg.IV = pdb.GetBytes(aesAlg.BlockSize / 8);

                using (MemoryStream ms = new MemoryStream())
                {
                    // AES stream transformation
                    using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Encrypt the data
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms, which
                        // must happen before ToArray reads it.
                        cs.Close();
                    }
                    // Return the encrypted data in memory
                    cryptBytes = ms.ToArray();
                }
            }
            return cryptBytes;
        }

        /// <summary>
        /// Mirrors AESEncryptBytes with identical key and IV derivation and a decryptor; input
        /// whose padding does not check out makes the close throw a CryptographicException.
        /// </summary>
        public byte[] AESDecryptBytes(byte[] cryptBytes)
        {
            byte[] clearBytes = null;
            // Derive key material from the password and salt
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(passBytes, saltBytes, 32768);
            using (Aes aesAlg = new AesManaged())
            {
                // Size of a key in bits
                aesAlg.KeySize = 256;

                // Return the key for the algorithm using the specified password
                aesAlg.Key = pdb.GetBytes(aesAlg.KeySize / 8);

                // Specifies the input block size in bits every time you encrypt a block
                aesAlg.IV = pdb.GetBytes(aesAlg.BlockSize / 8);

                using (MemoryStream ms = new MemoryStream())
                {
                    // AES stream transformation
                    using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // Decrypt the data
                        cs.Write(cryptBytes, 0, cryptBytes.Length);
                        cs.Close();
                    }
                    // Return the decrypted data in memory
                    clearBytes = ms.ToArray();
                }
            }
            return clearBytes;
        }

        /// <summary>
        /// Returns null when the request has no "url" parameter; a missing "cat" defaults to 0 and
        /// is looked up as is.
        /// </summary>
        private ReportStorageContext GetReportStorageContext()
        {
            string url = WebUtility.GetParam<string>("url", null);
            ReportStorageContext storageContext = null;
            if (!string.IsNullOrEmpty(url))
            {
                int categoryId = WebUtility.GetParam<int>("cat", 0);
                using (Reporting reportBO = new Reporting(ApplicationContext))
                {
                    ReportCategory category = reportBO.GetReportCategory(categoryId);
                    storageContext = new ReportStorageContext(url, category);
                }
            }
            return storageContext;
        }

        /// <summary>
        /// Holds no resources; it exists so callers can wrap the helper in using blocks.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
