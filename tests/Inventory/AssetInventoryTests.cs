/*
 * Tests AssetInventory, AuditInventory and InventoryLicense: saving and reading server and
 * database connection settings, deciding whether an asset can be remote-controlled, copying and
 * retiring assets, auditing behind a licence check, and building hardware, security and software
 * summaries. An asset is a row in _ASSET_ whose ASSETID holds a stub device id. The classes under
 * test read that row first and then ask the stub about the device, so both sides must be seeded to
 * agree. Settings builds the form the web layer posts, Text reads a localized message so
 * expectations follow the test database, and Refusal captures the error code of a refused call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Core.BLL.Administration.Inventory.AssetInventory;
using TrackIt.Core.BLL.Administration.Inventory.AuditInventory;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.BLL.Administration.Inventory.License;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class AssetInventoryTests
    {
        /// <summary>
        /// The settings form as the web layer passes it.
        /// </summary>
        private static dynamic Settings(int port, string password, string dbServer = "", string dbPassword = "")
        {
            // A dynamic ExpandoObject with the property names the code under test reads. The SSL
            // flag is the string "0". The database fields default to empty for tests that do not
            // reach the database.
            dynamic settings = new ExpandoObject();
            settings.bcmServerName = "127.0.0.1";
            settings.bcmHTTPPort = port;
            settings.bcmSSLEnable = "0";
            settings.bcmDBUserName = "admin";
            settings.bcmDBPassword = password;
            settings.bcmDbSettingsServer = dbServer;
            settings.bcmDbSettingsDatabase = "BCM";
            settings.bcmDbSettingsUser = "sa";
            settings.bcmDbSettingsPassword = dbPassword;
            return settings;
        }

        private static string Text(TestDatabase db, int id)
        {
            // Reads resource text by id, so messages are compared with whatever the test database
            // holds, in any language.
            return (string)db.Scalar("SELECT TEXT FROM NAMSYSRESOURCES WHERE ID = " + id);
        }

        private static TrackIt.Framework.ErrorHandling.ErrorCode Refusal(Func<object> call)
        {
            // Runs the call, requires an InventoryException and returns its code. Callers compare
            // it with Assert.Same.
            return Assert.Throws<InventoryException>(() => call()).ErrorCode;
        }

        [Fact]
        public void ServerConnectionSettings()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            using (var inventory = new AssetInventory(db.Login()))
            {
                Assert.False(inventory.IsBcmClientConfigured());
                // The save returns true, and the stored password differs from the plain text.
                Assert.True(inventory.UpdateBCMConfiguration(Settings(server.Port, "secret")));
                Assert.NotEqual("secret", db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'bcmMasterSettings|Password'"));
                using (var other = new AssetInventory(db.Login()))
                {
                    // A second instance reads the settings from the database: the port comes back
                    // as text, the password readable again, and the "0" flag as false.
                    var read = other.GetBCMConfiguration();
                    Assert.Equal(new[] { "127.0.0.1", server.Port.ToString(), "admin", "secret" }, new[] { read.URL, read.Port, read.UserName, read.Password });
                    Assert.False(read.SSLRequired);
                    Assert.True(other.IsBcmClientConfigured());
                }

                // The mask stands for the stored password, in a save as in a connection check.
                inventory.UpdateBCMConfiguration(Settings(server.Port, WebAPIConfiguration.PasswordMask));
                // Saving the mask keeps the stored password instead of overwriting it.
                Assert.Equal("secret", inventory.GetBCMConfiguration().Password);
                // A connection check with the mask uses the stored password and yields "200". A
                // wrong password yields "401".
                Assert.True(inventory.ConnectBCM(Settings(server.Port, WebAPIConfiguration.PasswordMask), out string code));
                Assert.Equal("200", code);
                Assert.False(inventory.ConnectBCM(Settings(server.Port, "wrong"), out code));
                Assert.Equal("401", code);
                // A non-administrator is refused with the message text, which comes from the
                // stub's error texts.
                server.State.Operators.Single().IsAdministrator = false;
                Assert.False(inventory.ConnectBCM(Settings(server.Port, "secret"), out code));
                Assert.Equal("Access denied: the operator is not an administrator.", code);
                // The stub's text is registered under "Francais". A context whose language is
                // "French" receives it, so the language name is carried over to the server's own
                // name.
                server.State.SetErrorText(BcmErrors.AccessDenied, "Accès refusé : l'opérateur n'est pas administrateur.", "Francais");
                using (var french = new AssetInventory(new ApplicationContext(db.Connection, "ADMIN", null, "French")))
                {
                    Assert.False(french.ConnectBCM(Settings(server.Port, "secret"), out code));
                    Assert.Equal("Accès refusé : l'opérateur n'est pas administrateur.", code);
                }
                server.Stop();
                // With the server stopped, the client no longer counts as configured, so this
                // check needs a live server, not just stored settings.
                Assert.False(inventory.IsBcmClientConfigured());
            }
        }

        [Fact]
        public void DatabaseSettingsAndTheirTest()
        {
            // The server's database is a SQL Server of its own, which can't be had here: a listener that closes
            // every connection makes the SQL client fail in its handshake, and the test returns the SQL error number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The accept loop ends through the exception thrown once the listener is stopped.
            Task.Run(() => { try { while (true) listener.AcceptTcpClient().Close(); } catch (Exception) { } });
            // SQL Server's "host,port" form, pointing at the listener.
            var server = "127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var db = new TestDatabase())
            using (var inventory = new AssetInventory(db.Login()))
            {
                // HTTP port 1 does not matter here; only the database fields are used.
                inventory.UpdateBCMConfiguration(Settings(1, "secret", server, "dbpw"));
                var settings = inventory.GetBcmDbSettings();
                Assert.Equal(new[] { server, "BCM", "sa", "dbpw" }, new[] { settings.Server, settings.Database, settings.User, settings.Password });
                // With the mask as password, the stored "dbpw" is used. The failed test gives back
                // only the numeric SQL error.
                Assert.False(inventory.TestBcmDbConnection(Settings(1, "", server, WebAPIConfiguration.PasswordMask), out string error));
                Assert.Matches("^[0-9]+$", error);
            }
            listener.Stop();
        }

        [Fact]
        public void RemoteControlOfAnAsset()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            {
                var context = db.Login();
                var discovery = BcmSetup.Discovery(server);
                // Two connected devices, a retired one, and two unconnected ones: a Windows
                // machine and a printer.
                var devices = new[]
                {
                    server.State.AddDevice("PC-1"), server.State.AddDevice("PC-2"), server.State.AddDevice("PC-3", "_DB_DEVTYPE_RETIRED_"),
                    server.State.AddDevice("PC-4", BcmState.UnconnectedTopology), server.State.AddDevice("PRN-5", BcmState.UnconnectedTopology)
                };
                // Every device except PC-2 gets a GUID, which makes PC-2 count as not discovered.
                foreach (var device in devices.Where(d => d.Name != "PC-2"))
                    device.Attributes["_DB_ATTR_DEV_GUID_"] = "g-" + device.Id;
                var os = new[] { "", "", "", "Microsoft Windows 11", "Printer firmware" };
                for (var i = 0; i < devices.Length; i++)
                    db.Execute($"INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, OSVERSION) VALUES ({i + 1}, '{devices[i].Name}', '{devices[i].Id}', '{os[i]}')");
                // Row 6 points at an id the stub does not hold.
                db.Execute("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (6, 'Gone', '9999')");

                using (var inventory = new AssetInventory(discovery, context))
                {
                    // Until settings are saved, the call is refused even though a discovery
                    // connection was passed in.
                    Assert.Same(InventoryErrorCode.BcmClientIsNotConfigured, Refusal(() => inventory.GetAssetDevice(1)));
                    inventory.UpdateBCMConfiguration(Settings(server.Port, "secret"));

                    // Each SEQUENCE meets one rule: 1 succeeds with its GUID; 2 lacks a GUID; 3 is
                    // retired; 6 has no device; 5 is an unconnected printer.
                    Assert.Equal("g-" + devices[0].Id, ((BCMAssetInfo)inventory.GetAssetDevice(1)).DeviceGUID);
                    Assert.Same(InventoryErrorCode.AssetIsNotDiscovered, Refusal(() => inventory.GetAssetDevice(2)));
                    Assert.Same(InventoryErrorCode.OperationPerformedOnRetiredAsset, Refusal(() => inventory.GetAssetDevice(3)));
                    Assert.Same(InventoryErrorCode.BcmAgentIsNotInstalled, Refusal(() => inventory.GetAssetDevice(6)));
                    Assert.Same(InventoryErrorCode.AssetDoesNotSupportRemoteControl, Refusal(() => inventory.GetAssetDevice(5)));

                    // A device without an agent goes to its audited group, for the agent rollout.
                    Assert.Same(InventoryErrorCode.AgentCredentialsNotConfigured, Refusal(() => inventory.GetAssetDevice(4)));
                    Assert.Equal(new[] { devices[3].Id }, server.State.DeviceGroups.Single(g => g.Name == "Audited Windows Devices").Members);
                    using (var accounts = new DiscoveryAndAgentRolloutAccount(discovery, context))
                        accounts.AddNewAccount(new DiscoveryAndAgentRolloutAccountAttr { Name = "Corp", Login = "CORP\\jo", Password = "pw" });
                    Assert.Same(InventoryErrorCode.OperationBlockedDueToAgentRollout, Refusal(() => inventory.GetAssetDevice(4)));

                    var token = inventory.GetConnectionToken();
                    // The token is the one the stub issued.
                    Assert.Equal(server.State.ConnectionTokens.Single(), token);
                }
            }
        }

        [Fact]
        public void AssetCopiedAndRetired()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            {
                var context = db.Login();
                var device = server.State.AddDevice("PC-1");
                db.Execute($"INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, ASSETTYPE, ASSET_TOPOLOGY) VALUES (1, 'PC-1', '{device.Id}', 'Laptop', 'CLIENT')");
                db.Execute("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (2, 'Gone', '9999')");
                using (var inventory = new AssetInventory(BcmSetup.Discovery(server), context))
                {
                    // The copy takes the next SEQUENCE, 3, and the new name, and keeps the asset
                    // type.
                    var copy = inventory.CopyAsset(1, "PC-1 copy");
                    Assert.Equal(new object[] { 3, "PC-1 copy", "Laptop" }, new object[] { copy.Id, inventory.GetAsset(3).AssetName, inventory.GetAsset(3).AssetType });

                    // Settings are saved before retiring, so the retirement reaches the stub.
                    inventory.UpdateBCMConfiguration(Settings(server.Port, "secret"));
                    inventory.RetireAsset(inventory.GetAsset(1));
                    // On the device, retiring sets the lifecycle status, the retiring login
                    // "ADMIN" and the retired topology. On the row, it sets InActive and topology
                    // "RETIRED".
                    Assert.Equal("Retired", device.Financial["LifeCycleStatus"]);
                    Assert.Equal(new[] { "ADMIN", "_DB_DEVTYPE_RETIRED_" }, new[] { device.Attributes["_DB_ATTR_DEV_RETIREDBY_"], device.TopologyType });
                    var retired = inventory.GetAsset(1);
                    Assert.True(retired.InActive);
                    Assert.Equal("RETIRED", retired.ASSET_TOPOLOGY);

                    // The server refuses a device it does not hold: the database stays as it is.
                    Assert.Equal("The object was not found.", Assert.Throws<Exception>(() => inventory.RetireAsset(inventory.GetAsset(2))).Message);
                    Assert.False(inventory.GetAsset(2).InActive);
                }
            }
        }

        [Fact]
        public void AuditBehindTheLicenceCheck()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            {
                var context = db.Login();
                var client = server.State.AddDevice("PC-1");
                var unconnected = server.State.AddDevice("PC-2", BcmState.UnconnectedTopology);
                var undiscovered = server.State.AddDevice("PC-3");
                client.Attributes["_DB_ATTR_DEV_GUID_"] = "g-1";
                unconnected.Attributes["_DB_ATTR_DEV_GUID_"] = "g-2";
                // Row 1 is connected with a GUID, row 2 is an unconnected Windows device with a
                // GUID, and row 3 has no GUID.
                db.Execute($"INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, ASSET_TOPOLOGY) VALUES (1, 'PC-1', '{client.Id}', 'CLIENT')");
                db.Execute($"INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, ASSET_TOPOLOGY, OSVERSION) VALUES (2, 'PC-2', '{unconnected.Id}', 'UNCONNECTED', 'Microsoft Windows 10')");
                db.Execute($"INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, ASSET_TOPOLOGY) VALUES (3, 'PC-3', '{undiscovered.Id}', 'UNCONNECTED')");
                using (var audit = new AuditInventory(BcmSetup.Discovery(server), context))
                {
                    // The call fails with message 5723 as a whole. The connected device still
                    // receives exactly one audit request.
                    Assert.False(audit.AuditNow(new[] { 1, 2, 3 }, out var message));
                    Assert.Equal(Text(db, 5723), message);
                    Assert.Single(client.AuditRequests);
                    // Each asset records its own status text. Row 3 gets none, and no device is
                    // added to any group.
                    Assert.Equal(Text(db, 6719), audit.GetAsset(1).AssetStatus);
                    // No free agent licence: no rollout, the asset can't be audited.
                    Assert.Equal(Text(db, 6717), audit.GetAsset(2).AssetStatus);
                    Assert.Empty(server.State.DeviceGroups.SelectMany(g => g.Members));
                    Assert.Null(audit.GetAsset(3).AssetStatus);

                    // Row 2 alone fails with message 5720. Row 1 alone succeeds with a null
                    // message.
                    Assert.False(audit.AuditNow(new[] { 2 }, out message));
                    Assert.Equal(Text(db, 5720), message);
                    Assert.True(audit.AuditNow(new[] { 1 }, out message));
                    Assert.Null(message);
                    // An id whose asset is gone is passed over.
                    Assert.True(audit.AuditNow(new[] { 99, 1 }, out message));
                }
            }
        }

        [Fact]
        public void InventorySummaries()
        {
            // The row's ASSETID and the device Id are both set to 40000, so the two sides match.
            using (var db = new TestDatabase("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (1, 'PC-1', '40000');"))
            using (var server = BcmSetup.Start(false))
            {
                var device = server.State.AddDevice("PC-1");
                device.Id = 40000;
                // KeywordTranslation renames sections and attributes, for example Processor to
                // CPU. Each array entry becomes an Instance column. Empty sections and the Device
                // object give no rows.
                device.HardwareSummary = JObject.Parse(@"{""Processor"":[{""CurrentClockSpeed"":""2400"",""Description"":""i7""},{""CurrentClockSpeed"":""2600"",""Description"":""i9""}],""CDROMDrive"":[],
                    ""Disk Drive"":[{""Name"":""sda"",""Size"":""512""}],""Parallel Port"":[{""Description"":""LPT1""}],""Device"":{""DeviceName"":""PC-1""},
                    ""KeywordTranslation"":{""Processor"":""CPU"",""CurrentClockSpeed"":""Speed"",""Description"":""Desc"",""Disk Drive"":""Disk"",""Name"":""Name"",""Size"":""Size"",""Parallel Port"":""Port""}}");
                device.SecuritySummary = JObject.Parse(@"{""IAntiMalware"":[{""Name"":""Defender"",""Vendor"":""MS"",""ProductVersion"":""4.18"",""RealTimeProtection"":""On""}],""IFirewall"":[]}");
                device.Software.Add(JObject.Parse(@"{""ObjectId"":7,""Name"":""Editor"",""Version"":""2.1"",""Software Manufacturer"":""Acme""}"));
                using (var audit = new AuditInventory(BcmSetup.Discovery(server), db.Login()))
                {
                    var hardware = (List<InventoryHardwareSummary.SummaryResult>)audit.GetInventoryHardwareSummary(1);
                    // The expected row order is Disk, Port, CPU, which differs from the order in
                    // the JSON.
                    Assert.Equal(new[] { "Disk Name|sda|", "Disk Size|512|", "Port Desc|LPT1|", "CPU Speed|2400|2600", "CPU Desc|i7|i9" }, hardware.Select(r => r.Attribute + "|" + r.Instance1 + "|" + r.Instance2));

                    // Sections come in their order with a blank row between them; an empty one shows no rows.
                    var security = (List<InventorySecuritySummary.SummaryInstance>)audit.GetInventorySecurityHistory(1);
                    // The "I" prefix is dropped from the section name. A blank row follows the
                    // section, and the empty IFirewall adds none.
                    Assert.Equal(new[] { "AntiMalware Name|Defender", "AntiMalware Vendor|MS", "AntiMalware ProductVersion|4.18", "AntiMalware RealTimeProtection|On", "|" },
                        security.Select(r => r.Attribute + "|" + r.Instance1));

                    var software = (Administration.Inventory.Bcm.WebResponse<InventorySoftwareSummary.SoftwareObject>)audit.GetInventorySoftwareHistory(1);
                    // "Software Manufacturer" maps onto SoftwareManufacturer.
                    var item = software.Result.Object.Single();
                    Assert.Equal(new[] { "Editor", "2.1", "Acme" }, new[] { item.Name, item.Version, item.SoftwareManufacturer });
                }
            }
        }

        [Fact]
        public void LicencesTheServerReports()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            {
                server.State.AddDevice("PC-1");
                using (var licence = new InventoryLicense(BcmSetup.Discovery(server), db.Login()))
                {
                    // The test pins the counts as total then in use: Inventory 0 and 1, Remote
                    // Control 0 and 0, with one device on the stub.
                    Assert.Equal(new[] { "Inventory|0|1", "Remote Control|0|0" },
                        licence.ReturnBCMLicenseInfo().Select(l => l.featureName + "|" + l.totalLicense + "|" + l.licenseInUse));
                }
            }
        }
    }
}
