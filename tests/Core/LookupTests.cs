/*
 * Checks ValidatedFields on a pick list: reading its values and default, asking whether an item is
 * still used by purchase orders, and saving a new list that moves rows off a removed item.
 */
using System;
using TrackIt.Core.BLL.Lookups;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class LookupTests
    {
        [Fact]
        public void PickListValues()
        {
            const string orders =
                "INSERT INTO PURCHASE_ORDER (SEQUENCE, PONUMBER, SEQ_STATUS) VALUES (1, 'PO-1', 1);" +
                "INSERT INTO PURCHASE_ORDER (SEQUENCE, PONUMBER, SEQ_STATUS) VALUES (2, 'PO-2', 3);";
            using (var db = new TestDatabase(orders))
            using (var fields = new ValidatedFields(db.Login()))
            {
                // The pair 922, 3 returns id and label tuples in id order with default "1", while
                // 922, 4 has no definition and returns null with an empty default.
                Assert.Equal(new[] { Tuple.Create(1, "Open"), Tuple.Create(2, "Ordered"), Tuple.Create(3, "Closed") },
                    fields.GetFieldValues(922, 3, out var defaultValue));
                Assert.Equal("1", defaultValue);
                Assert.Null(fields.GetFieldValues(922, 4, out defaultValue));
                Assert.Equal("", defaultValue);

                // Item 3 counts as in use because one seeded order has SEQ_STATUS 3, and nothing
                // refers to item 2.
                Assert.True(fields.CheckLookupItemInUse("922", "3", "3"));
                Assert.False(fields.CheckLookupItemInUse("922", "3", "2"));

                // The new definition drops item 3 and makes 2 the default, and the last argument
                // moves orders off the dropped item: the order that held 3 now holds 2, and the
                // one at 1 is untouched.
                fields.SaveFieldValues("922", "3", "E{1=Open;2=Ordered}", "2", "2");
                Assert.Equal(2, fields.GetFieldValues(922, 3, out defaultValue).Count);
                Assert.Equal("2", defaultValue);
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT SEQ_STATUS FROM PURCHASE_ORDER WHERE SEQUENCE = 2")));
                Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT SEQ_STATUS FROM PURCHASE_ORDER WHERE SEQUENCE = 1")));

                // An empty definition leaves the stored list unchanged, whereas "E{}" stores an
                // empty list, which then reads back as empty instead of null.
                fields.SaveFieldValues("922", "3", "", "1", null);
                fields.SaveFieldValues("922", "4", "E{}", "", null);
                Assert.Equal(2, fields.GetFieldValues(922, 3, out defaultValue).Count);
                Assert.Empty(fields.GetFieldValues(922, 4, out defaultValue));
            }
        }
    }
}
