using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using TrackIt.Core.BLL.Administration;
using Xunit;
using AD = TrackIt.Core.BLL.Administration.ActiveDirectory.ActiveDirectory;

namespace TrackIt.Core.BLL.Tests.DirectoryImport
{
    /// <summary>
    /// The directory stand-in (stubs/ActiveDirectory): slapd on 127.0.0.1:3890 with its seed,
    /// started afresh for the tests and stopped after them.
    /// </summary>
    public sealed class DirectoryServer : IDisposable
    {
        /// <summary>
        /// The constructor blocks until the start script exits; xUnit builds one instance per test
        /// class through IClassFixture, so the server runs for the whole class.
        /// </summary>
        public DirectoryServer()
        {
            Run("start.sh");
        }

        public void Dispose()
        {
            Run("stop.sh");
        }

        /// <summary>
        /// Finds the script by walking up from the test binaries' folder until
        /// stubs/ActiveDirectory holds it, runs it with bash without shell execution, waits for it,
        /// and fails the fixture if it exits non-zero.
        /// </summary>
        private static void Run(string script)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "ActiveDirectory", script)))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            using (var process = Process.Start(new ProcessStartInfo("bash", Path.Combine(dir, "stubs", "ActiveDirectory", script)) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    public class DirectoryImportTests : IClassFixture<DirectoryServer>
    {
        private const string Server = "127.0.0.1:3890";
        /// <summary>
        /// Location entries are keyed as location_ plus the server, with the colon of Server
        /// written as _x003A_; a server without a port gives a plain key such as
        /// location_127.0.0.1.
        /// </summary>
        private const string Key = "location_127.0.0.1_x003A_3890";
        private const string Admin = "CN=Administrator,CN=Users,DC=example,DC=com";
        private const string Password = "Adm1n#Pass";

        /// <summary>
        /// Reads the stored settings XML raw, so tests can check what was written, such as whether
        /// the password text appears in it.
        /// </summary>
        private static string Settings(TestDatabase db) => (string)db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'DirectoryImporter'");

        private static SelectionLicense Selection(string name, string license, string className, string fullPath) => new SelectionLicense(name, license, className, fullPath);

        /// <summary>
        /// A location for the directory stand-in, its import items and the group technicians join.
        /// </summary>
        private static void Configure(TestDatabase db, bool deleteUsers = false)
        {
            // The location is saved first so that the importer opened for Server on the next line
            // finds it.
            new DirectoryImporter(db.Login()).SaveLocationSetting(new ActiveDirectorySettings { serverNameOrIp = Server, username = Admin, password = Password });
            var importer = new DirectoryImporter(db.Login(), Server);
            // Stores the importer's current technician and requestor field lists back unchanged,
            // with group sequence 1, whose members the import test later counts.
            importer.SetFields(importer.GetTechnicianFields(), importer.GetRequestorFields(), 1);
            // Technicians come from the Staff organizational unit with Named licensing and
            // requestors from the Support Leads group with SelfService; deleteUsers becomes the
            // stored delete-users-not-found flag.
            importer.SetGroupAndLicensing(new List<SelectionLicense> { Selection("Staff", "Named", "organizationalUnit", "//example.com/Staff") },
                new List<SelectionLicense> { Selection("Support Leads", "SelfService", "group", "//example.com/Groups/Support Leads") }, deleteUsers);
        }

        [Fact]
        public void LoginsAreCheckedAgainstTheDirectory()
        {
            // TestConnection reports an established connection only when the bind with these
            // credentials works.
            Assert.True(AD.TestConnection(Admin, Password, Server, false, false).ConnectionEstablished);
            Assert.False(AD.TestConnection(Admin, "wrong", Server, false, false).ConnectionEstablished);
            Assert.NotNull(AD.GetDirectoryEntry(Server, Admin, Password));
            Assert.NotNull(AD.GetDirectoryEntry("LDAP://" + Server, Admin, Password));
            Assert.Null(AD.GetDirectoryEntry(Server, Admin, "wrong"));
            using (var db = new TestDatabase())
            {
                // The delete-permission check needs LdapConnection, which Mono lacks: no connection.
                var result = new DirectoryImporter(db.Login()).TestDirectoryConnection(new ActiveDirectorySettings { serverNameOrIp = Server, username = Admin, password = Password });
                Assert.Equal((false, 0), (result.ConnectionEstablished, result.ErrorCode));
            }
        }

        [Fact]
        public void LocationsAreSavedRenamedAndDeleted()
        {
            using (var db = new TestDatabase())
            {
                var context = db.Login();
                // A fresh database has no locations; loadDefaultXml gives the built-in field list,
                // whose first technician mapping is field 4 from sAMAccountName.
                Assert.Empty(new DirectoryImporter(context).ActiveDirectoryLocationList);
                Assert.Equal("4 sAMAccountName", new DirectoryImporter(context, loadDefaultXml: true).GetTechnicianFields().Select(f => f.FieldSeq + " " + f.ExternalName).First());

                new DirectoryImporter(context).SaveLocationSetting(new ActiveDirectorySettings { serverNameOrIp = Server, username = Admin, password = Password });
                // The saved XML does not hold the password as given, yet GetLocationSetting below
                // hands back the original, so it is converted on the way in and out.
                Assert.DoesNotContain(Password, Settings(db));
                var importer = new DirectoryImporter(context, Server);
                // The new location is listed under Key with the value true.
                Assert.True(importer.ActiveDirectoryLocationList[Key]);
                var settings = importer.GetLocationSetting(Key);
                Assert.Equal((Admin, Password, Server), (settings.username, settings.password, settings.serverNameOrIp));
                // A newly saved location starts with six technician field mappings.
                Assert.Equal(6, importer.GetTechnicianFields().Count);

                // Renamed; the mask keeps the password.
                importer.SaveLocationSetting(new ActiveDirectorySettings { location = Key, serverNameOrIp = "127.0.0.1", username = Admin, password = ActiveDirectorySettings.PasswordReplacementString });
                // A new importer is opened for the new server name; the single list entry now has
                // the key without the port.
                importer = new DirectoryImporter(context, "127.0.0.1");
                Assert.Equal("location_127.0.0.1", importer.ActiveDirectoryLocationList.Single().Key);
                Assert.Equal(Password, importer.GetLocationSetting("location_127.0.0.1").password);

                importer.IsRunning = true;
                // IsRunning reaches the database only through SaveIsRunningSetting, which a new
                // importer then reads back.
                importer.SaveIsRunningSetting();
                Assert.True(new DirectoryImporter(context).IsRunning);
                importer.IsRunning = false;
                // Saving with no location settings and both flags true records a run: a later read
                // shows lastResult true, the running flag cleared and a lastRun value filled in.
                importer.SaveLocationSetting(null, true, true);
                dynamic run = new DirectoryImporter(context).GetDirectoryImportSettings();
                Assert.Equal((true, false, true), (run.lastResult, run.isImporterRunning, long.Parse(run.lastRun) > 1600000000000L));

                // Deleting removes both the list entry and the location's own section, so no
                // location_127 text is left in the XML.
                importer.DeleteLocationSetting("location_127.0.0.1");
                Assert.Empty(new DirectoryImporter(context).ActiveDirectoryLocationList);
                Assert.DoesNotContain("location_127", Settings(db));

                // Two locations in a row from one importer; one whose list entry is lost is deleted too.
                importer = new DirectoryImporter(context);
                // One instance saves two new locations in turn, and a fresh importer then lists
                // both.
                importer.SaveLocationSetting(new ActiveDirectorySettings { serverNameOrIp = "localhost", username = Admin, password = Password });
                importer.SaveLocationSetting(new ActiveDirectorySettings { serverNameOrIp = "dc2.example.com", username = Admin, password = Password });
                Assert.Equal(2, new DirectoryImporter(context).ActiveDirectoryLocationList.Count);
                // Strips only the list entry for localhost from the XML, leaving its section
                // behind.
                db.Execute("UPDATE NAMSYSPROPERTIES SET VALUE = REPLACE(VALUE, '<location_localhost>true</location_localhost>', '') WHERE NAME = 'DirectoryImporter'");
                // Deleting still removes the orphaned section, so no localhost text remains.
                new DirectoryImporter(db.Login()).DeleteLocationSetting("location_localhost");
                Assert.DoesNotContain("localhost", Settings(db));
            }
        }

        [Fact]
        public void OlderSettingsAreUpgraded()
        {
            // Builds settings in the older layout: the location as a nested section holding
            // server, user, the password as NamWorker's SetWorker returns it, run state and one
            // technician item with an empty itemPath.
            var old = "<configuration><rampComponent><section name=\"DirectoryLocation\"><section name=\"location\"><location>" + Server + "</location>"
                + "<username>" + Admin + "</username><password>" + new NAMWORKLib.NamWorker().SetWorker(Password) + "</password>"
                + "<lastRun>1700000000000</lastRun><lastResult>true</lastResult><section name=\"TechnicianImportItems\">"
                + "<item0 objectClass=\"organizationalUnit\" itemPath=\"\" itemName=\"Contractors\" licenseAllocationType=\"Named\" fullPath=\"//example.com/Staff/Contractors\" />"
                + "</section></section></section><section name=\"ImportSettings\"><isRunning>false</isRunning></section></rampComponent></configuration>";
            // The old XML replaces the seeded DirectoryImporter value before any importer reads
            // it.
            using (var db = new TestDatabase($"UPDATE NAMSYSPROPERTIES SET VALUE = '{old}' WHERE NAME = 'DirectoryImporter';"))
            {
                // Opening an importer rewrites the settings into the current layout: the location
                // becomes an entry under Key, and its user and run state carry over.
                var importer = new DirectoryImporter(db.Login(), Server);
                Assert.True(importer.ActiveDirectoryLocationList[Key]);
                Assert.Equal((Admin, "1700000000000", true), (importer.GetLocationSetting(Key).username, importer.LastRun, importer.LastResult));
                // The item's full path is read back in DC= form, while the stored itemPath becomes
                // an LDAP URL made of the server and the OU chain, Contractors then Staff then the
                // domain parts.
                Assert.Equal("//DC=example/Staff/Contractors", importer.GetLicensingTechnicianFields().Single().FullPath);
                // Lower-casing makes the check independent of how the written path is cased.
                Assert.Contains("itempath=\"ldap://127.0.0.1:3890/ou=contractors,ou=staff,dc=example,dc=com\"", Settings(db).ToLowerInvariant());
                // No section named location is left after the upgrade.
                Assert.DoesNotContain("name=\"location\"", Settings(db));
            }
        }

        [Fact]
        public void FieldsAndSelectionsAreSaved()
        {
            using (var db = new TestDatabase())
            {
                // deleteUsers is true here, so the later check on GetDeleteUsersNotFoundInAD reads
                // true.
                Configure(db, true);
                var importer = new DirectoryImporter(db.Login(), Server);
                // Replaces the default mappings: the second technician mapping keeps its
                // expression text [Dr. ]+sn verbatim, requestors get none, and the group becomes
                // 13.
                importer.SetFields(new List<FieldMapping> { new FieldMapping("sAMAccountName", 4), new FieldMapping("[Dr. ]+sn", 7) }, new List<FieldMapping>(), 13);
                // Contractors exists under Staff and Nowhere does not; both selections are kept,
                // but only the found one gets an LDAP itemPath and the other an empty one.
                importer.SetGroupAndLicensing(new List<SelectionLicense> { Selection("Contractors", "Named", "organizationalUnit", "//example.com/Staff/Contractors"),
                    Selection("Nowhere", "Named", "organizationalUnit", "//example.com/Staff/Nowhere") }, new List<SelectionLicense>(), true);

                // A new importer reads everything back from the database.
                importer = new DirectoryImporter(db.Login(), Server);
                Assert.Equal(new[] { "4 sAMAccountName", "7 [Dr. ]+sn" }, importer.GetTechnicianFields().Select(f => f.FieldSeq + " " + f.ExternalName));
                Assert.Empty(importer.GetRequestorFields());
                Assert.Equal((13, true), (importer.GetConfiguredGroupSeq(), importer.GetDeleteUsersNotFoundInAD()));
                Assert.Equal(new[] { "Contractors Named organizationalUnit", "Nowhere Named organizationalUnit" }, importer.GetLicensingTechnicianFields().Select(s => $"{s.Name} {s.LicenseType} {s.ClassName}"));
                var settings = Settings(db).ToLowerInvariant();
                Assert.Contains("itempath=\"ldap://127.0.0.1:3890/ou=contractors,ou=staff,dc=example,dc=com\" itemname=\"contractors\"", settings);
                Assert.Contains("itempath=\"\" itemname=\"nowhere\"", settings);

                // Browsing shows the root: listing its children needs DirectoryEntry.Guid, and the user
                // attributes the schema classes, which Mono lacks.
                Assert.Equal(Server, importer.FetchGroupUsers().Single().Name);
                Assert.Empty(importer.GetActiveDirectoryUserFields());
            }
        }

        [Fact]
        public void ImportMakesTechniciansAndRequestors()
        {
            using (var db = new TestDatabase())
            {
                // OU=Staff holds a disabled account with other flags set, and (in OU=Contractors) a
                // group nested in a group that holds it.
                Configure(db);
                var context = db.Login();
                // The run returns a string array: element 0 is the status code, "0" on success,
                // and element 1 the report text with counts, skipped names and tab-separated user
                // rows.
                var result = new DirectoryImporter(context, Server).ExecuteDirectoryImporter();
                Assert.Equal("0", result[0]);
                Assert.Contains("Technician(s) successfully imported : 3 record(s)", result[1]);
                Assert.Contains("Technician(s) skipped in import: 1 record(s)" + Environment.NewLine + "Paul", result[1]);
                Assert.Contains("Requestor(s) successfully imported : 2 record(s)", result[1]);
                Assert.Contains("mjones\tJones, Mary\tActive", result[1]);

                // No licence is installed: named and self-service seats are refused.
                const string technicians = "SELECT GROUP_CONCAT(CODE || ' ' || FIRSTNAME || ' ' || EMAIL || ' ' || DEPT || ' ' || LOCATION || ' ' || LD_ALLOC_SEQ, ';') FROM _PERSONNEL_ WHERE SEQUENCE > 1";
                // Each technician row is CODE, first name, email, department, location and
                // LD_ALLOC_SEQ, joined with semicolons; the email is stored as SMTP:{address}
                // followed by the address, and LD_ALLOC_SEQ is 0 for all three.
                Assert.Equal("jsmith John SMTP:{john.smith@example.com}john.smith@example.com IT Boston 0;mjones Mary SMTP:{mary.jones@example.com}mary.jones@example.com IT Boston 0;"
                    + "alee Ann SMTP:{ann.lee@example.com}ann.lee@example.com IT Denver 0", db.Scalar(technicians));
                // mjones and alee are both technicians and requestors; requestor rows carry the
                // login as 127\ plus the account name, and 0 for allocation and access level.
                Assert.Equal("mjones 127\\mjones Jones 0 0;alee 127\\alee Lee 0 0", db.Scalar("SELECT GROUP_CONCAT(NAME || ' ' || WINUSERID || ' ' || LASTNAME || ' ' || RQ_ALLOC_SEQ || ' ' || RQL_ACCESS_LEVEL, ';') FROM _REQUESTOR_"));
                // The check joins departments and locations with a space: one department, IT, and
                // two locations, Boston and Denver, all created by the import.
                Assert.Equal("IT Boston;Denver", db.Scalar("SELECT GROUP_CONCAT(NAME, ';') FROM _DEPARTMENT_") + " " + db.Scalar("SELECT GROUP_CONCAT(NAME, ';') FROM _LOCATION_"));
                // Four members in group 1 after the first run.
                Assert.Equal(4, db.Scalar("SELECT COUNT(*) FROM _GROUPDET_ WHERE \"_GROUP_\" = 1"));

                // A second run updates the same users.
                db.Execute("UPDATE _PERSONNEL_ SET FIRSTNAME = 'x', \"_INACTIVE_:\" = 1 WHERE CODE = 'jsmith'");
                // The second run restores jsmith, whose first name and inactive flag were changed
                // just above.
                Assert.Equal("0", new DirectoryImporter(context, Server).ExecuteDirectoryImporter()[0]);
                // Swapping LD_ALLOC_SEQ for _INACTIVE_: leaves the result equal only if every
                // technician's inactive flag is 0, so jsmith is active again and his first name is
                // back to John.
                Assert.Equal(db.Scalar(technicians), db.Scalar(technicians.Replace("LD_ALLOC_SEQ", "\"_INACTIVE_:\"")));
                // Counts stay 4, 2 and 4: the rerun updates rows rather than adding them.
                Assert.Equal("4 2 4", $"{db.Scalar("SELECT COUNT(*) FROM _PERSONNEL_")} {db.Scalar("SELECT COUNT(*) FROM _REQUESTOR_")} {db.Scalar("SELECT COUNT(*) FROM _GROUPDET_")}");

                // Users deleted in the directory: a run reads them with LdapConnection and their binary
                // SIDs, which Mono lacks, so it never gets here; called as the run calls it.
                db.Execute("UPDATE _PERSONNEL_ SET RS_AD_OBJ_SID = 'S-1-5-21-9-1105' WHERE CODE = 'jsmith'; UPDATE _REQUESTOR_ SET RQ_AD_OBJ_SID = 'S-1-5-21-9-1108' WHERE NAME = 'alee'");
                var importer = new DirectoryImporter(context, Server);
                // Found by name through reflection: renaming the private method makes GetMethod
                // return null and the Invoke calls fail.
                var update = typeof(DirectoryImporter).GetMethod("UpdateDeletedUsers", BindingFlags.NonPublic | BindingFlags.Instance);
                var deleted = new List<string> { "S-1-5-21-9-1105", "S-1-5-21-9-1108" };
                // With DeleteUsersNotFoundInAD false, technicians and requestors with matching
                // SIDs are only marked inactive.
                update.Invoke(importer, new object[] { deleted });
                Assert.Equal("jsmith alee", db.Scalar("SELECT CODE FROM _PERSONNEL_ WHERE \"_INACTIVE_:\" = 1") + " " + db.Scalar("SELECT NAME FROM _REQUESTOR_ WHERE INACTIVE = 1"));
                importer.DeleteUsersNotFoundInAD = true;
                // With the flag on, the same call removes them: personnel drops from 4 to 3 and
                // requestors from 2 to 1.
                update.Invoke(importer, new object[] { deleted });
                Assert.Equal("3 1", $"{db.Scalar("SELECT COUNT(*) FROM _PERSONNEL_")} {db.Scalar("SELECT COUNT(*) FROM _REQUESTOR_")}");

                // A login the directory refuses fails the run.
                importer.SaveLocationSetting(new ActiveDirectorySettings { location = Key, serverNameOrIp = Server, username = Admin, password = "wrong" });
                // The stored password was replaced with a wrong one, so the bind fails and the
                // status code is "1".
                Assert.Equal("1", new DirectoryImporter(context, Server).ExecuteDirectoryImporter()[0]);
            }
        }
    }
}
