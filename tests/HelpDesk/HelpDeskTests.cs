/*
 * Checks the help desk service over a seeded database: reading and locking incidents and
 * assignments, saving with the lock kept or released, linked assignments, history as staff and
 * self-service see it, templates, lookup lists, per-customer incident summaries and deep copies.
 * Seed gives incident 7 three assignments and five history rows of different kinds, so each
 * filtering rule can be told apart. Locks are rows in NAMSYSLOCKS keyed by module and record, and
 * two services on two logins contend for them.
 */
using System;
using System.Linq;
using TrackIt.Core.BLL.HelpDesk;
using TrackIt.Core.DAL.BOM.HelpDesk;
using Xunit;

namespace TrackIt.Core.BLL.Tests.HelpDesk
{
    public class HelpDeskTests
    {
        /// <summary>
        /// Incident 5 is open with change 9 and no closed date, 6 is closed, and 7 is open yet has
        /// a closed date. Incident 7's history rows are public (1), private (2), system with action
        /// 1 (3), system with action 3 (4) and filtered (5).
        /// </summary>
        private const string Seed =
            "INSERT INTO _PERSONNEL_ (SEQUENCE, CODE) VALUES (2, 'BOB');" +
            "INSERT INTO _INCIDENT_ (SEQUENCE, STATE, SUMMARY, REQUESTORNAME, SEQ_CHANGE, CREATEDDATE) VALUES (5, 'O', 'Printer', 'Ann', 9, '2026-01-02 10:00:00.000');" +
            "INSERT INTO _INCIDENT_ (SEQUENCE, STATE, SUMMARY, REQUESTORNAME, CREATEDDATE, CLOSEDDATE) VALUES (6, 'C', 'VPN', 'Ann', '2026-01-03 10:00:00.000', '2026-01-04 10:00:00.000');" +
            "INSERT INTO _INCIDENT_ (SEQUENCE, STATE, SUMMARY, REQUESTORNAME, CREATEDDATE, CLOSEDDATE) VALUES (7, 'O', 'Mail', 'Joe', '2026-01-05 10:00:00.000', '2026-01-06 10:00:00.000');" +
            "INSERT INTO _ASSIGNMENT_ (SEQUENCE, SEQ_INCIDENT, STATE, SUMMARY) VALUES (1, 7, 'O', 'Check');" +
            "INSERT INTO _ASSIGNMENT_ (SEQUENCE, SEQ_INCIDENT, STATE, SUMMARY) VALUES (2, 7, 'C', 'Fix');" +
            "INSERT INTO _ASSIGNMENT_ (SEQUENCE, SEQ_INCIDENT, STATE, SUMMARY) VALUES (3, 7, 'O', 'Test');" +
            "INSERT INTO _ASSIGNDET_ (SEQUENCE, SEQ_ASSIGNMENT, DESCRIPTION) VALUES (1, 3, 'Tested');" +
            "INSERT INTO _INCIDENTDET_ (SEQUENCE, SEQ_INCIDENT, CREATIONDATE, DESCRIPTION) VALUES (1, 7, '2026-01-05 11:00:00.000', 'public');" +
            "INSERT INTO _INCIDENTDET_ (SEQUENCE, SEQ_INCIDENT, CREATIONDATE, ISPRIVATE, DESCRIPTION) VALUES (2, 7, '2026-01-05 12:00:00.000', 1, 'private');" +
            "INSERT INTO _INCIDENTDET_ (SEQUENCE, SEQ_INCIDENT, CREATIONDATE, ISSYSTEM, SEQ_ACTION, DESCRIPTION) VALUES (3, 7, '2026-01-05 13:00:00.000', 1, 1, 'opened');" +
            "INSERT INTO _INCIDENTDET_ (SEQUENCE, SEQ_INCIDENT, CREATIONDATE, ISSYSTEM, SEQ_ACTION, DESCRIPTION) VALUES (4, 7, '2026-01-05 14:00:00.000', 1, 3, 'reassigned');" +
            "INSERT INTO _INCIDENTDET_ (SEQUENCE, SEQ_INCIDENT, CREATIONDATE, FILTERED, DESCRIPTION) VALUES (5, 7, '2026-01-05 15:00:00.000', 1, 'filtered');";

        [Fact]
        public void GetIncidentByIdAndByChange()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                Assert.Equal("Printer", helpDesk.GetIncident(5).Summary);
                // An incident is found through its SEQ_CHANGE value; a change no incident points
                // to gives null.
                Assert.Equal(5, helpDesk.GetIncidentFromChange(9).Id);
                Assert.Null(helpDesk.GetIncidentFromChange(8));
            }
        }

        [Fact]
        public void AnIncidentLockedByAnotherUserIsRefused()
        {
            using (var db = new TestDatabase(Seed))
            using (var bob = new BLL.HelpDesk.HelpDesk(db.Login("BOB")))
            using (var admin = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                Assert.True(bob.GetIncident(5, true).WasLocked);
                // The second login's lock request throws instead of returning an unlocked object,
                // and the exception names the holder and carries a help desk error code.
                var refused = Assert.Throws<IncidentLockingException>(() => admin.GetIncident(5, true));
                Assert.Equal("BOB", refused.LockedBy);
                Assert.Equal(HelpDeskErrorCode.IncidentCouldNotBeLockedError, refused.ErrorCode);
                Assert.StartsWith("An attempt was made to lock an Incident", refused.Message);
                // The refused attempt leaves no lock row for ADMIN.
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM NAMSYSLOCKS WHERE LOCKEDBY = 'ADMIN'")));
            }
        }

        [Fact]
        public void GetAssignmentByIdAndFilterLocked()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                Assert.Equal("Fix", helpDesk.GetAssignment(2).Summary);
                // The filter picks assignment 3; asking for the lock writes a row with module 27
                // and record 3 under the current login.
                var locked = helpDesk.GetAssignment("\"SUMMARY\" = 'Test'", true);
                Assert.Equal(3, locked.Id);
                Assert.True(locked.WasLocked);
                Assert.Equal("ADMIN", db.Scalar("SELECT LOCKEDBY FROM NAMSYSLOCKS WHERE MODULESEQ = 27 AND RECORDSEQ = 3"));
            }
        }

        [Fact]
        public void SaveKeepsOrReleasesTheLock()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // Ids continue from the highest seeded incident, 7, so the new one is 8.
                var added = helpDesk.PersistIncident(new Incident { Summary = "New", State = "O", RequestorName = "Sue" });
                Assert.Equal(8, added.Id);
                Assert.Equal("Sue", helpDesk.GetIncident(8).RequestorName);

                var incident = helpDesk.GetIncident(5, true);
                incident.Summary = "Printer jam";
                // Saving without the unlock flag keeps the lock on the returned object; with
                // unlockIncident the lock is released and no lock rows remain.
                var kept = helpDesk.PersistIncident(incident);
                Assert.True(kept.WasLocked);
                Assert.Equal("ADMIN", kept.LockedBy);
                Assert.False(helpDesk.PersistIncident(kept, unlockIncident: true).WasLocked);
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM NAMSYSLOCKS")));
                Assert.Equal("Printer jam", helpDesk.GetIncident(5).Summary);

                var assignment = helpDesk.GetAssignment(1, true);
                assignment.State = "C";
                // Assignments follow the same rule through unlockAssignment.
                Assert.True(helpDesk.PersistAssignment(assignment).WasLocked);
                Assert.False(helpDesk.PersistAssignment(assignment, unlockAssignment: true).WasLocked);
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM NAMSYSLOCKS")));
                Assert.Equal("C", helpDesk.GetAssignment(1).State);
            }
        }

        [Fact]
        public void LinkedAssignmentsAndOpenCount()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // Linked assignments come back in id order; the open count counts state O, so
                // assignments 1 and 3 give 2, and an incident with none gives 0.
                Assert.Equal(new[] { 1, 2, 3 }, helpDesk.GetLinkedAssignments(7).Select(a => a.Id));
                Assert.Equal(2, helpDesk.GetLinkedOpenAssignmentsCount(7));
                Assert.Equal(0, helpDesk.GetLinkedOpenAssignmentsCount(5));
            }
        }

        [Fact]
        public void AddHistoryEntries()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // Incident 5 had no history, so the new entry is the only one listed.
                var entry = helpDesk.PersistIncidentDetail(new IncidentDetail { IncidentId = 5, CreationDate = new DateTime(2026, 2, 1), Description = "Called" });
                Assert.Equal("Called", helpDesk.GetIncidentDetails(5).Single().Description);
                Assert.Equal(entry.Id, helpDesk.GetIncidentDetail(entry.Id).Id);

                var note = helpDesk.PersistAssignmentDetail(new AssignmentDetail { AssignmentId = 3, Description = "Retested" });
                // Assignment history ids follow the existing row 1, giving 2.
                Assert.Equal(2, note.Id);
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM _ASSIGNDET_ WHERE SEQ_ASSIGNMENT = 3")));
            }
        }

        [Fact]
        public void HistoryForStaffAndSelfService()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // Staff see history newest first and without the filtered row 5.
                Assert.Equal(new[] { 4, 3, 2, 1 }, helpDesk.GetIncidentDetails(7).Select(d => d.Id));
                // Self-service also drops the private row 2 and the system row with action 3, but
                // keeps the system row with action 1.
                Assert.Equal(new[] { 3, 1 }, helpDesk.GetIncidentDetails(7, true).Select(d => d.Id));

                Assert.NotNull(helpDesk.GetIncidentDetail(1, true));
                Assert.NotNull(helpDesk.GetIncidentDetail(2));
                // Single entries follow the same rules: row 2 is returned for staff but null for
                // self-service, and row 4 is null for self-service.
                Assert.Null(helpDesk.GetIncidentDetail(2, true));
                Assert.NotNull(helpDesk.GetIncidentDetail(3, true));
                Assert.Null(helpDesk.GetIncidentDetail(4, true));
            }
        }

        [Fact]
        public void IncidentTemplates()
        {
            using (var db = new TestDatabase(
                "INSERT INTO _TEMPLATE_ (SEQUENCE, NAME, MODULESEQ, PUBLICDISPLAY) VALUES (1, 'VPN', 24, 1);" +
                "INSERT INTO _TEMPLATE_ (SEQUENCE, NAME, MODULESEQ, PUBLICDISPLAY) VALUES (2, 'Disk', 24, 0);" +
                "INSERT INTO _TEMPLATE_ (SEQUENCE, NAME, MODULESEQ, MARKFORDELETION) VALUES (3, 'Old', 24, 1);" +
                "INSERT INTO _TEMPLATE_ (SEQUENCE, NAME, MODULESEQ) VALUES (4, 'Order', 27);"))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // Only module 24 templates not marked for deletion are listed; passing true keeps
                // just those with PUBLICDISPLAY set.
                Assert.Equal(new[] { 1, 2 }, helpDesk.GetIncidentTemplates().Select(t => t.Id));
                Assert.Equal("VPN", helpDesk.GetIncidentTemplates(true).Single().Name);
                Assert.Equal("Disk", helpDesk.GetIncidentTemplate(2).Name);
                Assert.Equal(1, helpDesk.GetIncidentTemplateByName("VPN").Id);
                // A name with an apostrophe returns null rather than failing the query.
                Assert.Null(helpDesk.GetIncidentTemplateByName("O'Brien"));
            }
        }

        [Fact]
        public void Lookups()
        {
            using (var db = new TestDatabase(
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY) VALUES (1, 'PHONE', 10, 1, 0);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY) VALUES (2, 'AUTO', 80, 1, 1);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY) VALUES (3, 'SYNC', 83, 1, 1);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY) VALUES (4, 'VISIT', 10, 1, 1);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY, HIDESELFSERVICE) VALUES (5, 'BENCH', 10, 1, 1, 1);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY, MARKFORDELETION) VALUES (6, 'FAX', 10, 1, 1, 1);" +
                "INSERT INTO _ACTCODE_ (SEQUENCE, CODE, TYPE, INCDISPLAY, WODISPLAY) VALUES (7, 'EMAIL', 20, 0, 1);" +
                "INSERT INTO _USERSTATUS_ (SEQUENCE, NAME, CATEGORY) VALUES (1, 'Waiting', 0);" +
                "INSERT INTO _USERSTATUS_ (SEQUENCE, NAME, CATEGORY) VALUES (2, 'On order', 1);" +
                "INSERT INTO _CATEGORY_ (SEQUENCE, NAME) VALUES (4, 'Hardware');"))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // The full list leaves out row 2 (type 80) and row 6 (marked for deletion).
                Assert.Equal(new[] { 1, 3, 4, 5, 7 }, helpDesk.GetActivityCode().Select(c => c.Id));
                // By module the list also drops 3 (type 83) and 5 (HIDESELFSERVICE) and keeps rows
                // whose display flag for that module is set, WODISPLAY for 27 and INCDISPLAY for
                // 24, so EMAIL appears only for 27 and PHONE only for 24.
                Assert.Equal(new[] { "EMAIL", "VISIT" }, helpDesk.GetActivityCodeByModule(27, " ORDER BY \"CODE\"").Select(c => c.Code));
                Assert.Equal(new[] { "VISIT", "PHONE" }, helpDesk.GetActivityCodeByModule(24, " ORDER BY \"CODE\" desc").Select(c => c.Code));
                // The third argument adds a condition after the built one, starting with AND.
                Assert.Equal("PHONE", helpDesk.GetActivityCodeByModule(24, "", " AND \"CODE\" LIKE 'P%'").Single().Code);
                // Only the status with category 0 is returned.
                Assert.Equal("Waiting", helpDesk.GetUserDefinedStatus().Single().Name);
                // Priority 2 is not seeded by this test, so priorities come with the database.
                Assert.Equal("Medium", helpDesk.GetPriority(2).Name);
                Assert.Equal("Hardware", helpDesk.GetCategory(4).Name);
            }
        }

        [Fact]
        public void IncidentSummaryByCustomer()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                var infos = helpDesk.GetIncidentInformationByCustomerName("Ann");
                Assert.Equal(new[] { 5, 6 }, infos.Select(i => i.Id));
                // Dates are read back from the stored text; ClosedOn is null for incident 5, which
                // has no closed date.
                Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), infos[0].CreatedDate);
                Assert.Null(infos[0].ClosedOn);
                Assert.Equal(new DateTime(2026, 1, 4, 10, 0, 0), infos[1].ClosedOn);
                Assert.Equal("C", infos[1].State);
                Assert.Equal("VPN", infos[1].Summary);
                // Joe's incident 7 has a closed date but state O, and ClosedOn is still null, so
                // the closed date is not reported for an open incident.
                Assert.Null(helpDesk.GetIncidentInformationByCustomerName("Joe").Single().ClosedOn);
                // A customer name with an apostrophe gives an empty list rather than a failed
                // query.
                Assert.Empty(helpDesk.GetIncidentInformationByCustomerName("O'Brien"));
            }
        }

        [Fact]
        public void CopyIncidentAndAssignmentWithChildren()
        {
            using (var db = new TestDatabase(Seed))
            using (var helpDesk = new BLL.HelpDesk.HelpDesk(db.Login()))
            {
                // The copy becomes incident 8 with the source's fields, assignments and history,
                // and the source keeps its own three assignments.
                var copy = helpDesk.CopyIncident(7);
                Assert.Equal(8, copy.Id);
                Assert.Equal("Mail", copy.Summary);
                Assert.Equal("Mail", helpDesk.GetIncident(7).Summary);
                Assert.Equal(new[] { "Check", "Fix", "Test" }, helpDesk.GetLinkedAssignments(8).Select(a => a.Summary));
                // Copied history rows get new ids after the seeded 5, and the staff view lists
                // four of them newest first.
                Assert.Equal(new[] { 9, 8, 7, 6 }, helpDesk.GetIncidentDetails(8).Select(d => d.Id));
                Assert.Equal(3, helpDesk.GetLinkedAssignments(7).Count);

                // Copying incident 7 created assignments 4 to 6, so this copy is 7; it stays on
                // the same incident, 7, and its history row Tested is copied with it.
                var assignment = helpDesk.CopyAssignment(3);
                Assert.Equal(7, assignment.Id);
                Assert.Equal(7, assignment.IncidentId);
                Assert.Equal("Tested", db.Scalar("SELECT DESCRIPTION FROM _ASSIGNDET_ WHERE SEQ_ASSIGNMENT = 7"));
            }
        }
    }
}
