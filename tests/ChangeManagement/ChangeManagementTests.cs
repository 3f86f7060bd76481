/*
 * Exercises the change management and change policy business classes against a fresh TestDatabase
 * per test, either empty or loaded with the Seed rows. Each test opens the database, logs in to
 * get a context, and builds the business object on it inside using blocks, so everything is
 * disposed before the database. Writes go through the Persist methods and are checked by reading
 * back through Get methods, sometimes of another object, which shows both share one store. The
 * policy test walks a whole stage and approver tree through save, partial edit with explicit
 * deletions, and removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DAL.BOM.ChangeManagement;
using TrackIt.Core.DAL.BOM.ChangePolicy;
using TrackIt.Core.DAL.DataAccess;
using Xunit;

namespace TrackIt.Core.BLL.Tests.ChangeManagement
{
    public class ChangeManagementTests
    {
        /// <summary>
        /// Two changes, one incident linked to change 9, approvals 4 and 7 on change 9 and approval
        /// 6 on change 10; only approval 4 has a decision time. Reviews 1 and 3 belong to approval
        /// 4, review 2 to approval 7 and review 4 to approval 6, with entry times out of step with
        /// their sequence numbers so that ordering can be checked.
        /// </summary>
        private const string Seed =
            "INSERT INTO _CHANGE_ (SEQUENCE, SUMMARY, STATUS) VALUES (9, 'New server', 'Open');" +
            "INSERT INTO _CHANGE_ (SEQUENCE, SUMMARY, STATUS) VALUES (10, 'New desk', 'Open');" +
            "INSERT INTO _INCIDENT_ (SEQUENCE, STATE, SUMMARY, SEQ_CHANGE) VALUES (5, 'O', 'Server slow', 9);" +
            "INSERT INTO _CHANGEAPPROVAL_ (SEQUENCE, SEQ_CHANGE, APPROVER, DECISIONDATE) VALUES (4, 9, 'ADMIN', '2026-01-02 12:00:00.000');" +
            "INSERT INTO _CHANGEAPPROVAL_ (SEQUENCE, SEQ_CHANGE, APPROVER) VALUES (6, 10, 'BOB');" +
            "INSERT INTO _CHANGEAPPROVAL_ (SEQUENCE, SEQ_CHANGE, APPROVER) VALUES (7, 9, 'BOB');" +
            "INSERT INTO _APPROVALREVIEW_ (SEQUENCE, SEQ_APPROVAL, REQUESTORID, ENTRYDATE, COMMENTS) VALUES (1, 4, 3, '2026-01-02 10:00:00.000', 'first');" +
            "INSERT INTO _APPROVALREVIEW_ (SEQUENCE, SEQ_APPROVAL, REQUESTORID, ENTRYDATE, COMMENTS) VALUES (2, 7, 8, '2026-01-02 12:00:00.000', 'third');" +
            "INSERT INTO _APPROVALREVIEW_ (SEQUENCE, SEQ_APPROVAL, REQUESTORID, ENTRYDATE, COMMENTS) VALUES (3, 4, 9, '2026-01-02 11:00:00.000', 'second');" +
            "INSERT INTO _APPROVALREVIEW_ (SEQUENCE, SEQ_APPROVAL, REQUESTORID, ENTRYDATE, COMMENTS) VALUES (4, 6, 3, '2026-01-02 13:00:00.000', 'other');";

        [Fact]
        public void SaveChangeApprovalAndReview()
        {
            // The database starts empty, so each Persist returns the saved object with its new Id,
            // which the next step uses as its foreign key.
            using (var db = new TestDatabase())
            using (var changes = new BLL.ChangeManagement.ChangeManagement(db.Login()))
            using (var reviews = new BLL.ChangeManagement.ChangeApprovalReview(db.Login()))
            {
                var change = changes.PersistChange(new Change { Summary = "Upgrade", Status = "Open" });
                var approval = changes.PersistChangeApproval(new ChangeApproval { ChangeId = change.Id, Approver = "ADMIN", Decision = "Approved" });
                var review = reviews.PersistApprovalReview(new DAL.BOM.ChangeManagement.ChangeApprovalReview { ApprovalId = approval.Id, RequestorId = 3, Comments = "Fine" });

                Assert.Equal("Upgrade", changes.GetChangeDetails(change.Id).Summary);
                Assert.Equal("Approved", changes.GetApprovalById(approval.Id).Decision);
                // The review was written through the ChangeApprovalReview object but is read back
                // through ChangeManagement.
                Assert.Equal("Fine", changes.GetApprovalReviewById(review.Id).Comments);
            }
        }

        [Fact]
        public void ChangeByKeyAndDecisionDateInClientTime()
        {
            using (var db = new TestDatabase(Seed))
            {
                var context = db.Login();
                // A fixed two-hour offset with no daylight rules makes the conversion predictable.
                context.TimeZone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
                using (var changes = new BLL.ChangeManagement.ChangeManagement(context))
                {
                    // The stored 12:00 decision time comes back shifted by the context's offset to
                    // 14:00.
                    Assert.Equal(new DateTime(2026, 1, 2, 14, 0, 0), changes.GetApprovalById(4).Decision_Date);
                    // An approval with no decision time yields a null date, and an unknown id
                    // yields no object at all.
                    Assert.Null(changes.GetApprovalById(7).Decision_Date);
                    Assert.Null(changes.GetApprovalById(99));

                    // Restricting Fields to 2 loads the summary only, so Status stays null.
                    var summaryOnly = changes.GetChangeDetails(9, new DataAccess.RetrieveContext { Fields = new[] { 2 } });
                    Assert.Equal("New server", summaryOnly.Summary);
                    Assert.Null(summaryOnly.Status);
                }
            }
        }

        [Fact]
        public void TicketLinkedToAChange()
        {
            using (var db = new TestDatabase(Seed))
            using (var changes = new BLL.ChangeManagement.ChangeManagement(db.Login()))
            {
                // Incident 5 points at change 9 through SEQ_CHANGE; change 10 has no incident, so
                // the id comes back as 0 and the ticket as null.
                Assert.Equal(5, changes.GetLinkedTicketId(9));
                Assert.Equal("Server slow", changes.GetLinkedTicketByChangeId(9).Summary);
                Assert.Equal(0, changes.GetLinkedTicketId(10));
                Assert.Null(changes.GetLinkedTicketByChangeId(10));
            }
        }

        [Fact]
        public void ApprovalReviewsOfAChange()
        {
            using (var db = new TestDatabase(Seed))
            using (var changes = new BLL.ChangeManagement.ChangeManagement(db.Login()))
            {
                // Reviews of every approval of change 9 (4 and 7), newest entry first: third at
                // 12:00, second at 11:00, first at 10:00.
                Assert.Equal(new[] { "third", "second", "first" }, changes.GetAllApprovalReviewsByChangeId(9).Select(r => r.Comments));
                // The second argument matches the requestor: 9 picks review 3 only, while 7, an
                // approval id but no requestor, matches nothing.
                Assert.Equal("second", changes.GetAllApprovalReviewsByChangeId(9, 9).Single().Comments);
                Assert.Empty(changes.GetAllApprovalReviewsByChangeId(9, 7));
                Assert.Equal("other", changes.GetAllApprovalReviewsByChangeId(10).Single().Comments);
                Assert.Empty(changes.GetAllApprovalReviewsByChangeId(11));
                Assert.Equal("second", changes.GetApprovalReviewById(3).Comments);
            }
        }

        [Fact]
        public void ChangePolicyTreeIsSavedReadAndDeleted()
        {
            using (var db = new TestDatabase())
            using (var policies = new BLL.ChangePolicy.ChangePolicy(db.Login()))
            {
                // Two stages, each with approvers s*10 and s*10+1: stage 1 gets 10 and 11, stage 2
                // gets 20 and 21.
                var stages = Enumerable.Range(1, 2).Select(s => new ChangePolicyStage
                {
                    Name = "Stage " + s,
                    StageOrder = s,
                    StageApprovers = new List<ChangePolicyStageApprover> { new ChangePolicyStageApprover { Approver = s * 10 }, new ChangePolicyStageApprover { Approver = s * 10 + 1 } }
                }).ToList();
                var saved = policies.PersistChangePolicy(new DAL.BOM.ChangePolicy.ChangePolicy { Name = "Servers", Stages = stages });
                policies.PersistChangePolicy(new DAL.BOM.ChangePolicy.ChangePolicy { Name = "Desks" });

                var read = policies.GetChangePolicy(saved.Id);
                Assert.Equal(new[] { "Stage 1", "Stage 2" }, read.Stages.Select(s => s.Name));
                Assert.Equal(new[] { 20, 21 }, read.Stages[1].StageApprovers.Select(a => a.Approver));
                Assert.Equal(new[] { "Servers", "Desks" }, policies.GetChangePolicies().Select(p => p.Name));
                Assert.Equal(saved.Id, policies.GetChangePolicy("Servers").Id);
                // A name holding a quote that matches no policy returns null, whereas an unknown
                // id returns an empty policy with Id 0.
                Assert.Null(policies.GetChangePolicy("O'Brien"));

                read.Stages[1].Name = "Final";
                // Removing items from the lists is paired with DeletedObj, which names the ids to
                // delete: stage 1 and the approver 20 of stage 2.
                read.DeletedObj = new ChangePolicyDeletedObjects { StageId = { read.Stages[0].Id }, ApproverId = { read.Stages[1].StageApprovers[0].Id } };
                read.Stages.RemoveAt(0);
                read.Stages[0].StageApprovers.RemoveAt(0);
                policies.PersistChangePolicy(read);
                var after = policies.GetChangePolicy(saved.Id);
                Assert.Equal("Final", after.Stages.Single().Name);
                Assert.Equal(21, after.Stages.Single().StageApprovers.Single().Approver);

                policies.DeletePolicy(new[] { saved.Id });
                Assert.Equal("Desks", policies.GetChangePolicies().Single().Name);

                // Deleted policies take their stages and approvers along: ids are reused.
                policies.DeletePolicy(policies.GetChangePolicies().Select(p => p.Id).ToList());
                var next = policies.PersistChangePolicy(new DAL.BOM.ChangePolicy.ChangePolicy { Name = "Next", Stages = { new ChangePolicyStage { Name = "Only" } } });
                Assert.Equal(saved.Id, next.Id);
                var stage = policies.GetChangePolicy(next.Id).Stages.Single();
                // The new stage takes id 1, consistent with the stage rows having gone with their
                // policies.
                Assert.Equal(1, stage.Id);
                Assert.Empty(stage.StageApprovers);
                Assert.Equal(0, policies.GetChangePolicy(999).Id);
            }
        }
    }
}
