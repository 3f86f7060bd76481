/*
 * Checks the settings side of Configuration: system, info access, monitor, email, purchase,
 * lookup, default form, group, holiday, workflow and service settings. Most tests save a JObject
 * through a Persist or Save method and read back through the matching Get, and sometimes query
 * NAMSYSPROPERTIES directly with db.Scalar to see the stored form. Synced hooks the metadata's
 * Changed event before the Configuration is built, so a test can assert which sync calls a save
 * raised and in what form. The Servers rows provide the mail and service management services that
 * the email, monitor and service settings look up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.BOM.Configuration;
using TrackIt.Core.DAL.DataAccess;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Configuration
{
    public class SettingsTests
    {
        private const string Servers =
            "INSERT INTO NAMSYSSERVERS (SERVER_NAME, SERVICENAME, SERVICETYPE) VALUES ('APP01', 'TrackItJob', 1), ('APP01', 'TrackItMail', 2), ('APP02', 'TrackItSM', 6);";

        /// <summary>
        /// The syncs the metadata receives, as "action,category,parameter".
        /// </summary>
        private static List<string> Synced(ApplicationContext context)
        {
            // Entries are appended as the event fires, so the returned list fills in after Synced
            // returns; the cast requires the context's MetaData to be that concrete class.
            var synced = new List<string>();
            ((NAMMETADATALib.MMetadataClass)context.MetaData).Changed += (action, category, param) => synced.Add(action + "," + category + "," + param);
            return synced;
        }

        [Fact]
        public void SystemSettingsAreSavedAsPropertiesAndOptions()
        {
            using (var db = new TestDatabase())
            {
                var context = db.Login();
                var synced = Synced(context);
                using (var configuration = new BLL.Configuration.Configuration(context))
                {
                    // One call writes both kinds of setting: the first three names land in the
                    // NamSys properties, the rest in the SmSys flags.
                    configuration.PersistSystemSettings(JObject.Parse("{ DisplayMyProfile: true, ShowDetailedErrorMsg: false, AlwaysShowDetailsSection: 'x', Precision: '3', EnableWordWrapping: true, DisableNewButton: true }"));
                    var properties = configuration.GetSystemSettingsNamSysProperties();
                    // Booleans are stored as 1 and 0, strings are kept as given, and a setting
                    // never saved reads as empty.
                    Assert.Equal("1 0 x ", $"{properties["DisplayMyProfile"]} {properties["ShowDetailedErrorMsg"]} {properties["AlwaysShowDetailsSection"]} {properties["RememberLastUserName"]}");
                    var flags = configuration.GetSystemSettingsSmSysFlags();
                    // Flags store booleans as True, unlike the properties' 1 and 0; an unsaved
                    // flag reads as empty.
                    Assert.Equal("3 True True ", $"{flags["Precision"]} {flags["EnableWordWrapping"]} {flags["DisableNewButton"]} {flags["FirstDay"]}");
                    // The whole save raises a single sync.
                    Assert.Equal(new[] { "1,10,syspropseq=0" }, synced);

                    var setting = configuration.GetSystemSettingNamSysProperty("DisplayMyProfile");
                    setting.Value = "0";
                    configuration.PersistSystemSettingNamSysProperty(setting);
                    // Saving a name not stored yet adds it.
                    configuration.PersistSystemSettingNamSysProperty(new SystemSettingNamSysProperty { Name = "Theme", Value = "dark" });
                    Assert.Equal("0 dark", configuration.GetSystemSettingNamSysProperty("DisplayMyProfile").Value + " " + configuration.GetSystemSettingNamSysProperty("Theme").Value);
                    // An unknown name gives null.
                    Assert.Null(configuration.GetSystemSettingNamSysProperty("Nothing"));
                }
            }
        }

        [Fact]
        public void InfoAccessSettingsAreStoredInLowerCase()
        {
            using (var db = new TestDatabase())
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                configuration.PersistIASettings(JObject.Parse("{ EnableIAForServiceDesk: 'TRUE', EnableIAForSelfService: false }"));
                var settings = configuration.GetSystemIASettings();
                // String and boolean values alike are stored lower-cased: TRUE becomes true and
                // false stays false.
                Assert.Equal("true false", settings["EnableIAForServiceDesk"] + " " + settings["EnableIAForSelfService"]);
            }
        }

        [Fact]
        public void MonitorSettingsAreReadAndSavedPerServer()
        {
            using (var db = new TestDatabase(Servers + "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'namMBLMailParams', 'a,b,c,d,0');"))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // The last argument true selects the job monitor; false selects mail.
                configuration.PersistMonitorConfigSettings(JObject.Parse("{ namMBLJobRetryMax: 3, namMBLJobStaleTimeout: 30, ParamJob: 'threads=4' }"), true);
                var job = configuration.GetMonitorConfigNamSysProperties("http://127.0.0.1/response", true);
                Assert.Equal("4 30 threads=4 1,10;", $"{job["namMBLJobRetryMax"]} {job["namMBLJobStaleTimeout"]} {job["ParamJob"]} {job["ServiceState"]}");
                // A retry count that is not a number throws FormatException.
                Assert.Throws<FormatException>(() => configuration.PersistMonitorConfigSettings(JObject.Parse("{ namMBLJobRetryMax: 'many', ParamJob: 'x' }"), true));

                // The mail monitor fills the empty response URL (mail parameters' fifth value not
                // 1) and saves it; once set it stays.
                var mail = configuration.GetMonitorConfigNamSysProperties("http://127.0.0.1/response", false);
                Assert.Equal("http://127.0.0.1/response 2,10;", $"{mail["namMBLResponseURL"]} {mail["ServiceState"]}");
                // Once a URL is stored, a different default URL does not replace it.
                Assert.Equal("http://127.0.0.1/response", configuration.GetMonitorConfigNamSysProperties("http://127.0.0.1/other", false)["namMBLResponseURL"]);
                // With the fifth mail parameter set to 1 and the URL saved empty, reading no
                // longer fills it in.
                configuration.PersistMonitorConfigSettings(JObject.Parse("{ namMBLResponseURL: '', namMBLMailParams: 'a,b,c,d,1' }"), false);
                Assert.Equal("", configuration.GetMonitorConfigNamSysProperties("http://127.0.0.1/other", false)["namMBLResponseURL"]);
            }
        }

        [Fact]
        public void EmailSettingsKeepTheStoredPasswordBehindTheMask()
        {
            using (var db = new TestDatabase(Servers))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // A second login, used to show the save reaches another session's metadata.
                var otherSession = db.Login();
                // Nothing is stored yet, so the port defaults to 25.
                Assert.Equal(25, configuration.GetEmailSettings().SmtpSettings.Port);
                var smtp = new BLL.Configuration.Configuration.SmtpSettings("help@example.com", "help@example.com", false)
                {
                    MailServer = "127.0.0.1", Port = 587, SecurityType = BLL.Configuration.Configuration.ConnectionSecurityType.SSL, Authenticate = true, User = "help", Password = "s3cret"
                };
                configuration.SaveEmailSettings(smtp);
                var stored = db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'SMTPCONFIG'").ToString().Split(',');
                // The stored value is a comma list starting with server and port, then the two set
                // flags, each stored as 1.
                Assert.Equal("127.0.0.1,587,1,1", string.Join(",", stored.Take(4)));
                // The password, sixth in the list, is not stored as typed.
                Assert.NotEqual("s3cret", stored[5]);
                // The other session's metadata holds the same stored value without reloading.
                Assert.Equal(string.Join(",", stored), otherSession.MetaData.SysProp["SMTPCONFIG"]);

                var read = configuration.GetEmailSettings().SmtpSettings;
                // The password reads back masked.
                Assert.Equal("help@example.com 127.0.0.1 SSL help ************* True", $"{read.FromAddress} {read.MailServer} {read.SecurityType} {read.User} {read.Password} {read.AppendReplyTo}");
                configuration.SaveEmailSettings(read);
                // Saving the masked password keeps the stored one, which GetEmailSettings(true)
                // returns unmasked.
                Assert.Equal("s3cret", configuration.GetEmailSettings(true).SmtpSettings.Password);
                // A null argument gives null.
                Assert.Null(configuration.GetEmailSettings(null));

                configuration.SaveNamMBLSSDResponseURL("http://127.0.0.1/ssd");
                configuration.SaveRestrictedEmailProperties(JObject.Parse("{ RestrictedEmailUsers: 'bot', RestrictedEmailAddress: 'noreply@example.com', RestrictedEmailSubjects: 'Out of office' }"));
                // The three restricted values are joined with | in the order users, address,
                // subjects.
                Assert.Equal("bot|noreply@example.com|Out of office", configuration.GetRestrictedEmailProperties());
                Assert.Equal("http://127.0.0.1/ssd", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'namMBLSSDResponseURL'"));
            }

            // With no mail service the server settings are still saved.
            using (var db = new TestDatabase())
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // No Servers rows here, yet the SMTP line is still written.
                configuration.SaveEmailSettings(new BLL.Configuration.Configuration.SmtpSettings("help@example.com", "help@example.com", false) { MailServer = "127.0.0.1", Port = 2525 });
                Assert.StartsWith("127.0.0.1,2525,", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'SMTPCONFIG'").ToString());
            }
        }

        [Fact]
        public void PurchaseSettingsRefuseANumberAlreadyUsed()
        {
            using (var db = new TestDatabase(
                "INSERT INTO PURCHASE_ORDER (SEQUENCE, PONUMBER) VALUES (1, 'PO1049'), (2, 'PO1050'), (3, 'POX7'), (4, 'REQ2000');" +
                "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'purchaseOrderPrefix', 'PO'), (2, 'purchaseOrderSequence', '1000'), (3, 'purchaseOrderNumberNumericPart', '1050');"))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // save returns the result as a string: True when accepted, otherwise the number
                // that blocked it.
                Func<string, string, string> save = (prefix, sequence) => configuration.PersistPurchaseSettings(JObject.Parse(
                    $"{{ POautoInc: 'True', prefix: '{prefix}', sequence: '{sequence}', shipTo: 'Dock 1', billTo: 'HQ', taxRate: 8.5 }}"));

                // PO1050 exists, so sequence 1050 is refused and 1050 returned; nothing is saved
                // and the numeric part property keeps 1050.
                Assert.Equal("1050", save("PO", "1050"));
                // After the first value, the stored values are an empty bill-to and auto-increment
                // flag, the old sequence 1000, prefix PO and no tax rate.
                Assert.Equal("||1000|PO|", string.Join("|", configuration.GetPurchaseSettingsNamSysProperties().Skip(1)));
                Assert.Equal("1050", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'purchaseOrderNumberNumericPart'"));
                // 1051 is above every PO number in use, so the save succeeds and clears the
                // numeric part.
                Assert.Equal("True", save("PO", "1051"));
                Assert.Equal("Dock 1|HQ|True|1051|PO|8.5", string.Join("|", configuration.GetPurchaseSettingsNamSysProperties()));
                Assert.Equal("", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'purchaseOrderNumberNumericPart'"));
                Assert.Equal("True", save("REQ", "2001"));
                // With prefix REQ, 2001 was accepted but 1 is refused and returns 2000, the REQ
                // number already used.
                Assert.Equal("2000", save("REQ", "1"));
            }
        }

        [Fact]
        public void LookupListsAreSavedAndTheirValuesFoundInUse()
        {
            using (var db = new TestDatabase(
                "INSERT INTO NAMSYSFIELDS (MODULESEQ, SEQUENCE, NAME, DISPLAYNAME, BASENAME, ISVIRTUAL) VALUES (5, 9, 'SITE', 'Site', 'NAME', 1);" +
                "INSERT INTO _LOCATION_ (SEQUENCE, NAME) VALUES (1, 'HQ'), (2, 'Depot');"))
            {
                var context = db.Login();
                var synced = Synced(context);
                using (var configuration = new BLL.Configuration.Configuration(context))
                {
                    // The type and default arrive quoted and are stored without the quotes; the
                    // last argument gives the values for the field's table.
                    configuration.PersistLookup("5", "9", "'E{HQ=Head office;Lab=Laboratory}'", "'HQ'", " 'Lab' ");
                    // The save raises one sync naming table 5 and column 2.
                    Assert.Equal(new[] { "2,17,tblseq=5;colseq=2" }, synced);
                    Assert.Equal("E{HQ=Head office;Lab=Laboratory}|HQ", db.Scalar("SELECT SMTYPE || '|' || SMDEFAULTS FROM SMDATAMAP WHERE TBLSEQ = 5 AND COLSEQ = 2"));
                    // The location table now holds HQ and Lab only: Depot is gone and Lab has been
                    // added.
                    Assert.Equal("HQ Lab", db.Scalar("SELECT GROUP_CONCAT(NAME, ' ') FROM _LOCATION_"));
                    // Item checks go by table and column: Lab is found in use, Depot no longer is.
                    Assert.True(configuration.CheckLookupItemInUse("5", "2", "'Lab'"));
                    Assert.False(configuration.CheckLookupItemInUse("5", "2", "Depot"));
                    // Field 99 does not exist in module 5, so ArgumentException is thrown.
                    Assert.Throws<ArgumentException>(() => configuration.PersistLookup("5", "99", "'E{}'", null, null));
                }
            }
        }

        [Fact]
        public void DefaultFormIsTheLaunchFormElseTheModulesFirstForm()
        {
            using (var db = new TestDatabase(
                "INSERT INTO _GROUPS_ (SEQUENCE, CODE) VALUES (2, 'HELPDESK');" +
                "INSERT INTO NAMSYSFORMS (SEQUENCE, NAME, MODULESEQ) VALUES (1, 'Location', 5), (2, 'Location detail', 5), (6, 'Quick ticket', 24), (7, 'Ticket', 24), (8, 'Ticket 2', 24);" +
                "INSERT INTO NAMSYSTABS (SEQUENCE, MODULESEQ, FORMSEQ, GROUPSEQ, DISPLAYNAME, LAUNCHFORMSEQ) VALUES (1, 5, NULL, 1, 'Locations', 2), (2, 5, NULL, 0, 'All locations', NULL), (3, 24, NULL, 0, 'Tickets', NULL);"))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // Group 1 in module 5 gets launch form 2 from its own tab; group 2 has no tab of
                // its own and the all-groups tab has no launch form, so it gets form 1; module 24
                // gives 7, not the lower-numbered 6.
                Assert.Equal("2 1 7", configuration.GetDefaultForm(1, 5) + " " + configuration.GetDefaultForm(2, 5) + " " + configuration.GetDefaultForm(1, 24));
            }
        }

        [Fact]
        public void ActiveGroupsSortedByName()
        {
            using (var db = new TestDatabase("INSERT INTO _GROUPS_ (SEQUENCE, CODE, \"_INACTIVE_:\") VALUES (2, 'HELPDESK', 0), (3, 'ARCHIVE', 1), (4, 'AGENTS', 0);"))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // ADMINISTRATORS with id 1 is present without seeding; inactive ARCHIVE is left
                // out and the rest are sorted by name.
                Assert.Equal("1 ADMINISTRATORS|4 AGENTS|2 HELPDESK", string.Join("|", configuration.GetGroups().Cast<Groups>().Select(g => g.Seq + " " + g.Group)));
            }
        }

        [Fact]
        public void HolidaysInWordsOrInTheUsersCultureAndDeleted()
        {
            using (var db = new TestDatabase(
                "INSERT INTO HOLIDAYS (SEQUENCE, NAME, LENGTH, ONDATE, WEEKNUM, WEEKDAY, MONTH, ISRULE, YEARLY) VALUES (1, 'Founders day', 1, NULL, 1, 2, 1, 1, 1)," +
                " (2, 'Christmas', 2, '2025-12-25 00:00:00.000', NULL, NULL, NULL, 0, 0), (3, 'Last friday', 1, NULL, 0, 6, 0, 1, 1);"))
            {
                var context = db.Login();
                // The same fixed two-hour offset shifts the stored holiday date.
                context.TimeZone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
                using (var configuration = new BLL.Configuration.Configuration(context))
                {
                    var holidays = configuration.GetHolidays(new CultureInfo("de-DE")).Cast<Holidays>().ToList();
                    // Rules are put in words: week number 1 gives First, 0 gives Last, and month 0
                    // gives every month; a fixed date is formatted in the given culture.
                    Assert.Equal("First Monday of January|25.12.2025|Last Friday of every month", string.Join("|", holidays.Select(h => h.Date)));
                    // For rules the parameters are week number, weekday, month and yearly flag;
                    // the fixed holiday keeps length 2 and yearly 0.
                    Assert.Equal("1 2 1 1|2 0|0 6 0 1", $"{holidays[0].Param1} {holidays[0].Param2} {holidays[0].Param3} {holidays[0].Param4Ext}|{holidays[1].Length} {holidays[1].Param4Ext}|{holidays[2].Param1} {holidays[2].Param2} {holidays[2].Param3} {holidays[2].Param4Ext}");
                    // The stored midnight becomes 02:00 in the client's zone.
                    Assert.Equal(new DateTime(2025, 12, 25, 2, 0, 0), holidays[1].StartDate);

                    configuration.DeleteHoliday("2");
                    // The id is passed as a string; holidays 1 and 3 remain, in sequence order.
                    Assert.Equal(new[] { 1, 3 }, configuration.GetHolidays(CultureInfo.InvariantCulture).Cast<Holidays>().Select(h => h.sequence));

                    // A null field of a rule adds no word.
                    db.Execute("INSERT INTO HOLIDAYS (SEQUENCE, NAME, LENGTH, WEEKNUM, WEEKDAY, MONTH, ISRULE) VALUES (4, 'Mondays', 1, NULL, 2, 1, 1);");
                    Assert.Equal("Monday of January", configuration.GetHolidays(CultureInfo.InvariantCulture).Cast<Holidays>().Last().Date);
                }
            }
        }

        [Fact]
        public void WorkflowStatusesComeFromTheDatabase()
        {
            const string Statuses = "INSERT INTO _USERSTATUS_ (SEQUENCE, NAME, CATEGORY) VALUES (1, 'Waiting', 0), (2, 'On order', 1), (3, 'Parts', 0);";
            using (var db = new TestDatabase(Statuses))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // Without a WorkFlowXML property each status category becomes a job type holding
                // its statuses in sequence order.
                Assert.Equal("0:Waiting,Parts|1:On order", string.Join("|", configuration.LoadStatuses().JobTypes.Select(j => j.Id + ":" + string.Join(",", j.Statuses.Select(s => s.Name)))));
            }

            using (var db = new TestDatabase(Statuses + "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'WorkFlowXML', '<WorkFlow><JobTypes><JobType Id=\"1\" Name=\"Work orders\" /></JobTypes></WorkFlow>');"))
            using (var configuration = new BLL.Configuration.Configuration(db.Login()))
            {
                // With the property set, only the job types it declares appear, named from it, so
                // type 1 carries only its own status.
                var workOrders = configuration.LoadStatuses().JobTypes.Single();
                Assert.Equal("Work orders: On order", workOrders.Name + ": " + string.Join(",", workOrders.Statuses.Select(s => s.Name)));
            }
        }

        [Fact]
        public void ServiceSettingsAndInfoWithoutWindowsServiceControl()
        {
            using (var db = new TestDatabase(Servers))
            {
                var context = db.Login();
                var synced = Synced(context);
                using (var configuration = new BLL.Configuration.Configuration(context))
                {
                    // The results come back as RestApiResults<ServiceInfo> and are cast to reach
                    // Data.
                    var management = (SDM.ApiEndpoints.Core.v1.RestApiResults<BLL.Administration.ServiceInfo>)configuration.GetServiceManagementServiceSettings();
                    var mail = (SDM.ApiEndpoints.Core.v1.RestApiResults<BLL.Administration.ServiceInfo>)configuration.GetServiceInfo(2);
                    // Service management finds the type 6 service, GetServiceInfo(2) the mail
                    // service.
                    Assert.Equal("app02 TrackItSM UnKnown|app01 TrackItMail", $"{management.Data.ServerName} {management.Data.ServiceName} {management.Data.ServiceState}|{mail.Data.ServerName} {mail.Data.ServiceName}");
                    // No type 3 service is listed, so Data is null.
                    Assert.Null(((SDM.ApiEndpoints.Core.v1.RestApiResults<BLL.Administration.ServiceInfo>)configuration.GetServiceInfo(3)).Data);
                    // Toggling needs a service controller, which is not reachable here, whether
                    // starting mail or stopping the job service.
                    Assert.StartsWith("Could not obtain ServiceController instance", Assert.Throws<Exception>(() => configuration.ToggleService(2, true)).Message);
                    Assert.StartsWith("Could not obtain ServiceController instance", Assert.Throws<Exception>(() => configuration.ToggleService(1, false)).Message);

                    // The argument 5 fills tblseq={0}, and Update with Fields shows in the sync as
                    // 2,17.
                    configuration.SyncChanges(new SyncChangesObject(SyncAction.Update, SyncCategory.Fields, "tblseq={0}", 5));
                    Assert.Equal(new[] { "2,17,tblseq=5" }, synced);

                    // The directory is asked only for a domain user; with none reachable the SID is empty.
                    Assert.Equal("", BLL.Configuration.Configuration.GetWindowsUserSIDField("127.0.0.1\\bob"));
                    Assert.Equal("", BLL.Configuration.Configuration.GetWindowsUserSIDField("bob"));
                }
            }
        }
    }
}
