/*
 * Exercises ImportInventory against a BCM test server started by BcmSetup and a TestDatabase
 * login. Devices with attributes, financial data and CMDB rows, and enum members with their
 * keywords, are seeded into server.State. The tests then read them back through the import's
 * calls, or turn them into asset type rows. The seeding must come before the import calls, because
 * the assertions read whatever the server holds at call time. The nested using blocks dispose the
 * import, the server and the database in reverse order even when an assertion fails.
 */
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class ImportInventoryTests
    {
        [Fact]
        public void DeviceInformation()
        {
            using (var db = new TestDatabase())
            using (var server = BcmSetup.Start(false))
            using (var import = new ImportInventory(BcmSetup.Discovery(server), db.Login()))
            {
                // The server state assigns the device's Id; PC-18 is a second device, so the
                // unfiltered CMDB query below has two rows to return.
                var device = server.State.AddDevice("PC-17");
                device.Attributes["_DB_ATTR_DEV_GUID_"] = "guid-17";
                device.Financial["Vendor"] = "Dell";
                device.AddCmdbRow("Atrium_CMDB_ComputerSystem", new Dictionary<string, string> { ["SerialNumber"] = "SN-17" });
                server.State.AddDevice("PC-18").AddCmdbRow("Atrium_CMDB_ComputerSystem", new Dictionary<string, string> { ["SerialNumber"] = "SN-18" });

                // Values holds the devices that match the id, and Single asserts exactly one
                // matched; an id the server does not know, such as 999, gives an empty collection
                // rather than an exception.
                var info = import.GetBCMDeviceInfo(device.Id).Result.Values.Single();
                // For a plain device the topology type is the client constant, compared in one
                // array with the GUID attribute and the device name.
                Assert.Equal(new[] { "guid-17", "PC-17", "_DB_DEVTYPE_CLIENT_" }, new[] { info.DeviceGUID, info.DeviceName, info.TopologyType });
                Assert.Empty(import.GetBCMDeviceInfo(999).Result.Values);
                Assert.Equal("Dell", import.GetBCMDeviceFinancialInfo(device.Id).Result.Vendor);

                // Good credentials give a session whose id is the only session the test server
                // recorded; after the password changes, the same call's result is null, so a
                // refused login does not throw.
                var credentials = new SessionCredential { credentials = new SessionCredential.UserCredential { user = "admin", password = "secret" } };
                var session = import.GetDeviceSession(device.Id, credentials).Result.session.id;
                Assert.Equal(server.State.Sessions.Single().Id, session);
                credentials.credentials.password = "wrong";
                Assert.Null(import.GetDeviceSession(device.Id, credentials).Result);

                // The filter limits the CMDB view to this device's id, given as text, which yields
                // SN-17; without a filter both devices' rows come back, hence the count of 2.
                var filter = new List<KeyValuesPair> { new KeyValuesPair { key = "deviceId", values = new List<string> { device.Id.ToString() } } };
                Assert.Equal("SN-17", import.GetAssetInformation<CmdbImportDeviceInfo>(ImportViewType.Atrium_CMDB_ComputerSystem, filter).Result.Values.Single().SerialNumber);
                Assert.Equal(2, import.GetAssetInformation<CmdbImportDeviceInfo>(ImportViewType.Atrium_CMDB_ComputerSystem).Result.Values.Count);
            }
        }

        [Fact]
        public void AssetTypesImported()
        {
            // The seeded type laptop is lower case, yet the Laptop keyword is not added again, so
            // the expected rows show existing names are matched without regard to case.
            using (var db = new TestDatabase("INSERT INTO _ASSETTYPE_ (SEQUENCE, TYPE) VALUES (1, 'laptop');"))
            using (var server = BcmSetup.Start(false))
            {
                // Three DeviceType members, each with a Deutsch keyword; the import is built on a
                // DiscoveryBase with the same API configuration and the language German, and its
                // translations come from those keywords.
                server.State.AddEnumMember("DeviceType", "SRV", "Servers");
                server.State.AddEnumMember("DeviceType", "LAPTOP", "Laptops");
                server.State.AddEnumMember("DeviceType", "WKS", "Workstations");
                server.State.SetKeyword("Deutsch", "SRV", "Server");
                server.State.SetKeyword("Deutsch", "LAPTOP", "Laptop");
                server.State.SetKeyword("Deutsch", "WKS", "Arbeitsplatz");
                var german = new DiscoveryBase(BcmSetup.Discovery(server).APIConfiguration, "German");
                using (var import = new ImportInventory(german, db.Login()))
                {
                    // Member names come back in the order they were added, not sorted.
                    Assert.Equal(new[] { "SRV", "LAPTOP", "WKS" }, import.GetAssetTypes().Result.Values.members.Select(m => m.name));
                    Assert.Equal("Arbeitsplatz", import.GetAssetTypeTranslatedName("WKS"));
                    // A code whose keyword is null translates to the code itself.
                    server.State.SetKeyword("Deutsch", "TAB", null);
                    Assert.Equal("TAB", import.GetAssetTypeTranslatedName("TAB"));

                    // Only names not there yet are added, in name order; a second import adds nothing.
                    import.ImportBCMAssetTypes();
                    import.ImportBCMAssetTypes();
                }
                // Each row reads sequence, type, description and SEQ_GROUP: new types take the
                // next sequences in name order (Arbeitsplatz 2, Server 3), with the member's
                // display name as description and group 1, while the seeded row keeps an empty
                // description and group 0.
                Assert.Equal("1 laptop  0|2 Arbeitsplatz Workstations 1|3 Server Servers 1",
                    string.Join("|", Enumerable.Range(1, 3).Select(i => db.Scalar("SELECT SEQUENCE || ' ' || TYPE || ' ' || COALESCE(DESCRIPTION, '') || ' ' || SEQ_GROUP FROM _ASSETTYPE_ WHERE SEQUENCE = " + i))));
                // A count of three confirms the second ImportBCMAssetTypes call added no rows.
                Assert.Equal(3, System.Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM _ASSETTYPE_")));
            }
        }
    }
}
