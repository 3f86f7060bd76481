/*
 * Tests AssetDiscovery against the stub server: checking operator logins, creating, saving,
 * reading back and starting a scanner's scan, reading a device's discovery log, and the helpers
 * that strip passwords and describe schedules. Many calls return a response whose Result holds the
 * data. The assertions look in the stub's State (Scans, ScanConfigurations, TargetLists,
 * schedules) to see what a save actually sent. The scan test is one sequence: read, save, read
 * again, save again, mark executed, then scan now. Each step relies on the server state left by
 * the one before.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class AssetDiscoveryTests
    {
        [Fact]
        public void AdminUserValidated()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            {
                // The third argument false makes "clerk" a non-administrator, as the refusal below
                // shows. "R&D" checks that a login with an ampersand passes through intact.
                server.State.AddOperator("clerk", "pw", false);
                server.State.AddOperator("R&D", "pw");
                using (var discovery = new AssetDiscovery(BcmSetup.Discovery(server), db.Login()))
                {
                    // On success the out code carries the HTTP status as text.
                    Assert.True(discovery.UserValidation("admin", out var code));
                    Assert.Equal("200", code);
                    // A login the server does not know is not valid.
                    Assert.False(discovery.UserValidation("nobody", out code));
                    Assert.True(discovery.UserValidation("R&D", out code));
                }
                // A connection built by hand with the clerk's credentials, so the validation runs
                // as a non-administrator.
                var clerk = new DiscoveryBase(new WebAPIConfiguration { URL = server.Host, Port = server.Port.ToString(), UserName = "clerk", Password = "pw" }, "English");
                using (var discovery = new AssetDiscovery(clerk, db.Login()))
                {
                    // For a refused operator, the out code carries the message text instead of a
                    // status.
                    Assert.False(discovery.UserValidation("clerk", out var code));
                    Assert.Equal("Access denied: the operator is not an administrator.", code);
                }
                using (var discovery = new AssetDiscovery(BcmSetup.Discovery(server, "wrong"), db.Login()))
                {
                    // A wrong password yields "401". Once the server is stopped, the out code is
                    // "601", kept apart from any HTTP status.
                    Assert.False(discovery.UserValidation("admin", out var code));
                    Assert.Equal("401", code);
                    server.Stop();
                    Assert.False(discovery.UserValidation("admin", out code));
                    Assert.Equal("601", code);
                }
            }
        }

        [Fact]
        public void ScanConfiguredSavedAndStarted()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            using (var discovery = new AssetDiscovery(BcmSetup.Discovery(server), db.Login()))
            {
                // The stub starts with a single device, which serves as the scanner here.
                var scanner = server.State.Devices.Single().Id;
                // An unconfigured scanner lists as "Not Configured" in grey and offers no scan-now
                // option.
                var listed = discovery.GetScanners().Result.Single();
                Assert.Equal(new[] { "SCN1", "Not Configured", "grey" }, new[] { listed.ObjectName, listed.status, listed.color });
                Assert.False(discovery.EnableScanNowOption(scanner));

                // The first read creates the scan with its configuration and target list.
                var config = discovery.GetScannerConfiguration(scanner).Result;
                var scan = server.State.Scans.Single();
                // The configuration carries the ids of the scan it created: scan, configuration
                // and its single target list.
                Assert.Equal(new[] { scan.Id, scan.ConfigurationId, scan.TargetListIds.Single() }, new[] { config.ScanId, config.ConfigurationId, config.TargetListId });
                // All four protocols come back in this order. The schedule starts disabled.
                Assert.Equal(new[] { "SNMP", "WMI", "SSH", "HTTP" }, config.ConfiguredProtocols.Select(p => p.EnumValue));
                Assert.Equal("disabled", config.DiscoverySchedule.validity.execution);

                var wmi = config.ConfiguredProtocols.Single(p => p.EnumValue == "WMI");
                // The test switches the protocol on in both places, IsActive and
                // ProtocolsAttrs.activated. isAdded marks the credential as new.
                wmi.IsActive = true;
                wmi.ProtocolsAttrs.activated = true;
                wmi.ProtocolsAttrs.credentials.Add(new CredentialAttrs { login = "root", password = "s3cret", isAdded = true });
                // Target list members may be a subnet or a single address.
                config.TargetLists.Add(new TargetListMember { ObjectName = "127.0.0.0/24" });
                config.TargetLists.Add(new TargetListMember { ObjectName = "127.0.1.7" });
                config.DiscoverySchedule.validity.execution = "immediate";
                config.DiscoverySchedule.frequency.periodAt = "03:00";
                // After the save, the scan waits for assignment, and its assigned schedule id can
                // be looked up by scanner and scan.
                Assert.True(discovery.SaveScannerConfiguration(config, true, true).Result);
                Assert.Equal("_STATUS_ASSIGNWAITING_", scan.Status);
                Assert.Equal(scan.ScheduleId, discovery.GetScanAssignedScheduleId(scanner, scan.Id));

                // Read back: the scan id was kept, passwords are stripped, targets and schedule come along.
                config = discovery.GetScannerConfiguration(scanner).Result;
                Assert.Single(server.State.Scans);
                wmi = config.ConfiguredProtocols.Single(p => p.EnumValue == "WMI");
                // AdminLogin holds "login:password;" pairs. On read the password part is emptied,
                // leaving "root:;".
                Assert.Equal("root:;", wmi.AdminLogin);
                Assert.Equal(new[] { "127.0.0.0/24", "127.0.1.7" }, config.TargetLists.Select(t => t.ObjectName));

                // A second save: one target deleted, one added, the unchanged password kept, a
                // caller that lost the protocol attributes (they travel in no JSON) still saves.
                config.TargetLists[1].IsDeleted = true;
                config.TargetLists.Add(new TargetListMember { ObjectName = "PRINTERS", ExcludedMember = "127.0.1.9" });
                // With ProtocolsAttrs null, the save still keeps the stored WMI credential, as
                // checked below.
                wmi.ProtocolsAttrs = null;
                // SNMP switched on with no credential of its own is saved with the community
                // "public".
                config.ConfiguredProtocols.Single(p => p.EnumValue == "SNMP").IsActive = true;
                Assert.True(discovery.SaveScannerConfiguration(config, true, true).Result);
                var list = server.State.TargetLists.Single();
                // The deleted member is gone and the new one is added. OrderBy is needed because
                // member order is not fixed.
                Assert.Equal(new[] { "127.0.0.0/24", "PRINTERS" }, list.Members.Select(m => m.Member).OrderBy(m => m));
                var protocols = server.State.ScanConfigurations.Single().Protocols;
                var credential = protocols.Single(p => p.Name == "WMI").Credentials.Single();
                Assert.Equal(new[] { "root", "s3cret" }, new[] { credential.Login, credential.Password });
                Assert.Equal("public", protocols.Single(p => p.Name == "SNMP").Credentials.Single().Community);

                // Executed: the scanner shows the scan's state and schedule; a scan may start now.
                scan.Status = "_STATUS_EXECUTEDOK_";
                listed = discovery.GetScanners().Result.Single();
                Assert.Equal(new[] { "Executed", "green", "Immediately", "Every Day at 3:00 AM." }, new[] { listed.status, listed.color, listed.Activation, listed.Schedule });
                Assert.True(discovery.EnableScanNowOption(scanner));
                // The test pins this check as true while only the executed scheduled scan exists.
                Assert.True(discovery.IsImmediateScheduleIsRunning(scanner));

                // Scan now: a one-time copy of the scheduled scan, kept for the next time.
                Assert.True(discovery.StartDiscoveryScanNow(scanner));
                // The scan-now copy is whichever scan is not the scheduled one. It repeats the WMI
                // credential, including the password, and the target members.
                var now = server.State.Scans.Single(s => s.Id != scan.Id);
                var nowProtocols = server.State.ScanConfigurations.Single(c => c.Id == now.ConfigurationId).Protocols;
                credential = nowProtocols.Single(p => p.Name == "WMI").Credentials.Single();
                Assert.Equal(new[] { "root", "s3cret" }, new[] { credential.Login, credential.Password });
                Assert.Equal(new[] { "127.0.0.0/24", "PRINTERS" }, server.State.TargetLists.Single(t => t.Id == now.TargetListIds.Single()).Members.Select(m => m.Member).OrderBy(m => m));
                var schedule = server.State.FindSchedule(now.ScheduleId);
                // The copy's schedule ends by run count, with periodAt "*:*", which the schedule
                // description renders as a one-off run.
                Assert.Equal("runCount", (string)schedule.Validity["termination"]);
                Assert.Equal("*:*", (string)schedule.Frequency["periodAt"]);
                Assert.Equal("_STATUS_ASSIGNWAITING_", now.Status);
                // While the copy is executing, the check turns false. Scan now still succeeds and
                // reuses the copy, so the stub still holds two scans, not three.
                now.Status = "_STATUS_EXECUTING_";
                Assert.False(discovery.IsImmediateScheduleIsRunning(scanner));
                Assert.True(discovery.StartDiscoveryScanNow(scanner));
                Assert.Equal(2, server.State.Scans.Count);
                // A save the server refuses fails the scan now.
                server.State.Faults["^PUT schedule/"] = BcmErrors.InvalidRequest;
                Assert.False(discovery.StartDiscoveryScanNow(scanner));
            }
        }

        [Fact]
        public void DiscoveryLogOfAnAsset()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            using (var discovery = new AssetDiscovery(BcmSetup.Discovery(server), db.Login()))
            {
                // The scanner's name starts with two hex digits.
                var scanner = server.State.AddScanner("4F-SCN");
                // Structured log lines carry a timestamp, a level, two numbers, a component and a
                // message. The last line is free text.
                scanner.DiscoveryLog = "2024/03/01 08:30:00 INFO 1234 [56] Scan Engine: found 127.0.0.17\n" +
                                       "2024/03/01 08:30:01 WARN 1234 [56] Scan Engine: no answer from 127.0.0.18\n" +
                                       "free text about 127.0.0.17";
                // The device is tied to the scanner by name and carries the address the log is
                // filtered on.
                var device = server.State.AddDevice("PC-17", BcmState.UnconnectedTopology);
                device.Attributes["_DB_ATTR_DISCOVEREDBY_"] = "4F-SCN";
                device.Attributes["_DB_ATTR_DEVICE_IPADDRESS_"] = "127.0.0.17";
                // The asset row links SEQUENCE 1 to the device through ASSETID.
                db.Execute("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (1, 'PC-17', '" + device.Id + "')");

                // The web layer sends the anonymous results out as JSON.
                Assert.Equal(scanner.Id, (int)JObject.FromObject(discovery.GetAssetDeviceByName("4F-SCN"))["deviceId"]);
                Assert.Null(discovery.GetAssetDeviceByName("NOSUCH"));

                var log = JObject.FromObject(discovery.GetDiscoveryDetails(1));
                Assert.Equal(2, (int)log["total"]);
                Assert.Equal(new[] { "2024/03/01 08:30:00", "INFO", "1234", "56", "Scan Engine", "found 127.0.0.17" },
                    ((JObject)log["rows"][0]).Properties().Select(p => (string)p.Value));
                Assert.Equal("free text about 127.0.0.17", (string)log["rows"][1]["Description"]);
            }
        }

        [Fact]
        public void PasswordsCleanedAndScheduleDescribed()
        {
            // Passwords in AdminLogin are left as the encoded strings they are. Only the part
            // after each colon is removed.
            var protocol = new ScanConfigurationProtocol { AdminLogin = "admin:YWJj;root:eHl6;" };
            using (var db = new TestDatabase())
            using (var discovery = new AssetDiscovery(null, db.Login()))
            {
                // Cleaning works in place and keeps the input's trailing semicolon or its absence.
                discovery.CleanPasswordsFromScanConfigurationProtocol(protocol);
                var last = new ScanConfigurationProtocol { AdminLogin = "admin:YWJj;root:eHl6" };
                discovery.CleanPasswordsFromScanConfigurationProtocol(last);
                Assert.Equal("admin:;root:", last.AdminLogin);
                // Without a connection no scan is made: the configuration comes back with an error.
                Assert.NotEmpty(discovery.GetScannerConfiguration(1).ErrorMsg);
            }
            Assert.Equal("admin:;root:;", protocol.AdminLogin);
            // GetProtocolAttrs reads AdminLogin back into one credential per pair, in order.
            Assert.Equal(new[] { "admin", "root" }, protocol.GetProtocolAttrs().credentials.Select(c => c.login));

            // For the dayOfMonth type, days 1 and 3 are ordinals over weekday 1, and the time is
            // left out of the text.
            var frequency = new ScheduleFrequency { scheduleType = "dayOfMonth", scheduleDayOfMonth = new[] { 1, 3 }, scheduleDayOfWeek = new[] { 1 }, periodAt = "14:30" };
            Assert.Equal("First and Third Monday of the Month.", frequency.GetScheduleState());
            frequency.scheduleType = "dayOfWeek";
            // For dayOfWeek, days 1, 3 and 5 become Monday, Wednesday and Friday, with "and"
            // before the last. "14:30" becomes "2:30 PM".
            frequency.scheduleDayOfWeek = new[] { 1, 3, 5 };
            Assert.Equal("Every Monday, Wednesday and Friday at 2:30 PM.", frequency.GetScheduleState());
            frequency.scheduleType = "daily";
            // periodAt "*:*" means a single immediate run, whatever the type.
            frequency.periodAt = "*:*";
            Assert.Equal("Run once, right now", frequency.GetScheduleState());
        }
    }
}
