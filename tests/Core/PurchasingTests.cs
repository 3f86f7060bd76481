/*
 * Seeds two purchase orders with items and drives the PurchaseItem and PurchaseOrder services over
 * one test database. The tests list, fetch, move and add items, then update billing, copy an order
 * and read its status info. Order 10 is closed and holds two items, one flagged CONVERTTOPO; order
 * 11 is open with one item.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.DAL.DataAccess;
using Xunit;
using Item = TrackIt.Core.DAL.BOM.PurchaseItem.PurchaseItem;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class PurchasingTests
    {
        private const string Orders =
            "INSERT INTO PURCHASE_ORDER (SEQUENCE, PONUMBER, SEQ_STATUS, STATE, DATE_CLOSED, BILLTO) VALUES (10, 'PO-1', 3, 'C', '1970-01-02 00:00:00.000', 'Head office');" +
            "INSERT INTO PURCHASE_ORDER (SEQUENCE, PONUMBER, SEQ_STATUS, STATE) VALUES (11, 'PO-3', 1, 'O');" +
            "INSERT INTO PURCHASE_ITEM (SEQUENCE, SEQ_PO, CONVERTTOPO, DESCRIPTION, QUANTITY) VALUES (1, 10, 0, 'Laptop', 2);" +
            "INSERT INTO PURCHASE_ITEM (SEQUENCE, SEQ_PO, CONVERTTOPO, DESCRIPTION, QUANTITY) VALUES (2, 10, 1, 'Dock', 1);" +
            "INSERT INTO PURCHASE_ITEM (SEQUENCE, SEQ_PO, CONVERTTOPO, DESCRIPTION, QUANTITY) VALUES (3, 11, 0, 'Mouse', 5);";

        [Fact]
        public void PurchaseItems()
        {
            using (var db = new TestDatabase(Orders))
            using (var items = new PurchaseItem.PurchaseItem(db.Login()))
            {
                // The CONVERTTOPO row is left out of the linked list even though it belongs to the
                // order.
                Assert.Equal(new[] { "Laptop" }, items.GetLinkedPurchaseItems(10).Select(i => i.Description));
                Assert.Equal("Dock", items.GetPurchaseItemById(2).Description);
                Assert.Equal("PO-1", items.GetParentPurchaseOrder(2).PONumber);
                Assert.Equal(11, items.GetParentPurchaseOrderSeq(3));

                var item = items.GetPurchaseItemById(3);
                item.Seq_PO = 10;
                // Persisting with a context moves the item onto order 10, and the call below
                // without a context inserts a new item, which takes id 4 after the highest seeded
                // id, 3.
                Assert.Equal(10, items.PersistPurchaseItem(item, new DataAccess.PersistContext()).Seq_PO);
                var added = items.PersistPurchaseItem(new Item { Seq_PO = 10, Description = "Cable", Quantity = 3 });
                Assert.Equal(4, added.Id);
                // With a retrieve context that limits Fields, all three linked ids still come
                // back, in ascending order.
                Assert.Equal(new[] { 1, 3, 4 }, items.GetLinkedPurchaseItems(10, new DataAccess.RetrieveContext { Fields = new[] { 1 } }).Select(i => i.Id));
            }
        }

        [Fact]
        public void PurchaseOrders()
        {
            using (var db = new TestDatabase(Orders))
            using (var orders = new PurchaseOrder.PurchaseOrder(db.Login()))
            using (var items = new PurchaseItem.PurchaseItem(db.Login()))
            {
                var po = orders.GetPO(10);
                po.BillTo = "Branch office";
                Assert.Equal("Branch office", orders.PersistPOBillingInfo(po).BillTo);

                var copy = orders.CopyPurchaseOrder(10, "PO-2");
                // The copy takes sequence 12, one past the highest existing order, and keeps its
                // source's updated bill-to and status.
                Assert.Equal(12, copy.Sequence);
                Assert.Equal(("PO-2", "Branch office", 3), (copy.PONumber, copy.BillTo, copy.Seq_Status));
                Assert.Equal(new[] { "Laptop" }, items.GetLinkedPurchaseItems(12).Select(i => i.Description));
                // Both items are copied, the CONVERTTOPO one included, while the source keeps its
                // own two; the linked listing above still hides the flagged item.
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM PURCHASE_ITEM WHERE SEQ_PO = 12")));
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM PURCHASE_ITEM WHERE SEQ_PO = 10")));

                // A DATE_CLOSED one day after the Unix epoch comes back as milliseconds since the
                // epoch, as a string: 86400 × 1000 = 86400000. The property order is part of the
                // expected JSON.
                Assert.Equal("{\"PoSequence\":10,\"StatusSeq\":3,\"PoState\":\"C\",\"PoDateClosed\":\"86400000\"}",
                    JsonConvert.SerializeObject(orders.GetPOStatusRelatedInfo(10)));
                // An order with no close date gives an empty string, not null and not a missing
                // property.
                Assert.Equal("", JsonConvert.DeserializeAnonymousType(JsonConvert.SerializeObject(orders.GetPOStatusRelatedInfo(11)), new { PoDateClosed = "" }).PoDateClosed);
            }
        }
    }
}
