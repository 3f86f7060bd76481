/*
 * xUnit tests for the rules business class, each run against its own TestDatabase built from the
 * SQL in Seed, with Jobs added for the job-queue tests. Every test logs in to get a context and
 * builds a Rules object on it. It then calls the method under test and checks the results through
 * the Rules read methods or through raw SQL via db.Scalar. Together the tests cover rule status
 * toggling, deletion, listing, detail loading and copying, and the job queue's listing,
 * persistence and state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAMMBLLib;
using TrackIt.Core.DAL.BOM.Rules;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Rules
{
    /// <summary>
    /// Only const seed strings live on the class, and each test creates and disposes its own
    /// database, so no state passes from one test to another.
    /// </summary>
    public class RulesTests
    {
        // Rules 1-3 listed newest first as 3, 2, 1; rule 4 has a negative status. Rule 1 has two
        // conditions, a field-setting action on locations and a notification action.
        private const string Seed =
            "INSERT INTO NAMSYSMBLRULES (SEQUENCE, NAME, MODULE, METHOD, STATUS, DATECREATED, RUNDEFERRED, REPEATTIMES, REPEATINTERVAL) VALUES (1, 'Escalate', 24, 'ML_Update', 1, '2024-01-01 00:00:00.000', 1, 3, 3600);" +
            "INSERT INTO NAMSYSMBLRULES (SEQUENCE, NAME, MODULE, METHOD, STATUS, DATECREATED) VALUES (2, 'Notify', 27, 'ML_Create', 0, '2024-02-01 00:00:00.000');" +
            "INSERT INTO NAMSYSMBLRULES (SEQUENCE, NAME, MODULE, METHOD, STATUS, DATECREATED) VALUES (3, 'Close', 5, 'ML_Update', 1, '2024-03-01 00:00:00.000');" +
            "INSERT INTO NAMSYSMBLRULES (SEQUENCE, NAME, MODULE, METHOD, STATUS, DATECREATED) VALUES (4, 'Hidden', 24, 'ML_Update', -1, '2024-04-01 00:00:00.000');" +
            "INSERT INTO NAMSYSMBLCONDITIONS (RULESEQ, ORDINAL, LOGICALOP, OPERAND1, COMPARISONOP, OPERAND2) VALUES (1, 0, 1, '{TR,Priority}', 0, '1');" +
            "INSERT INTO NAMSYSMBLCONDITIONS (RULESEQ, ORDINAL, LOGICALOP, OPERAND1, COMPARISONOP, OPERAND2) VALUES (1, 1, 0, '{TR,Status}', 1, 'Closed');" +
            "INSERT INTO NAMSYSMBLACTIONS (RULESEQ, ORDINAL, ACTION_SEQ, METHOD, MODULE, ENABLED) VALUES (1, 0, 1, 'SetField', 5, 1);" +
            "INSERT INTO NAMSYSMBLACTIONS (RULESEQ, ORDINAL, ACTION_SEQ, METHOD, MODULE, ENABLED, NOTIFICATIONFOR) VALUES (1, 1, 2, 'SendMail', 24, 0, 'Requestor');" +
            "INSERT INTO NAMSYSMBLACTIONPARAMS (RULESEQ, ACTIONORDINAL, NAME, VALUE) VALUES (1, 0, 'Field', 'NAME');" +
            "INSERT INTO NAMSYSMBLACTIONPARAMS (RULESEQ, ACTIONORDINAL, NAME, VALUE) VALUES (1, 0, 'Value', 'Escalated');" +
            "INSERT INTO NAMSYSMBLACTIONPARAMS (RULESEQ, ACTIONORDINAL, NAME, VALUE) VALUES (1, 1, 'Subject', 'Escalated');";

        // Jobs: 1 failed past the retry limit, 2 failed below it, 3 executing, 4 active with no
        // repeat, schedule, time zone or module.
        private const string Jobs =
            "INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (1, 'namMBLJobRetryMax', '3');" +
            "INSERT INTO HOLIDAYSET (SEQUENCE, NAME) VALUES (1, 'Office hours');" +
            "INSERT INTO _GMT_ (SEQUENCE, DESCRIPTION) VALUES (1, 'UTC');" +
            "INSERT INTO SMSYSTABLES (TBLSEQ, VIEWNAME) VALUES (24, 'Incidents');" +
            "INSERT INTO NAMSYSJOBQUEUE (SEQUENCE, SEQ_RULE, SEQ_ENTITY, MODULE, METHOD, WORK_SCHEDULE, TIME_ZONE, REPEAT, NEXTTIME, RETRIES, SUSPENDED) VALUES (1, 1, 100, 24, 2, 1, 1, 5, '2030-01-01 08:00:00.000', 3, 3);" +
            "INSERT INTO NAMSYSJOBQUEUE (SEQUENCE, SEQ_RULE, SEQ_ENTITY, MODULE, METHOD, WORK_SCHEDULE, TIME_ZONE, REPEAT, NEXTTIME, RETRIES, SUSPENDED) VALUES (2, 2, 101, 24, 1, 1, 1, 0, '2030-01-02 08:00:00.000', 2, 3);" +
            "INSERT INTO NAMSYSJOBQUEUE (SEQUENCE, SEQ_RULE, SEQ_ENTITY, MODULE, METHOD, REPEAT, NEXTTIME, RETRIES, SUSPENDED) VALUES (3, 3, 102, 24, 1, 0, '2030-01-03 08:00:00.000', 0, 2);" +
            "INSERT INTO NAMSYSJOBQUEUE (SEQUENCE, SEQ_RULE, SEQ_ENTITY, METHOD, NEXTTIME, RETRIES, SUSPENDED) VALUES (4, 9, 103, 1, '2030-01-04 08:00:00.000', 1, 0);";

        [Fact]
        public void ToggleRulesStateEnablesAndDisablesAndSyncsTheSystemProperties()
        {
            using (var db = new TestDatabase(Seed))
            {
                var ctx = db.Login();
                // The property is inserted after Login loaded the context, so the later SysProp
                // lookup can only succeed if ToggleRulesState reloads the system properties into
                // that same context.
                db.Execute("INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (7, 'Changed', 'yes')");
                using (var rules = new BLL.Rules.Rules(ctx))
                {
                    rules.ToggleRulesState(new List<int> { 1, 3 }, 0);
                    // State 5 is stored as 1, not 5, so the value is read as enable or disable
                    // rather than copied. Rule 4 is never passed and keeps its -1.
                    rules.ToggleRulesState(new List<int> { 2 }, 5);
                }
                // Reads STATUS for sequences 1 to 4 straight from the table and joins them with
                // spaces, giving one string in sequence order.
                Assert.Equal("0 1 0 -1", string.Join(" ", Enumerable.Range(1, 4).Select(i => db.Scalar("SELECT STATUS FROM NAMSYSMBLRULES WHERE SEQUENCE = " + i))));
                Assert.Equal("yes", ctx.MetaData.SysProp["Changed"]);
            }
        }

        [Fact]
        public void DeleteRulesRemovesTheRuleWithItsDetails()
        {
            using (var db = new TestDatabase(Seed))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                rules.DeleteRules(1);
                // Rule 4 is absent even though it still exists, because its negative status keeps
                // it out of GetRules.
                Assert.Equal(new[] { 3, 2 }, rules.GetRules().Select(r => r.Id));
                // Every seeded condition, action and parameter belongs to rule 1, so a total of 0
                // shows that deleting the rule also removed all its detail rows.
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT (SELECT COUNT(*) FROM NAMSYSMBLCONDITIONS) + (SELECT COUNT(*) FROM NAMSYSMBLACTIONS) + (SELECT COUNT(*) FROM NAMSYSMBLACTIONPARAMS)")));
                // A second delete of an already removed rule throws instead of being ignored.
                Assert.Throws<InvalidOperationException>(() => rules.DeleteRules(1));
            }
        }

        [Fact]
        public void GetRulesListsRulesOfAnyOrSomeModulesNewestFirst()
        {
            using (var db = new TestDatabase(Seed))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                // The order follows DATECREATED descending: March, February, January. Rule 4 is
                // newer than all of them but is left out for its -1 status.
                Assert.Equal(new[] { 3, 2, 1 }, rules.GetRules().Select(r => r.Id));
                // The module list keeps its stray spaces and holds the non-numeric entry "x". Both
                // are tolerated, and only modules 24 and 5 take effect.
                var some = rules.GetRules(" 24, x,5 ");
                // Close (module 5, March) comes before Escalate (module 24, January). Notify is on
                // module 27, and Hidden is on module 24 but has a negative status.
                Assert.Equal(new[] { "Close", "Escalate" }, some.Select(r => r.Name));
                Assert.Equal(new[] { 1, 1 }, some.Select(r => r.Status));
                Assert.Equal(new DateTime(2024, 3, 1), some[0].DateCreated);
            }
        }

        [Fact]
        public void GetBusinessRuleReadsConditionsAndActionsOnlyWhenAsked()
        {
            using (var db = new TestDatabase(Seed))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                var plain = rules.GetBusinessRule(1);
                Assert.Equal("Escalate", plain.Name);
                // Without the second argument the collections come back empty rather than null.
                Assert.Empty(plain.Conditions);
                Assert.Empty(plain.Actions);

                var rule = rules.GetBusinessRule(1, true);
                // Conditions come back in ORDINAL order. Each one is flattened as operand1 text,
                // comparison code, operand2 text and logical code, so the first seeded row gives
                // "{TR,Priority} 0 1 1".
                Assert.Equal(new[] { "{TR,Priority} 0 1 1", "{TR,Status} 1 Closed 0" }, rule.Conditions.Select(c =>
                    ((IMBLExpression)c.Operand1).Value + " " + c.ComparisonOp + " " + ((IMBLExpression)c.Operand2).Value + " " + c.LogicalOp));
                var set = rule.Actions[0];
                // Module 5 is returned with the name "Location", ENABLED 1 maps to true, and the
                // omitted NOTIFICATIONFOR column maps to null.
                Assert.Equal(new object[] { 1, "SetField", 5, "Location", true, null }, new object[] { set.ActionSeq, set.Method, set.ModuleId, set.ModuleName, set.Enabled, set.NotificationFor });
                // Only the parameters with ACTIONORDINAL 0 belong to the first action, and they
                // keep their insertion order: Field, then Value.
                Assert.Equal("Field=NAME;Value=Escalated", string.Join(";", set.Parameters.Select(p => p.Key + "=" + p.Value)));
                // ENABLED 0 maps to false, and Parameters can be indexed by the parameter name.
                Assert.Equal(new object[] { 2, false, "Requestor", "Escalated" }, new object[] { rule.Actions[1].ActionSeq, rule.Actions[1].Enabled, rule.Actions[1].NotificationFor, rule.Actions[1].Parameters["Subject"] });
            }
        }

        [Fact]
        public void CopyRuleWritesAnEnabledCopyUnderTheNewName()
        {
            using (var db = new TestDatabase(Seed))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                // CopyRule reports success with an empty string and failure with a message, rather
                // than by throwing.
                Assert.Equal("", rules.CopyRule("Escalate again", 1));
                var copy = rules.GetRules().First();
                // The copy takes sequence 5, one past the hidden rule 4, and being newest it heads
                // GetRules.
                Assert.Equal(new object[] { 5, "Escalate again", 24, "ML_Update", 1 }, new object[] { copy.Id, copy.Name, copy.ModuleId, copy.Method, copy.Status });
                // The deferral and repeat columns are checked with SQL because the rule list does
                // not expose them. The copy carries over rule 1's 1, 3 and 3600.
                Assert.Equal("1 3 3600", string.Join(" ", (new[] { "RUNDEFERRED", "REPEATTIMES", "REPEATINTERVAL" }).Select(c => db.Scalar("SELECT " + c + " FROM NAMSYSMBLRULES WHERE SEQUENCE = 5"))));

                var source = rules.GetBusinessRule(1, true);
                copy = rules.GetBusinessRule(5, true);
                Assert.Equal(source.Conditions.Select(c => ((IMBLExpression)c.Operand1).Value + c.ComparisonOp + ((IMBLExpression)c.Operand2).Value + c.LogicalOp),
                    copy.Conditions.Select(c => ((IMBLExpression)c.Operand1).Value + c.ComparisonOp + ((IMBLExpression)c.Operand2).Value + c.LogicalOp));
                // The seeded actions have modules 5 and 24, but the copy's actions read back as 5
                // and 50.
                Assert.Equal(new[] { 5, 50 }, copy.Actions.Select(a => a.ModuleId));
                Assert.Equal(source.Actions.Select(a => a.Method + a.Enabled + a.ActionSeq + a.NotificationFor + string.Join(",", a.Parameters)),
                    copy.Actions.Select(a => a.Method + a.Enabled + a.ActionSeq + a.NotificationFor + string.Join(",", a.Parameters)));

                // "notify" is rejected because of the existing "Notify", so the name check ignores
                // case.
                Assert.Contains("already exists", rules.CopyRule("notify", 1));
                Assert.NotEqual("", rules.CopyRule(" ", 1));
                Assert.NotEqual("", rules.CopyRule("Other", 42));
                // Three rules were visible before the copies (3, 2, 1). The one good copy makes
                // four, so the three failed calls wrote nothing.
                Assert.Equal(4, rules.GetRules().Count);
            }
        }

        [Fact]
        public void GetJobQueuesReportsJobsPastTheRetryLimitAsSuspended()
        {
            using (var db = new TestDatabase(Seed + Jobs))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                // Sorted by JobSeq because the test does not rely on the order GetJobQueues
                // returns.
                var jobs = rules.GetJobQueues().OrderBy(j => j.JobSeq).ToList();
                // Job 1 is stored with SUSPENDED 3 but has RETRIES 3, which reaches
                // namMBLJobRetryMax 3, so it is reported as 1. Job 2 has 2 retries and keeps 3.
                // Job 3 stays executing (2), and job 4 stays 0.
                Assert.Equal(new[] { 1, 3, 2, 0 }, jobs.Select(j => j.Suspended));
                var first = jobs[0];
                // Names are resolved through joins: the module from SMSYSTABLES VIEWNAME, the work
                // schedule from HOLIDAYSET and the rule name from the rule. Action is the job's
                // METHOD column.
                Assert.Equal(new object[] { "Incidents", 2, "Office hours", "Escalate", new DateTime(2030, 1, 1, 8, 0, 0), 100, 3, 1, 5 },
                    new object[] { first.ModuleName, first.Action, first.WorkSchedule, first.RuleName, first.NextTime, first.SeqEntity, first.Retries, first.RuleId, first.Repeat });
                // Job 4 has no module or schedule and points at rule 9, which does not exist, so
                // those names come back empty and the null REPEAT comes back as 0.
                Assert.Equal(new object[] { "", "", "", 0 }, new object[] { jobs[3].ModuleName, jobs[3].WorkSchedule, jobs[3].RuleName, jobs[3].Repeat });
            }
        }

        [Fact]
        public void ARulesJobQueueRowIsSavedReadAndDeleted()
        {
            using (var db = new TestDatabase(Seed))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                var saved = rules.PersistBusinessRuleJobQueue(new BusinessRuleJobQueue { RuleId = 3, SeqEntity = 7, Action = 1, NextTime = new DateTime(2030, 5, 1, 9, 30, 0), Repeat = 2 });
                // The queue starts empty, so the first saved row gets sequence 1.
                Assert.Equal(1, saved.Id);
                // The lookup is by rule id (3), not by job sequence. Suspended defaults to 0
                // because it was never set.
                var read = rules.GetBusinessRuleJobQueue(3);
                Assert.Equal(new object[] { 1, 7, 1, new DateTime(2030, 5, 1, 9, 30, 0), 2, 0 }, new object[] { read.Sequence, read.SeqEntity, read.Action, read.NextTime, read.Repeat, read.Suspended });
                // Rule 1 exists but has no job, so the result is null rather than an empty object.
                Assert.Null(rules.GetBusinessRuleJobQueue(1));

                rules.DeleteBusinessRuleJobQueue(3);
                Assert.Null(rules.GetBusinessRuleJobQueue(3));
            }
        }

        [Fact]
        public void ToggleJobStateLeavesExecutingJobsAlone()
        {
            using (var db = new TestDatabase(Seed + Jobs))
            using (var rules = new BLL.Rules.Rules(db.Login()))
            {
                // SQLite-style || concatenation returns one "SUSPENDED RETRIES" string per job,
                // such as "2 0".
                Func<int, string> row = id => Convert.ToString(db.Scalar("SELECT SUSPENDED || ' ' || RETRIES FROM NAMSYSJOBQUEUE WHERE SEQUENCE = " + id));
                var ids = new List<int> { 3, 4 };
                rules.ToggleJobState(ids, 1);
                // ToggleJobState removes executing job 3 from the caller's list, so the list
                // passed in is changed by the call.
                Assert.Equal(new[] { 4 }, ids);
                // Job 3 keeps its executing state. Job 4 is set to 1 and keeps its single retry.
                Assert.Equal(new[] { "2 0", "1 1" }, new[] { row(3), row(4) });

                rules.ToggleJobState(new List<int> { 1, 4 }, 2);
                // State 2 clears both columns: job 1 goes from "3 3" and job 4 from "1 1" to "0
                // 0".
                Assert.Equal(new[] { "0 0", "0 0" }, new[] { row(1), row(4) });

                rules.ToggleJobState(new List<int> { 2 }, 4);
                // State 4 clears the suspension but keeps the 2 retries.
                Assert.Equal("0 2", row(2));
                // Job 2 was due on 2030-01-02. Its NEXTTIME is now earlier than 2030-01-01, so
                // state 4 also moves the run time forward.
                Assert.True(DateTime.Parse(Convert.ToString(db.Scalar("SELECT NEXTTIME FROM NAMSYSJOBQUEUE WHERE SEQUENCE = 2"))) < new DateTime(2030, 1, 1));

                rules.ToggleJobState(new List<int> { 2, 3 }, 3);
                rules.ToggleJobState(new List<int> { 4 }, 9);
                // State 3 removed job 2 but left executing job 3. State 9 changed nothing, so job
                // 4 is still there.
                Assert.Equal(new[] { 1, 3, 4 }, rules.GetJobQueues().Select(j => j.JobSeq).OrderBy(i => i));
            }
        }
    }
}
