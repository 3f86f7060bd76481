/*
 * xUnit tests for the service level agreement business class and its condition converter, each run
 * against a fresh TestDatabase. They cover several behaviours: group-specific or global priority
 * hierarchies, agreement lookup, saving and copying with milestones, and the field options a
 * module offers for conditions. They also check which milestones match a form's field values and
 * the round trip between MBL condition lines and the stored criteria strings. Matching results are
 * pairs of agreement id and milestone id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DAL.BOM.Accelerators;
using TrackIt.Core.DAL.BOM.SLA;
using Xunit;
using Converter = TrackIt.Core.BLL.ServiceLevelAgreements.ServiceLevelAgreementConditionConverter;
using Sla = TrackIt.Core.BLL.ServiceLevelAgreements.ServiceLevelAgreements;

namespace TrackIt.Core.BLL.Tests.ServiceLevelAgreements
{
    public class ServiceLevelAgreementsTests
    {
        /// <summary>
        /// Gold (3) has two module-24 milestones. Respond needs field 5 = 1, or field 6 LIKE net%
        /// and field 7 &gt; 10. Resolve needs field 8 to be empty. O'Brien (4, quote doubled for
        /// SQL) has one module-27 milestone with no criteria.
        /// </summary>
        private const string Agreements =
            "INSERT INTO SMSYSSLA (SEQUENCE, NAME, LASTMODIFIED) VALUES (3, 'Gold', '2024-01-02 10:00:00.000');" +
            "INSERT INTO SMSYSSLA (SEQUENCE, NAME) VALUES (4, 'O''Brien');" +
            "INSERT INTO SMSYSSLAMILESTONE (SEQUENCE, SLASEQ, NAME, MODULESEQ, CRITERIA, DURATION) VALUES (1, 3, 'Respond', 24, '[[5¬=¬1¬OR¬0],[6¬LIKE¬net%¬AND¬0],[7¬>¬10¬¬0]]', 60);" +
            "INSERT INTO SMSYSSLAMILESTONE (SEQUENCE, SLASEQ, NAME, MODULESEQ, CRITERIA, DURATION) VALUES (2, 3, 'Resolve', 24, '[[8¬=¬¬¬0]]', 480);" +
            "INSERT INTO SMSYSSLAMILESTONE (SEQUENCE, SLASEQ, NAME, MODULESEQ, DURATION) VALUES (3, 4, 'Any', 27, 30);";

        [Fact]
        public void PriorityHierarchyOfAGroupElseTheGlobalOne()
        {
            using (var db = new TestDatabase("INSERT INTO SMSYSPRIORITYHIER (SEQUENCE, GROUPID, RULES) VALUES (1, NULL, 'Requestor,Location');" +
                                             "INSERT INTO SMSYSPRIORITYHIER (SEQUENCE, GROUPID, RULES) VALUES (2, 4, 'Category');"))
            using (var sla = new Sla(db.Login()))
            {
                // Group 4 has its own row. Group 7 has none, so it falls back to the row whose
                // GROUPID is NULL.
                Assert.Equal("Category", sla.GetPriorityHierarchy(4).Rules);
                Assert.Equal("Requestor,Location", sla.GetPriorityHierarchy(7).Rules);

                var saved = sla.PersistPriorityHierarchy(new PriorityHierarchy { GroupID = 7, Rules = "Department" });
                // Two rows are seeded, so the new hierarchy takes sequence 3, and group 7 now
                // resolves to it instead of the global row.
                Assert.Equal(3, saved.Id);
                Assert.Equal("Department", sla.GetPriorityHierarchy(7).Rules);
                // Group 1 still has no row and gets the global hierarchy, whose GroupID is null.
                Assert.Null(sla.GetPriorityHierarchy(1).GroupID);
            }
        }

        [Fact]
        public void AgreementsByIdAndNameSavedAndCopiedWithTheirMilestones()
        {
            using (var db = new TestDatabase(Agreements))
            {
                var context = db.Login();
                // The time zone is set on the context before Sla is built, so the copy below runs
                // with a +2 hour offset.
                context.TimeZone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
                using (var sla = new Sla(context))
                {
                    Assert.Equal("Gold", sla.GetServiceLevelAgreement(3).Name);
                    // The apostrophe in the name does not break the lookup.
                    Assert.Equal(4, sla.GetServiceLevelAgreement("O'Brien").Id);
                    Assert.Null(sla.GetServiceLevelAgreement("Silver"));

                    var saved = sla.PersistServiceLevelAgreement(new ServiceLevelAgreement { Name = "Silver", Description = "Office hours" });
                    Assert.Equal("Office hours", sla.GetServiceLevelAgreement("Silver").Description);

                    // The copy keeps the date as stored and gets copies of the milestones.
                    var copy = sla.CopyServiceLevelAgreement(3, "Gold-2");
                    Assert.NotEqual(3, copy.Id);
                    Assert.NotEqual(saved.Id, copy.Id);
                    Assert.Equal("Gold-2", copy.Name);
                    // 10:00 comes back as 10:00, with no two-hour shift from the context's zone.
                    Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), copy.LastModified);
                    Assert.Equal(new[] { "Respond", "Resolve" }, sla.GetServiceLevelAgreementMilestones(copy.Id).Select(m => m.Name));
                    Assert.Equal(new[] { 1, 2 }, sla.GetServiceLevelAgreementMilestones(3).Select(m => m.Id).OrderBy(i => i));
                    // Three seeded milestones plus the two copied ones give 5 rows, while the
                    // originals keep ids 1 and 2.
                    Assert.Equal(5, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM SMSYSSLAMILESTONE")));
                }
            }
        }

        [Fact]
        public void MilestonesOfAnAgreement()
        {
            using (var db = new TestDatabase(Agreements))
            using (var sla = new Sla(db.Login()))
            {
                Assert.Equal(new[] { "Respond", "Resolve" }, sla.GetServiceLevelAgreementMilestones(3).Select(m => m.Name));
                var resolve = sla.GetServiceLevelAgreementMilestone(2);
                Assert.Equal(480, resolve.Duration);
                Assert.Equal(24, resolve.Module);

                resolve.Duration = 240;
                // This milestone already has an id, so persisting it updates that row. The next
                // one has no id and is inserted.
                sla.PersistServiceLevelAgreementMilestone(resolve);
                sla.PersistServiceLevelAgreementMilestone(new ServiceLevelAgreementMilestone { ServiceLevelAgreementSequence = 4, Name = "Close", Module = 27 });
                Assert.Equal(240, sla.GetServiceLevelAgreementMilestone(2).Duration);
                Assert.Equal(new[] { "Any", "Close" }, sla.GetServiceLevelAgreementMilestones(4).Select(m => m.Name));
            }
        }

        [Fact]
        public void ConditionOptionsOfAModule()
        {
            // Nothing is seeded, so the options below do not come from test rows.
            using (var db = new TestDatabase())
            using (var sla = new Sla(db.Login()))
            {
                var options = sla.GetServiceLevelAgreementMilestoneConditionOptions(24);
                // Module 24 offers fields 9 and 96, keyed by field number with the display name as
                // value.
                Assert.Equal(new[] { 9, 96 }, options.Keys);
                Assert.Equal("Status", options[96]);
                Assert.Equal("State", sla.GetServiceLevelAgreementMilestoneConditionOptions(27)[3]);
                // A module with no condition options (5) throws ArgumentNullException rather than
                // returning an empty set.
                Assert.Throws<ArgumentNullException>(() => sla.GetServiceLevelAgreementMilestoneConditionOptions(5));
            }
        }

        [Fact]
        public void AgreementsMatchingAFormsValues()
        {
            using (var db = new TestDatabase(Agreements))
            using (var sla = new Sla(db.Login()))
            {
                // Field 5 = 1 satisfies Respond through its OR branch, giving pair [3, 1]. Resolve
                // fails because field 8 holds "Open", not an empty value.
                var match = Assert.Single(sla.CheckMatchingServiceLevelAgreements(24, 3, new Dictionary<int, object> { { 5, 1 }, { 8, "Open" } }));
                Assert.Equal(new[] { 3, 1 }, match);
                // With field 5 = 2 and field 6 missing, Respond fails, and Resolve still fails on
                // "Open".
                Assert.Empty(sla.CheckMatchingServiceLevelAgreements(24, 3, new Dictionary<int, object> { { 5, 2 }, { 8, "Open" } }));
            }
        }

        [Fact]
        public void ConditionsJoinAndCompareByType()
        {
            using (var db = new TestDatabase(Agreements))
            using (var sla = new Sla(db.Login()))
            {
                // Keeps only the milestone id from each returned pair.
                int[] Matching(int module, int agreement, Dictionary<int, object> values) =>
                    sla.CheckMatchingServiceLevelAgreements(module, agreement, values).Select(m => m[1]).ToArray();

                // AND binds before OR; LIKE ignores case; numbers compare as numbers; an empty
                // value matches a field with none.
                Assert.Equal(new[] { 1, 2 }, Matching(24, 3, new Dictionary<int, object> { { 5, 2 }, { 6, "Network" }, { 7, 12 } }));
                // Only the 7 changed from 12 to 9. As text "9" sorts after "10", so Respond
                // dropping out shows a numeric comparison. Field 8 is absent yet Resolve still
                // matches.
                Assert.Equal(new[] { 2 }, Matching(24, 3, new Dictionary<int, object> { { 5, 2 }, { 6, "Network" }, { 7, 9 } }));
                // "Printer" fails LIKE net%, and field 5 = 2 fails the OR branch, leaving only
                // Resolve.
                Assert.Equal(new[] { 2 }, Matching(24, 3, new Dictionary<int, object> { { 5, 2 }, { 6, "Printer" }, { 7, 12 }, { 8, "" } }));
                // A milestone without conditions matches any values, for its own module only.
                Assert.Equal(new[] { 3 }, Matching(27, 4, new Dictionary<int, object>()));
                // Agreement 4's only milestone is on module 27, so a module-24 form matches
                // nothing.
                Assert.Empty(Matching(24, 4, new Dictionary<int, object>()));
            }
        }

        [Fact]
        public void ConditionsConvertBetweenMblLinesAndCriteria()
        {
            using (var db = new TestDatabase())
            {
                var context = db.Login();
                var lines = new[] { "2¬{TR,Name}¬0¬North", "0¬{TR,Deleted}¬1¬1", "1¬{TR,Name}¬10¬", "0¬{TR,Name}¬8¬{TR,Name}" };

                var criteria = Converter.ToCriteriaFormat(context, 5, lines);
                // The four lines become four entries in order. For module 5, {TR,Name} becomes
                // field 2 and {TR,Deleted} field 3. Codes 0, 1, 10 and 8 become =, !=, = and =,
                // and the last entry gets an empty join.
                Assert.Equal("[[2¬=¬North¬AND¬0],[3¬!=¬1¬OR¬0],[2¬=¬¬AND¬0],[2¬=¬{TR,Name}¬¬0]]", criteria);
                // Converting back must rebuild every line exactly, including the operator codes 10
                // and 8.
                Assert.Equal(lines, Converter.ToMblConditionFormat(context, 5, criteria));

                // Empty input gives null criteria, while null criteria give an empty line array.
                Assert.Null(Converter.ToCriteriaFormat(context, 5, new string[0]));
                Assert.Empty(Converter.ToMblConditionFormat(context, 5, null));
                // A field the module does not know makes the converter throw. Assert.Throws
                // requires the exact base Exception type.
                Assert.Throws<Exception>(() => Converter.ToCriteriaFormat(context, 5, new[] { "2¬{TR,City}¬0¬North" }));
            }
        }
    }
}
