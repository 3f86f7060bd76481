/*
 * Tests the reporting layer on a TestDatabase. The Reporting business object saves, lists, copies
 * and deletes report rows. ReportStorageHelper and the designer's storage extension turn
 * XtraReport layouts into stored bytes and back. ReportDataSourceFactory builds SQL data sources
 * from modules and rebinds filters when a report demands data. Login both creates a context and
 * registers it with ReportDataSourceFactory through an ApplicationContextAccessor, so it runs
 * before any code that relies on that static registration. Tests that need the designer's request
 * set HttpContext.Current and clear it again in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml.Linq;
using DevExpress.DataAccess.Sql;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using TrackIt.Core.BLL.Reporting;
using TrackIt.Core.DAL.BOM.Reporting;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.Reporting;
using TrackIt.Core.Utilities.Web;
using Xunit;
using ReportingBO = TrackIt.Core.BLL.Reporting.Reporting;

namespace TrackIt.Core.BLL.Tests.Reporting
{
    /// <summary>
    /// One class: data sources find the context through one registration, and the designer's
    /// request is the thread's HTTP context.
    /// </summary>
    public class ReportingTests
    {
        /// <summary>
        /// Bob is a non-admin user in HELPDESK, whose rights allow fetching module 5 but not module
        /// 11; the rights tests compare his lists with the administrator's.
        /// </summary>
        private const string Bob = "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE, ISSA) VALUES (2, 'BOB', 0);" +
                                   "INSERT INTO _GROUPS_ (SEQUENCE, CODE) VALUES (2, 'HELPDESK');" +
                                   "INSERT INTO _GROUPDET_ (\"_GROUP_\", \"_MEMBER_\") VALUES (2, 2);" +
                                   "INSERT INTO NAMSYSMODULERIGHTS (GROUPSEQ, MODULESEQ, CANFETCH) VALUES (2, 5, 1);" +
                                   "INSERT INTO NAMSYSMODULERIGHTS (GROUPSEQ, MODULESEQ, CANFETCH) VALUES (2, 11, 0);";

        /// <summary>
        /// Every report test logs in through here, so the static data source factory is registered
        /// with the same context the business object uses.
        /// </summary>
        private static ApplicationContext Login(TestDatabase db, string user = "ADMIN")
        {
            var context = db.Login(user);
            ReportDataSourceFactory.InitializeInstance(new ApplicationContextAccessor { ApplicationContext = context });
            return context;
        }

        /// <summary>
        /// Reports default to module 11 and the data source list "11"; chart and all set
        /// ChartReport and AllModules, which the print preview lists depend on.
        /// </summary>
        private static Report Save(ReportingBO reporting, string title, int category, int module = 11, ReportType type = ReportType.BusinessObject, bool chart = false, bool all = false)
        {
            return reporting.PersistReport(new Report { Title = title, Category = category, Module = module, Type = type, DataSources = "11", ChartReport = chart, AllModules = all });
        }

        /// <summary>
        /// Parses stored layout bytes as XML so attributes of the saved report can be checked.
        /// </summary>
        private static XElement Xml(byte[] layout) => XDocument.Load(new MemoryStream(layout)).Root;

        [Fact]
        public void ReportIsSavedReadAndDeleted()
        {
            using (var db = new TestDatabase())
            using (var reporting = new ReportingBO(Login(db)))
            {
                // The layout bytes are arbitrary; they read back unchanged, and after deletion
                // GetReport returns null.
                var saved = reporting.PersistReport(new Report { Title = "Open calls", Category = 1, Module = 11, Layout = new byte[] { 1, 2, 3 } });
                var read = reporting.GetReport(saved.Id);
                Assert.Equal(new object[] { "Open calls", 1, 11 }, new object[] { read.Title, read.Category, read.Module });
                Assert.Equal(new byte[] { 1, 2, 3 }, read.Layout);
                reporting.DeleteReports(new[] { saved.Id });
                Assert.Null(reporting.GetReport(saved.Id));
            }
        }

        [Fact]
        public void ReportListsByCategoryModuleTitleAndPreview()
        {
            using (var db = new TestDatabase())
            using (var reporting = new ReportingBO(Login(db)))
            {
                // Alpha and Beta's are in category 1 on modules 11 and 5; three charts are in
                // category 2, one of them on module 5 and marked for all modules.
                var alpha = Save(reporting, "Alpha", 1);
                var beta = Save(reporting, "Beta's", 1, 5);
                var chart = Save(reporting, "Chart", 2, chart: true, all: true);
                var chart2 = Save(reporting, "Chart 2", 2, chart: true);
                Save(reporting, "Other module", 2, 5, chart: true, all: true);

                // Both lists are compared in order, Beta's before Alpha and Chart 2 before Chart
                // before Alpha, and the module list spans categories.
                Assert.Equal(new[] { "Beta's", "Alpha" }, reporting.GetReports(1).Select(r => r.Title));
                Assert.Equal(new[] { "Chart 2", "Chart", "Alpha" }, reporting.GetReports(new[] { 11 }).Select(r => r.Title));
                // Print preview for module 11 and category 2 returns both chart reports of module
                // 11, compared after sorting by id; the module 5 chart stays out even though it is
                // marked for all modules.
                Assert.Equal(new[] { chart.Id, chart2.Id }, reporting.GetPrintPreviewReports(11, 2).Select(r => r.Id).OrderBy(i => i));
                // A title with an apostrophe is found, and an unknown title gives null.
                Assert.Equal(beta.Id, reporting.FindReportByTitle("Beta's").Id);
                Assert.Null(reporting.FindReportByTitle("Gamma"));

                // Once every row has a DATAVIEW value, a preview with no id returns Chart, the
                // module 11 chart marked for all modules, without its layout; an id picks that
                // chart, and the id of a non-chart report gives null.
                db.Execute("UPDATE SMSYSREPORTS SET DATAVIEW = X'01'");
                var preview = reporting.GetPreviewReport(11, null);
                Assert.Equal(chart.Id, preview.Id);
                Assert.Null(preview.Layout);
                Assert.Equal(chart2.Id, reporting.GetPreviewReport(11, chart2.Id).Id);
                Assert.Null(reporting.GetPreviewReport(11, alpha.Id));
            }
        }

        [Fact]
        public void CopyKeepsTheSourceAndTakesItsLayout()
        {
            using (var db = new TestDatabase())
            using (var reporting = new ReportingBO(Login(db)))
            {
                // The copy is a new row with the new title and the source's layout bytes; the
                // source keeps its own title and layout, so the table holds two reports.
                var source = reporting.PersistReport(new Report { Title = "Source", Category = 1, Module = 11, DataSources = "11", Layout = Encoding.UTF8.GetBytes("<XtraReport />") });
                var copy = reporting.CopyReport(source.Id, "Copy");

                Assert.NotEqual(source.Id, copy.Id);
                Assert.Equal("Copy", reporting.GetReport(copy.Id).Title);
                Assert.Equal(source.Layout, reporting.GetReport(copy.Id).Layout);
                Assert.Equal("Source", reporting.GetReport(source.Id).Title);
                Assert.Equal(source.Layout, reporting.GetReport(source.Id).Layout);
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM SMSYSREPORTS")));
            }
        }

        [Fact]
        public void CategoriesAndDataSourcesFollowRightsAdminAndExclusions()
        {
            using (var db = new TestDatabase(Bob))
            {
                // The administrator sees categories 1, 8 and 9 and data sources 1 to 3; category
                // 9's only data source is 3, which serves module 902.
                var admin = Login(db);
                using (var reporting = new ReportingBO(admin))
                {
                    Assert.Equal(new[] { 1, 8, 9 }, reporting.GetReportCategories(admin.CurrentUser, admin.CurrentGroup).Select(c => c.Id));
                    Assert.Equal(new[] { 1, 2, 3 }, reporting.GetReportDataSources().Select(s => s.Id));
                    Assert.Equal(new[] { 3 }, reporting.GetReportDataSources(9).Select(s => s.Id));
                    Assert.Equal(new[] { 902 }, reporting.GetReportDataSources(9).Single().Modules);
                }

                // Bob's categories leave out 9, and each lists only module 5, the one his group
                // may fetch; module 11 drops out because CANFETCH is 0. Only Locations is left of
                // the data sources, and category 9 has none.
                var bob = Login(db, "BOB");
                using (var reporting = new ReportingBO(bob))
                {
                    var categories = reporting.GetReportCategories(bob.CurrentUser, bob.CurrentGroup);
                    Assert.Equal(new[] { 1, 8 }, categories.Select(c => c.Id));
                    Assert.All(categories, c => Assert.Equal(new[] { 5 }, c.Modules));
                    Assert.Equal(new[] { 5 }, reporting.GetReportCategory(1).Modules);
                    // The user and group passed in decide the rights, not the object's own login:
                    // the administrator's arguments on Bob's object still give modules 5 and 11.
                    Assert.Equal(new[] { 5, 11 }, reporting.GetReportCategories(admin.CurrentUser, admin.CurrentGroup)[0].Modules);
                    Assert.Null(reporting.GetReportCategory(42));
                    Assert.Equal(new[] { "Locations" }, reporting.GetReportDataSources().Select(s => s.DisplayText));
                    Assert.Empty(reporting.GetReportDataSources(9));
                }

                // After modules 5 and 902 are excluded on the administrator's feature manager, a
                // new Reporting object shows category 1 with module 11 only and category 9 with
                // 901 only, and Departments is the only data source left.
                admin.FeatureManager.setOptionValue("ExcludedModules", "5,902");
                using (var reporting = new ReportingBO(admin))
                {
                    var categories = reporting.GetReportCategories(admin.CurrentUser, admin.CurrentGroup);
                    Assert.Equal(new[] { 11 }, categories.First(c => c.Id == 1).Modules);
                    Assert.Equal(new[] { 901 }, categories.First(c => c.Id == 9).Modules);
                    Assert.Equal(new[] { "Departments" }, reporting.GetReportDataSources().Select(s => s.DisplayText));
                }

                // A module the metadata does not know is not authorised.
                db.Execute("DELETE FROM NAMSYSMODULES WHERE SEQUENCE = 901");
                using (var reporting = new ReportingBO(Login(db)))
                    Assert.Empty(reporting.GetReportCategory(9).Modules);
            }
        }

        [Fact]
        public void DesignerStorageListsLoadsAndSavesLayouts()
        {
            using (var db = new TestDatabase())
            {
                var context = Login(db);
                // GetExtension gives the designer's storage for this context; its lists, loads and
                // saves below go through that context.
                var storage = ReportStorageExtension.GetExtension(context);
                Report current, other;
                using (var reporting = new ReportingBO(context))
                using (var helper = new ReportStorageHelper(context))
                {
                    // The XtraReport row is saved again with a blank layout from the helper, so
                    // the designer can load it; Other and System have no layout, and System is in
                    // category 9.
                    current = Save(reporting, "Department card", 1, type: ReportType.XtraReport);
                    current = helper.SaveReport(current, helper.GetBlankReportLayout(current));
                    other = Save(reporting, "Other", 1);
                    Save(reporting, "System", 9);
                    reporting.GetReportCategories(context.CurrentUser, context.CurrentGroup);
                }

                // The request's query string carries url, the open report's id, and cat, the
                // category.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", "url=" + current.Id + "&cat=1"), new HttpResponse(TextWriter.Null));
                try
                {
                    // GetParam reads url from that request as a number, with 0 as its default.
                    Assert.Equal(current.Id, WebUtility.GetParam("url", 0));
                    // GetUrls lists the category's other reports by id and title, leaving out the
                    // open report and the System report of category 9.
                    Assert.Equal(new Dictionary<string, string> { { other.Id.ToString(), "Other" } }, storage.GetUrls());
                }
                finally
                {
                    HttpContext.Current = null;
                }
                // Without a request GetUrls is empty; IsValidUrl accepts numeric text, and
                // CanSetData refuses text that is not numeric.
                Assert.Empty(storage.GetUrls());
                Assert.True(storage.IsValidUrl("12"));
                Assert.False(storage.CanSetData("abc"));

                // The layout is loaded by id, given Department as its data member and saved back.
                var report = XtraReport.FromStream(new MemoryStream(storage.GetData(current.Id.ToString())), true);
                report.DataMember = "Department";
                storage.SetData(report, current.Id.ToString());
                // The stored XML then holds a visible Int32 parameter named id, described as
                // Record ID, and a filter binding SEQUENCE to it.
                var stored = Xml(new ReportStorageHelper(context).LoadXtraReportLayout(current.Id));
                var id = stored.Element("Parameters").Elements().Single();
                Assert.Equal(new[] { "id", "System.Int32", "Record ID", "true" }, new[] { "Name", "Type", "Description", "Visible" }.Select(a => (string)id.Attribute(a)));
                Assert.Equal("[SEQUENCE] = ?id", (string)stored.Attribute("FilterString"));

                // SetNewData saves a new report under the given title and returns its id as text.
                var newId = storage.SetNewData(report, "Department card (2)");
                using (var reporting = new ReportingBO(context))
                {
                    // HasParameters on the original row reflects the id parameter that the save
                    // added.
                    Assert.True(reporting.GetReport(current.Id).HasParameters);
                    Assert.Equal(newId, reporting.FindReportByTitle("Department card (2)").Id.ToString());
                }

                // A filter on a column as the designer shows it still binds after the report is opened and saved unchanged.
                var shown = ((SelectQuery)((SqlDataSource)report.DataSource).Queries["Department"]).Columns[1].ActualName;
                // The filter names the column as the designer shows it, not the underlying
                // database column.
                report.FilterString = "[" + shown + "] = ?id";
                storage.SetData(report, current.Id.ToString());
                storage.SetData(XtraReport.FromStream(new MemoryStream(storage.GetData(current.Id.ToString())), true), current.Id.ToString());
                var running = (XtraReportTemplate)new ReportStorageHelper(context).LoadXtraReport(current.Id.ToString());
                // After the layout is loaded and saved unchanged, raising the demanded-data
                // handler on the template rebinds the shown name to the real column NAME.
                ReportDataSourceFactory.OnDataSourceDemanded(running, EventArgs.Empty);
                Assert.Equal("[NAME] = ?id", ((SelectQuery)((SqlDataSource)running.DataSource).Queries["Department"]).FilterString);

                // Loading or saving under an id with no report fails with a FaultException, and
                // the message is compared exactly.
                var fault = Assert.Throws<FaultException>(() => storage.GetData("999"));
                Assert.Equal("An error occured while getting the report.", fault.Message);
                Assert.Throws<FaultException>(() => storage.SetData(report, "999"));
            }
        }

        [Fact]
        public void NewLayoutsStartWithTheirDataSourceAndSaveUnderAUrl()
        {
            using (var db = new TestDatabase())
            using (var helper = new ReportStorageHelper(Login(db)))
            {
                // A blank layout for data source 11 names the report by its title in Name and
                // DisplayName. It holds one SqlDataSource component whose Department view has the
                // fields SEQUENCE, Name and Deleted.
                var layout = Xml(helper.GetBlankReportLayout(new Report { Title = "T", Category = 1, DataSources = "11", Module = 11 }));
                Assert.Equal(new[] { "T", "T" }, new[] { "Name", "DisplayName" }.Select(a => (string)layout.Attribute(a)));
                var source = layout.Element("ComponentStorage").Element("Component");
                Assert.Equal("SqlDataSource", (string)source.Attribute("Name"));
                Assert.Equal(new[] { "SEQUENCE", "Name", "Deleted" }, source.Descendants("View").Single(v => (string)v.Attribute("Name") == "Department").Elements().Select(f => (string)f.Attribute("Name")));
                // With no data sources and module 0, the root has no DataSource attribute.
                Assert.Null(Xml(helper.GetBlankReportLayout(new Report { Title = "Blank", Category = 8, DataSources = "", Module = 0 })).Attribute("DataSource"));

                // HasParameters counts only visible parameters, so the same report saved with its
                // parameter hidden reports false.
                var report = new XtraReport();
                report.Parameters.Add(new Parameter { Name = "from", Visible = true });
                var saved = helper.SaveReport(report, "T2");
                Assert.True(saved.HasParameters);
                // Loading by id returns a report named after the saved title.
                Assert.Equal("T2", helper.LoadXtraReport(saved.Id.ToString()).Name);
                report.Parameters[0].Visible = false;
                Assert.False(helper.SaveReport(report, "T2").HasParameters);
                // Saving again under T2 updated the same row, found by title, and LoadReportInfo
                // leaves the layout out.
                Assert.Equal(saved.Id, helper.LoadReportInfo("T2").Id);
                Assert.Null(helper.LoadReportInfo("T2").Layout);
                // Non-numeric text given as an id makes LoadXtraReportLayout throw a plain
                // Exception.
                Assert.Throws<Exception>(() => helper.LoadXtraReportLayout("abc"));
            }
        }

        [Fact]
        public void DataSourcesAreChosenMergedAndRepointed()
        {
            using (var db = new TestDatabase(Bob))
            {
                var context = Login(db);
                // The factory takes its own context and an InMemoryCache; the helper saves and
                // reloads the layouts the factory works on.
                using (var factory = new ReportDataSourceFactory(context, new InMemoryCache()))
                using (var helper = new ReportStorageHelper(context))
                {
                    // Local helper returning the query names of the single data source, in order.
                    string[] Queries(IDictionary<string, object> sources) => ((SqlReportDataSource)sources.Single().Value).Queries.Select(q => q.Name).ToArray();
                    // With no ids the module's own Department query is used; ids 1 and 2 give
                    // Location and then Department, and an XtraReport type report gets all three,
                    // User Sessions included.
                    Assert.Equal(new[] { "Department" }, Queries(factory.GetDataSources(new Report { Module = 11 }, 1, null)));
                    Assert.Equal(new[] { "Location", "Department" }, Queries(factory.GetDataSources(new Report { Module = 11 }, 1, new[] { 1, 2 })));
                    // Another user's factory leaves this one's context alone.
                    using (new ReportDataSourceFactory(db.Login("BOB"), new InMemoryCache()))
                        Assert.Equal(new[] { "Location", "Department", "User Sessions" }, Queries(factory.GetDataSources(new Report { Type = ReportType.XtraReport }, 1, null)));
                    // The single source is keyed SqlDataSource.
                    Assert.Equal("SqlDataSource", factory.GetDataSources(new Report { Module = 11 }, 1, null).Single().Key);

                    // The saved report points the report itself, a calculated field and two nested
                    // detail bands at a source whose only query is Old.
                    var stale = new SqlReportDataSource { Name = "SqlDataSource" };
                    stale.Queries.Add(new SelectQuery { Name = "Old" });
                    var report = new XtraReportTemplate { DataSource = stale, DataMember = "Old" };
                    report.CalculatedFields.Add(new CalculatedField { DataSource = stale, DataMember = "Old" });
                    var band = new DetailReportBand { DataSource = stale, DataMember = "Old" };
                    band.Bands.Add(new DetailReportBand { DataSource = stale, DataMember = "Old" });
                    report.Bands.Add(band);
                    var saved = helper.SaveReport(report, "Stale");

                    // GetDataSources for the saved report and id 2 rewrites its stored layout: one
                    // Department query, no data member, and the calculated field and the inner
                    // band now point at the report's new source object.
                    factory.GetDataSources(saved, 1, new[] { 2 });
                    var reloaded = helper.LoadXtraReport(saved.Id.ToString());
                    Assert.Equal(new[] { "Department" }, ((SqlReportDataSource)reloaded.DataSource).Queries.Select(q => q.Name));
                    Assert.Null(reloaded.DataMember);
                    Assert.Same(reloaded.DataSource, reloaded.CalculatedFields[0].DataSource);
                    var sub = reloaded.Controls.OfType<DetailReportBand>().Single().Controls.OfType<DetailReportBand>().Single();
                    Assert.Same(reloaded.DataSource, sub.DataSource);
                }
            }
        }

        [Fact]
        public void DemandedDataBindsFiltersToColumnsAndParameters()
        {
            // Three queries on _SMDBA_ tables share a column aliased Due Date on DUEDATE; the
            // report filters Calls, a detail band filters Notes, and a nested band filters Tasks
            // on Owner, which no query has.
            var source = new SqlReportDataSource { Name = "SqlDataSource" };
            foreach (var name in new[] { "Calls", "Notes", "Tasks" })
            {
                var table = new Table { Name = "_SMDBA_." + name };
                var query = new SelectQuery { Name = name };
                query.Tables.Add(table);
                query.Columns.Add(new Column { Alias = "Due Date", Expression = new ColumnExpression { ColumnName = "DUEDATE", Table = table } });
                source.Queries.Add(query);
            }
            var report = new XtraReportTemplate { DataSource = source, DataMember = "Calls", FilterString = "[Due Date] > ?p" };
            report.Parameters.Add(new Parameter { Name = "p", Type = typeof(DateTime), Value = new DateTime(2024, 1, 2) });
            var notes = new DetailReportBand { DataSource = source, DataMember = "Notes", FilterString = "[Due Date] < ?p" };
            notes.Bands.Add(new DetailReportBand { DataSource = source, DataMember = "Tasks", FilterString = "[Owner] = ?p" });
            report.Bands.Add(notes);

            // The handler runs twice with different parameter values to show that the bound
            // parameter takes the latest value without being added again.
            ReportDataSourceFactory.OnDataSourceDemanded(report, EventArgs.Empty);
            report.Parameters[0].Value = new DateTime(2024, 2, 3);
            ReportDataSourceFactory.OnDataSourceDemanded(report, EventArgs.Empty);

            var calls = (SelectQuery)source.Queries["Calls"];
            // The alias in each filter becomes the column name, and Calls holds a single parameter
            // whose value is the one set before the second run.
            Assert.Equal("[DUEDATE] > ?p", calls.FilterString);
            Assert.Equal(new DateTime(2024, 2, 3), Assert.Single(calls.Parameters).Value);
            Assert.Equal("[DUEDATE] < ?p", ((SelectQuery)source.Queries["Notes"]).FilterString);
            // The Tasks filter on an unknown column is not carried over, and that query gets no
            // parameters.
            Assert.Null(((SelectQuery)source.Queries["Tasks"]).FilterString);
            Assert.Empty(source.Queries["Tasks"].Parameters);
        }

        [Fact]
        public void DesignerColumnsComeFromTheModuleFields()
        {
            // Module 11 gets the fields TICKETNO, SECRET and AB; the ExcludedFields option 11.5
            // keeps field 5, SECRET, out of the columns.
            using (var db = new TestDatabase("INSERT INTO NAMSYSFIELDS (MODULESEQ, SEQUENCE, NAME, DISPLAYNAME) VALUES (11, 4, 'TICKETNO', 'Ticket #');" +
                                             "INSERT INTO NAMSYSFIELDS (MODULESEQ, SEQUENCE, NAME, DISPLAYNAME) VALUES (11, 5, 'SECRET', 'Secret');" +
                                             "INSERT INTO NAMSYSFIELDS (MODULESEQ, SEQUENCE, NAME, DISPLAYNAME) VALUES (11, 6, 'AB', 'A&B v.2');" +
                                             "INSERT INTO NAMSYSOPTIONS (NAME, VALUE) VALUES ('ExcludedFields', '11.5');"))
            {
                var context = Login(db);
                using (var factory = new ReportDataSourceFactory(context, new InMemoryCache()))
                {
                    var report = new XtraReport { DataSource = factory.GetDataSources(new Report { Module = 11 }, 1, null).Single().Value, DataMember = "Department" };
                    // RefreshDataSource adds the module's fields after the view's own columns;
                    // Ticket # becomes Ticket No and A&B v.2 becomes AB v 2.
                    factory.RefreshDataSource(report);
                    var query = (SelectQuery)((SqlDataSource)report.DataSource).Queries[0];
                    Assert.Equal(new[] { "SEQUENCE", "Name", "Deleted", "Ticket No", "AB v 2" }, query.Columns.Select(c => c.ActualName));
                    // The expression keeps the database column name, and every column points at
                    // the query's first table.
                    Assert.Equal("TICKETNO", ((ColumnExpression)query.Columns[3].Expression).ColumnName);
                    Assert.All(query.Columns, c => Assert.Same(query.Tables[0], ((ColumnExpression)c.Expression).Table));

                    // A table named without its schema.
                    var plain = new SelectQuery { Name = "Plain" };
                    plain.Tables.Add(new Table { Name = "_DEPARTMENT_" });
                    ((SqlDataSource)report.DataSource).Queries.Add(plain);
                    report.DataMember = "Plain";
                    factory.RefreshDataSource(report);
                    // The query still gets the same five columns.
                    Assert.Equal(5, plain.Columns.Count);
                }
            }
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            // The helper is built with a null context, so encryption here needs no login.
            using (var helper = new ReportStorageHelper(null))
            {
                var clear = Encoding.UTF8.GetBytes("layout");
                // Encryption changes the bytes and gives the same bytes for the same input each
                // time, and decryption restores the input.
                var crypt = helper.AESEncryptBytes(clear);
                Assert.NotEqual(clear, crypt);
                Assert.Equal(crypt, helper.AESEncryptBytes(clear));
                Assert.Equal(clear, helper.AESDecryptBytes(crypt));
            }
        }

        [Fact]
        public void LogBridgeWritesTheMessage()
        {
            // A trace listener captures what ReportLoggingService writes; removing it in finally
            // keeps it from receiving output from other tests.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                var logging = new ReportLoggingService();
                logging.Error("disk {full}");
                logging.Info("opened");
                logging.LogException(new InvalidOperationException("boom"), "saving");
                Trace.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Errors get ERROR and a fixed prefix, with braces written as they are; info gets
            // INFO; an exception is logged with the fixed prefix, its context text and its
            // message.
            Assert.Contains("ERROR Reporting error occurs: disk {full}", log.ToString());
            Assert.Contains("INFO opened", log.ToString());
            Assert.Contains("Reporting error occurs: saving", log.ToString());
            Assert.Contains("boom", log.ToString());
        }
    }
}
