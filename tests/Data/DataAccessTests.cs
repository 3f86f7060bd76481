/*
 * Exercises the generic DataAccess layer directly: inserting with the next free sequence, updating
 * in place, cloning, deleting by id, filtered and ordered reads, reads limited to chosen fields,
 * and record locks contended between two logins. Each test seeds its own database and disposes its
 * data access objects before the database.
 */
using System;
using System.Linq;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.DataAccess;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Data
{
    public class DataAccessTests
    {
        [Fact]
        public void InsertTakesTheNextSequenceAndUpdateKeepsIt()
        {
            // Seeding sequence 7 makes the next insert land on 8, so new ids are the highest
            // SEQUENCE plus one.
            using (var db = new TestDatabase("INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME) VALUES (7, 'Seven');"))
            using (var data = new DataAccess(db.Login()))
            {
                var added = data.PersistObject(new Department { Name = "Eight" });
                Assert.Equal(8, added.Id);
                added.Name = "Eight!";
                // Persisting an object that has an Id updates it: the Id stays 8.
                Assert.Equal(8, data.PersistObject(added).Id);
                // CreateObject inserts even for an object carrying an Id, so the clone gets 9
                // while keeping the edited name.
                var copy = data.CreateObject(added.Clone());
                Assert.Equal(9, copy.Id);
                Assert.Equal("Eight!", copy.Name);
                Assert.Equal(new[] { 7, 8, 9 }, data.RetrieveObjects<Department>().Select(d => d.Id).OrderBy(i => i));

                // Deleting 7 and 9 leaves 8 alone; reading a deleted id returns null rather than
                // throwing.
                data.DeleteObjects<Department>(new[] { 7, 9 });
                Assert.Equal("Eight!", Assert.Single(data.RetrieveObjects<Department>()).Name);
                Assert.Null(data.RetrieveObject<Department>(7));
            }
        }

        [Fact]
        public void FiltersAndFieldsOfARead()
        {
            using (var db = new TestDatabase("INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (1, 'B', 0);" +
                                             "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (2, 'A', 1);"))
            using (var data = new DataAccess(db.Login()))
            {
                // No deleted filter is added at this level: the row with DELETED = 1 is returned
                // too, and a filter may be nothing but an ORDER BY clause.
                Assert.Equal(new[] { "A", "B" }, data.RetrieveObjects<Department>(" ORDER BY \"NAME\"").Select(d => d.Name));
                Assert.Equal("A", data.RetrieveObject<Department>("[SEQUENCE] = 2").Name);
                // FilterFormat builds a field condition from a name and a value; the appended
                // descending ORDER BY still applies, and only B has DELETED = 0.
                Assert.Equal("B", data.RetrieveObject<Department>(string.Format(DataAccess.FilterFormat, "DELETED", 0) + " ORDER BY \"NAME\" desc").Name);

                // Field 2 is NAME; limiting the read to it leaves Deleted at its default false
                // even though the row holds 1.
                var nameOnly = data.RetrieveObject<Department>(2, new DataAccess.RetrieveContext { Fields = new[] { 2 } });
                Assert.Equal("A", nameOnly.Name);
                Assert.False(nameOnly.Deleted);
                // ExcludeFields works the other way round, so Name stays null.
                Assert.Null(data.RetrieveObject<Department>(2, new DataAccess.RetrieveContext { ExcludeFields = new[] { 2 } }).Name);
                // The untyped overload takes a module number (11 for departments) and returns rows
                // indexed by column name.
                Assert.Equal("B", data.RetrieveObjects(11, null, "\"DELETED\" = 0").Single()["NAME"]);
            }
        }

        [Fact]
        public void ALockHeldByAnotherUserIsNotTaken()
        {
            // The BOB personnel row is what lets the second login resolve; the default login locks
            // as ADMIN.
            using (var db = new TestDatabase("INSERT INTO _PERSONNEL_ (SEQUENCE, CODE) VALUES (2, 'BOB');" +
                                             "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME) VALUES (1, 'Sales');"))
            using (var admin = new DataAccess(db.Login()))
            using (var bob = new DataAccess(db.Login("BOB")))
            {
                var mine = admin.RetrieveObject<Department>(1);
                admin.LockObject(mine);
                Assert.True(mine.WasLocked);
                // A first lock sets WasLocked; asking again from the same login succeeds and
                // reports WasAlreadyLockedBySelf.
                Assert.False(mine.WasAlreadyLockedBySelf);
                admin.LockObject(mine);
                Assert.True(mine.WasAlreadyLockedBySelf);

                var theirs = bob.RetrieveObject<Department>(1);
                // Another login is refused without an exception: WasLocked is false and LockedBy
                // names the holder.
                bob.LockObject(theirs);
                Assert.False(theirs.WasLocked);
                Assert.Equal("ADMIN", theirs.LockedBy);
                bob.UnlockObject(theirs);

                admin.UnlockObject(mine);
                // Once the holder unlocks, the other login can take the lock.
                bob.LockObject(theirs);
                Assert.True(theirs.WasLocked);
            }
        }

        [Fact]
        public void UnknownUserCannotLogIn()
        {
            // Login throws ArgumentException for a code with no personnel row.
            using (var db = new TestDatabase())
                Assert.Throws<ArgumentException>(() => db.Login("NOBODY"));
        }
    }
}
