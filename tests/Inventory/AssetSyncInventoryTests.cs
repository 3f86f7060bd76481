/*
 * Tests AssetSyncInventory against a TestDatabase and a stub BCM server from BcmSetup, covering
 * three areas: the sync schedule stored as XML in NAMSYSPROPERTIES, delta syncs that turn device
 * CMDB rows into _ASSET_, _VENDOR_ and requestor links, and polling of assets waiting for an
 * audit. Each test opens its own database and server in using blocks, so no state carries over
 * between tests. Sync reports back through the AssetSyncConfiguration it is given: LastSyncResult,
 * InsertedRecords, UpdatedRecords and LastSyncedOn, which the next Sync on the same object uses as
 * its cutoff.
 */
using System.Collections.Generic;
using TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory;
using TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory.Dto;
using TrackIt.Stubs.Bcm;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class AssetSyncInventoryTests
    {
        /// <summary>
        /// Builds a row from alternating key and value arguments, so Row("A", "1", "B", "2") gives
        /// {A: 1, B: 2}; a repeated key keeps its last value, and the count must be even because
        /// pairs[i + 1] is read for every key.
        /// </summary>
        private static Dictionary<string, string> Row(params string[] pairs)
        {
            var row = new Dictionary<string, string>();
            for (var i = 0; i < pairs.Length; i += 2)
                row[pairs[i]] = pairs[i + 1];
            return row;
        }

        [Fact]
        public void SyncConfiguration()
        {
            // The second instance is opened before the save, which shows that the configuration is
            // read from the database and not held per instance.
            using (var db = new TestDatabase())
            using (var other = new AssetSyncInventory(db.Login()))
            using (var sync = new AssetSyncInventory(db.Login()))
            {
                Assert.False(sync.IsSyncConfigured());
                Assert.True(sync.SaveSyncConfiguration(new AssetSyncConfiguration { EnableScheduleSync = true, TimeOfDay = "2:30 PM", SetAssetOwner = "1" }));
                var xml = (string)db.Scalar("SELECT VALUE FROM NAMSYSPROPERTIES WHERE NAME = 'InventorySyncConfig'");
                Assert.StartsWith("<SyncConfiguration>", xml);
                Assert.Contains("<TimeOfDay>2:30 PM</TimeOfDay>", xml);
                // The cron text is not stored; it is worked out on read from TimeOfDay, as the
                // next assertions show.
                Assert.DoesNotContain("CronExpression", xml);

                // Another session sees the change at once.
                Assert.True(other.IsSyncConfigured());
                var read = other.GetSyncConfiguration();
                // 2:30 PM becomes minute 30 and hour 14, giving "30 14 * * *".
                Assert.Equal(new[] { "2:30 PM", "1", "30 14 * * *" }, new[] { read.TimeOfDay, read.SetAssetOwner, read.CronExpression });

                // An empty time gives the cron day of 31 February, a date that never occurs, so
                // the schedule never fires.
                read.TimeOfDay = "";
                Assert.Equal("0 0 31 2 *", read.CronExpression);
                // Even with a valid time, turning the schedule off gives the same never-firing
                // expression.
                read.TimeOfDay = "14:05";
                read.EnableScheduleSync = false;
                Assert.Equal("0 0 31 2 *", read.CronExpression);
            }
        }

        [Fact]
        public void DeltaSyncCreatesAndUpdatesAssets()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            {
                var client = server.State.AddDevice("PC-17");
                client.Attributes["_DB_ATTR_DEV_GUID_"] = "guid-17";
                client.Attributes["_DB_ATTR_DISCOVEREDBY_"] = "SCN1";
                client.Attributes["_DB_ATTR_SCANTIME_"] = "2020-01-03 09:00:00";
                client.AddCmdbRow("Atrium_CMDB_ComputerSystem", Row("TopologyType", "_DB_DEVTYPE_CLIENT_", "LastUpdate", "2020-01-04 08:00:00",
                    "SerialNumber", "SN-17", "PrimaryUserDomain", "CORP", "PrimaryUserLogin", "ann"));
                // Two OS rows; the asserted asset takes the Windows 10 row with its version and
                // build, not Windows 8.
                client.AddCmdbRow("Atrium_CMDB_OperatingSystem", Row("InventoryID", "1", "OSName", "Windows 8"));
                client.AddCmdbRow("Atrium_CMDB_OperatingSystem", Row("InventoryID", "2", "OSName", "Windows 10", "VersionNumber", "10.0", "BuildNumber", "19045"));
                client.AddCmdbRow("Atrium_CMDB_NetworkInterface", Row("NetworkInterfaceID", "2", "IPAddress", "127.0.0.2"));
                client.AddCmdbRow("Atrium_CMDB_NetworkInterface", Row("NetworkInterfaceID", "1", "IPAddress", "127.0.0.1", "MACAddress", "AA"));
                client.AddCmdbRow("Atrium_CMDB_Processor", Row("InventoryID", "1", "Name", "i7"));
                var unconnected = server.State.AddDevice("PC-18", BcmState.UnconnectedTopology);
                unconnected.Financial["Vendor"] = "Dell";
                unconnected.Financial["SupportProvider"] = "Dell";
                unconnected.Financial["PONumber"] = "PO-1";
                unconnected.AddCmdbRow("Atrium_CMDB_ComputerSystem", Row("TopologyType", "_DB_DEVTYPE_UNCONNECTED_", "LastUpdate", "2020-01-04 08:00:00",
                    "PrimaryUserDomain", "CORP", "PrimaryUserLogin", "bob"));
                // Asset 5 already carries the client's ASSETID, so the sync updates it and renames
                // it from 'old'. Ann is inactive and Bob is active, and only Bob is set as a
                // requestor.
                db.Execute("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (5, 'old', '" + client.Id + "');"
                    + "INSERT INTO _REQUESTOR_ (SEQUENCE, NAME, INACTIVE, WINUSERID) VALUES (3, 'Ann', 1, 'CORP\\ann'), (4, 'Bob', 0, 'CORP\\bob');");

                var config = new AssetSyncConfiguration { SetAssetOwner = "1" };
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);

                // The first run inserts PC-18 and updates asset 5.
                Assert.Equal(new object[] { true, 1, 1 }, new object[] { config.LastSyncResult, config.InsertedRecords, config.UpdatedRecords });
                // AUDITDATE is the device's LastUpdate with milliseconds added, and REQUESTOR
                // stays empty because Ann is inactive.
                Assert.Equal("PC-17|CLIENT|guid-17|SCN1|Windows 10 10.0|19045|127.0.0.1|AA|i7|SN-17|Audited|2020-01-04 08:00:00.000||1",
                    db.Scalar("SELECT NAME || '|' || ASSET_TOPOLOGY || '|' || GUID || '|' || DISCOVEREDBY || '|' || OSVERSION || '|' || OSVERSIONBUILD || '|' || IPADDRESS"
                        + " || '|' || MACADDRESS || '|' || CPUMODEL || '|' || SERIALNUMBER || '|' || ASSETSTATUS || '|' || AUDITDATE || '|' || COALESCE(REQUESTOR, '') || '|' || SEQ_GROUP FROM _ASSET_ WHERE SEQUENCE = 5"));
                // The unconnected device gets requestor 4 (Bob) but no asset status.
                Assert.Equal("PC-18|UNCONNECTED|4|1|1|PO-1|", db.Scalar("SELECT NAME || '|' || ASSET_TOPOLOGY || '|' || REQUESTOR || '|' || VENDOR || '|' || MAIN_VENDOR || '|' || PO_NUM"
                    + " || '|' || COALESCE(ASSETSTATUS, '') FROM _ASSET_ WHERE ASSETID = '" + unconnected.Id + "'"));
                Assert.Equal("1 Dell", db.Scalar("SELECT GROUP_CONCAT(SEQUENCE || ' ' || COMPANYNAME) FROM _VENDOR_"));

                // Nothing changed since the last sync; moved back by the InventoryLastSyncFrom days, both again.
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);
                // No device changed after LastSyncedOn, so nothing is counted.
                Assert.Equal(new[] { 0, 0 }, new[] { config.InsertedRecords, config.UpdatedRecords });
                // The property moves the cutoff back 36500 days, about a century, so both devices
                // are picked up again as updates, with no duplicates inserted.
                db.Execute("INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (900, 'InventoryLastSyncFrom', '-36500')");
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);
                Assert.Equal(new[] { 0, 2 }, new[] { config.InsertedRecords, config.UpdatedRecords });
                // A null cutoff makes a full sync, which still only updates.
                config.LastSyncedOn = null;
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);
                Assert.Equal(new[] { 0, 2 }, new[] { config.InsertedRecords, config.UpdatedRecords });
                // After repeated syncs there are still two assets and one vendor.
                Assert.Equal("2 1", db.Scalar("SELECT (SELECT COUNT(*) FROM _ASSET_) || ' ' || (SELECT COUNT(*) FROM _VENDOR_)"));

                // A client that has not reported yet is saved too; a device that can't be saved keeps the cutoff.
                server.State.AddDevice("PC-19").AddCmdbRow("Atrium_CMDB_ComputerSystem", Row("TopologyType", "_DB_DEVTYPE_CLIENT_"));
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);
                // The InventoryLastSyncFrom property is still set, so the two older devices are
                // counted as updated again next to the new insert.
                Assert.Equal(new object[] { true, 1, 2 }, new object[] { config.LastSyncResult, config.InsertedRecords, config.UpdatedRecords });
                // From here on, any update of PC-19 is aborted by the database, so that device
                // cannot be saved.
                db.Execute("CREATE TRIGGER refuse BEFORE UPDATE ON _ASSET_ WHEN NEW.NAME = 'PC-19' BEGIN SELECT RAISE(ABORT, 'refused'); END");
                var cutoff = config.LastSyncedOn;
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                    sync.Sync(config);
                // A failed run leaves LastSyncedOn where it was, so the next run starts again from
                // the same cutoff.
                Assert.Equal(new object[] { false, cutoff }, new object[] { config.LastSyncResult, config.LastSyncedOn });
            }
        }

        [Fact]
        public void AuditStatusPolling()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start())
            {
                var reported = server.State.AddDevice("PC-17");
                reported.AddCmdbRow("Atrium_CMDB_ComputerSystem", Row("TopologyType", "_DB_DEVTYPE_CLIENT_", "LastUpdate", "2020-01-05 08:00:00"));
                var waiting = server.State.AddDevice("PC-18", BcmState.UnconnectedTopology);
                // PC-18 has not reported since its audit request, and it is in the Audited Windows
                // Devices group.
                waiting.AddCmdbRow("Atrium_CMDB_ComputerSystem", Row("TopologyType", "_DB_DEVTYPE_UNCONNECTED_", "LastUpdate", "2020-01-05 08:00:00",
                    "OperatingSystemName", "Microsoft Windows 10"));
                var audited = server.State.DeviceGroups.Find(g => g.Name == "Audited Windows Devices");
                audited.Members.Add(waiting.Id);
                // PC-17 reported after its 2020-01-01 audit date. Asset 3 points at a device id
                // the server does not have and is already Audited.
                db.Execute("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID, ASSET_TOPOLOGY, ASSETSTATUS, AUDITDATE) VALUES "
                    + "(1, 'PC-17', '" + reported.Id + "', 'CLIENT', 'Audit submitted', '2020-01-01 10:00:00.000'), "
                    + "(2, 'PC-18', '" + waiting.Id + "', 'UNCONNECTED', 'Agent rollout requested', '2020-01-01 10:00:00.000'), "
                    + "(3, 'PC-19', '999', 'CLIENT', 'Audited', NULL);");

                var tracked = new List<AuditSyncInfoItem>();
                using (var sync = new AssetSyncInventory(BcmSetup.Discovery(server), db.Login()))
                {
                    // The first poll marks PC-17 as Audited, leaves asset 3 alone and starts
                    // tracking PC-18, which is still waiting.
                    sync.SyncAuditedAssets(tracked, 2);
                    Assert.Equal(waiting.Id.ToString(), Assert.Single(tracked).AssetID);
                    Assert.Equal("Audited|Agent rollout requested|Audited", db.Scalar("SELECT GROUP_CONCAT(ASSETSTATUS, '|') FROM (SELECT ASSETSTATUS FROM _ASSET_ ORDER BY SEQUENCE)"));

                    // Out of attempts: failed, and out of the group that would roll the agent out.
                    sync.SyncAuditedAssets(tracked, 2);
                    Assert.Empty(tracked);
                    Assert.Equal("Audit failed", db.Scalar("SELECT ASSETSTATUS FROM _ASSET_ WHERE SEQUENCE = 2"));
                    Assert.DoesNotContain(waiting.Id, audited.Members);

                    // A group tree the rollout groups can't be read from still lets the asset fail.
                    server.State.AddDeviceGroup("Printers", server.State.DeviceGroups.Find(g => g.Name == BcmSetup.ProductGroup).Id);
                    db.Execute("UPDATE _ASSET_ SET ASSETSTATUS = 'Agent rollout requested' WHERE SEQUENCE = 2");
                    // Two polls are needed: the first starts tracking again and the second uses up
                    // the attempts.
                    sync.SyncAuditedAssets(tracked, 2);
                    sync.SyncAuditedAssets(tracked, 2);
                    Assert.Equal("Audit failed", db.Scalar("SELECT ASSETSTATUS FROM _ASSET_ WHERE SEQUENCE = 2"));
                }
            }
        }
    }
}
