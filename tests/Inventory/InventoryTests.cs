/*
 * Checks the Inventory business object against a TestDatabase seeded with raw SQL. It covers
 * reading assets by sequence and by name and saving them with and without releasing a record lock.
 * It also covers changing the status, the audit status and retirement, and listing asset types and
 * statuses with or without inactive rows. Each test passes an ApplicationContext from db.Login to
 * Inventory; the lock test also opens a DataAccess on that same context, so the lock and the save
 * belong to one user. Failed updates are expected as InventoryException with an error code.
 */
using System;
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Inventory
{
    public class InventoryTests
    {
        [Fact]
        public void AssetsReadAndSaved()
        {
            // The name holds an apostrophe, doubled in the SQL literal, so GetAssetByName is shown
            // to find a name that needs quoting.
            using (var db = new TestDatabase("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETID) VALUES (42, 'O''Brien PC', '17');"))
            {
                var context = db.Login();
                using (var inventory = new Administration.Inventory.Inventory(context))
                {
                    var asset = inventory.GetAsset(42);
                    Assert.Equal("17", asset.AssetId);
                    Assert.Equal(42, inventory.GetAssetByName("O'Brien PC").Id);
                    // A sequence with no row gives null, not an exception.
                    Assert.Null(inventory.GetAsset(43));

                    // Saved without an unlock, the result keeps the caller's lock state.
                    using (var data = new DataAccess(context))
                        data.LockObject(asset);
                    asset.OSVersion = "Microsoft Windows 11";
                    // PersistAsset returns the saved asset; because no unlock was asked for, the
                    // ADMIN lock taken above stays in NAMSYSLOCKS, hence the count of 1 below.
                    var saved = inventory.PersistAsset(asset);
                    Assert.True(saved.WasLocked);
                    Assert.Equal("ADMIN", saved.LockedBy);
                    Assert.Equal("Microsoft Windows 11", inventory.GetAsset(42).OSVersion);
                    Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM NAMSYSLOCKS")));

                    // Saved with an unlock, the lock is released.
                    Assert.False(inventory.PersistAsset(asset, unlockIncident: true).WasLocked);
                    Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM NAMSYSLOCKS")));

                    // A new asset without an Id takes the next sequence after the seeded 42, which
                    // is 43.
                    var added = inventory.PersistAsset(new Asset { AssetName = "PC-2" });
                    Assert.Equal(43, added.Id);
                    // UpdateAssetStatus takes the saved asset and a numeric status, which reads
                    // back as Status.
                    inventory.UpdateAssetStatus(added, 2);
                    Assert.Equal(2, inventory.GetAsset(43).Status);
                }
            }
        }

        [Fact]
        public void AuditStatusAndRetirement()
        {
            // The requestor, GUID, topology and additional info are seeded so that retirement can
            // be seen to clear or rewrite each of them.
            using (var db = new TestDatabase("INSERT INTO _ASSET_ (SEQUENCE, NAME, ASSETTYPE, GUID, ASSET_TOPOLOGY, REQUESTOR, ADDITIONALINFO) " +
                                             "VALUES (5, 'PC-5', 'Laptop', 'g-5', 'CLIENT', 3, 'Bought 2020');"))
            using (var inventory = new Administration.Inventory.Inventory(db.Login()))
            {
                var asset = inventory.GetAsset(5);
                // SetAuditStatus writes its text to AssetStatus, not to the numeric Status.
                inventory.SetAuditStatus(asset, "Audited");
                Assert.Equal("Audited", inventory.GetAsset(5).AssetStatus);

                // SetRetired returns the changed asset: inactive, with no requestor, topology
                // RETIRED and an empty GUID. Its existing info gets a space, the type, the name
                // and the user appended, and a time follows, so only the start of the note is
                // compared.
                var retired = inventory.SetRetired(asset);
                Assert.True(retired.InActive);
                Assert.Null(retired.Requestor);
                Assert.Equal("RETIRED", retired.ASSET_TOPOLOGY);
                Assert.Equal("", retired.GUID);
                Assert.StartsWith("Bought 2020 Retired Laptop PC-5 by ADMIN on ", retired.AdditionalInfo);

                // A failed update is raised with the asset's id in the message.
                db.Execute("DROP TABLE _ASSET_");
                // With the table dropped the retire update fails as code Business.Inventory.007,
                // with the asset id at the end of the message; the audit status failure carries
                // the AuditStatusFailToUpdate instance itself, compared by reference.
                var error = Assert.Throws<InventoryException>(() => inventory.SetRetired(asset));
                Assert.Equal("Business.Inventory.007", error.ErrorCode.Code);
                Assert.EndsWith("For AssetId: 5", error.Message);
                Assert.Same(InventoryErrorCode.AuditStatusFailToUpdate, Assert.Throws<InventoryException>(() => inventory.SetAuditStatus(asset, "x")).ErrorCode);
            }
        }

        [Fact]
        public void AssetTypesAndStatuses()
        {
            // Pager and Lost are inactive, so they appear only when inactive rows are asked for.
            using (var db = new TestDatabase("INSERT INTO _ASSETTYPE_ (SEQUENCE, TYPE, INACTIVE) VALUES (1, 'Laptop', 0);" +
                                             "INSERT INTO _ASSETTYPE_ (SEQUENCE, TYPE, INACTIVE) VALUES (2, 'Pager', 1);" +
                                             "INSERT INTO _ASSETSTATUS_ (SEQUENCE, STATUS, INACTIVE) VALUES (1, 'In Use', 0);" +
                                             "INSERT INTO _ASSETSTATUS_ (SEQUENCE, STATUS, INACTIVE) VALUES (2, 'Lost', 1);"))
            using (var inventory = new Administration.Inventory.Inventory(db.Login()))
            {
                // With true the bool overload includes inactive types. With false and a where
                // clause, both filters apply, so Pager is excluded. The overload taking only a
                // where clause applies just that clause and returns the inactive Pager.
                Assert.Equal(new[] { "Laptop", "Pager" }, inventory.GetTIAssetTypes(true).Select(t => t.Type));
                Assert.Equal(new[] { "Laptop" }, inventory.GetTIAssetTypes(false).Select(t => t.Type));
                Assert.Empty(inventory.GetTIAssetTypes(false, "\"TYPE\" = 'Pager'"));
                Assert.Equal(new[] { "Pager" }, inventory.GetTIAssetTypes("\"TYPE\" = 'Pager'").Select(t => t.Type));

                // Saved under the given sequence and the current group, with its text decoded.
                inventory.SaveAssetType(new TIAssetType { Type = "Printer &amp; Scanner", Seq_Group = 9 }, 7);
                var saved = inventory.GetTIAssetTypes("\"SEQUENCE\" = 7").Single();
                Assert.Equal("Printer & Scanner", saved.Type);
                // The object's Seq_Group of 9 is overridden by the login's group, which is 1 here.
                Assert.Equal(1, saved.Seq_Group);

                // With no argument inactive statuses are left out; with true both seeded rows come
                // back.
                Assert.Equal(new[] { "In Use" }, inventory.GetAssetStatus().Select(s => s.Status));
                Assert.Equal(2, inventory.GetAssetStatus(true).Count);
            }
        }
    }
}
