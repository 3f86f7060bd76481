/*
 * Loads and saves business rules across four tables through DBManager, opening a new connection
 * for every operation from the string that Init takes from a MerlinConnection. Init must run
 * before any database call, because the connection string stays null until then. Read resets the
 * object and refills it: first the rule row, then the conditions in ordinal order, then the
 * actions in ordinal order with their parameters keyed by action ordinal. Write checks the name
 * and inserts or updates the rule row. For an existing rule it then deletes and rewrites every
 * detail row, so ordinals always run densely from 0. Delete removes the details first and the rule
 * row last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NAMDATALib;
using NAMMBLPARAMSLib;
using NAMMETADATALib;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace NAMMBLLib
{
    /// <summary>
    /// A business rule: when a record of Module is saved by Method (ML_Create, ML_Update,
    /// ML_Delete) and its Conditions hold, the Actions run, at once or deferred by the clock.
    /// </summary>
    public interface IMBLBusinessLogic
    {
        /// <summary>
        /// Supplies the connection; it must be called before ToggleEnabled, Read, Write or Delete.
        /// </summary>
        void Init(MBLParams objParams);
        int Sequence { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        int Module { get; set; }
        string Method { get; set; }
        bool IsSubjectToClock { get; set; }
        bool RunDeferred { get; set; }
        bool RunImmediately { get; set; }
        int WorkSchedule { get; set; }
        int TimeZone { get; set; }
        int RepeatTimes { get; set; }
        int Interval { get; set; }
        int DateTimeOffset { get; set; }
        DateTime? DateTime { get; set; }
        int EditType { get; set; }

        /// <summary>
        /// The conditions (an IMBLConditions).
        /// </summary>
        object Conditions { get; }

        /// <summary>
        /// The actions (an IMBLActions).
        /// </summary>
        object Actions { get; }

        /// <summary>
        /// Enables or disables the stored rule with this Sequence.
        /// </summary>
        void ToggleEnabled(bool enabled);

        /// <summary>
        /// Clears the object for another rule.
        /// </summary>
        void Reset();

        /// <summary>
        /// Loads the stored rule; throws when there is none.
        /// </summary>
        void Read(int sequence);

        /// <summary>
        /// Saves the rule with its conditions and actions: a Sequence of 0 adds a new, enabled rule
        /// and sets Sequence. The name must be given and not be another rule's.
        /// </summary>
        void Write();

        /// <summary>
        /// Deletes the stored rule with this Sequence, with its conditions and actions.
        /// </summary>
        void Delete();
    }

    /// <summary>
    /// Adds no members; MBLBusinessLogicClass implements this interface.
    /// </summary>
    public interface MBLBusinessLogic : IMBLBusinessLogic
    {
    }

    /// <summary>
    /// A rule stored in NAMSYSMBLRULES, its conditions in NAMSYSMBLCONDITIONS and its actions in
    /// NAMSYSMBLACTIONS with their parameters in NAMSYSMBLACTIONPARAMS.
    /// </summary>
    public class MBLBusinessLogicClass : MBLBusinessLogic
    {
        /// <summary>
        /// The order of these columns matches the values array in Write and the indexes 0–13 in
        /// Read. The same string is split on ", " to name the parameters, so a new column needs a
        /// value at the same position in both places.
        /// </summary>
        private const string Columns = "NAME, DESCRIPTION, MODULE, METHOD, ISSUBJECTTOCLOCK, RUNDEFERRED, RUNIMMEDIATELY, WORKSCHEDULE, TIMEZONE, REPEATTIMES, REPEATINTERVAL, DATETIMEOFFSET, STARTDATE, EDITTYPE";
        /// <summary>
        /// STATUS values, written by ToggleEnabled and by Write when it adds a rule.
        /// </summary>
        private const int Enabled = 1;
        private const int Disabled = 0;

        /// <summary>
        /// Set only by Init.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Calling Reset here means Conditions and Actions are never null and RunImmediately starts
        /// out true.
        /// </summary>
        public MBLBusinessLogicClass()
        {
            this.Reset();
        }

        public void Init(MBLParams objParams)
        {
            this.connectionString = ((MerlinConnection)objParams.Conns).ConnectionString;
        }

        public int Sequence { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Module { get; set; }
        public string Method { get; set; }
        public bool IsSubjectToClock { get; set; }
        public bool RunDeferred { get; set; }
        public bool RunImmediately { get; set; }
        public int WorkSchedule { get; set; }
        public int TimeZone { get; set; }
        public int RepeatTimes { get; set; }
        public int Interval { get; set; }
        public int DateTimeOffset { get; set; }
        public DateTime? DateTime { get; set; }
        public int EditType { get; set; }
        public object Conditions { get; private set; }
        public object Actions { get; private set; }

        /// <summary>
        /// Acts on the current Sequence. Write numbers rules from 1, so with Sequence 0 this
        /// updates none of the rules Write created.
        /// </summary>
        public void ToggleEnabled(bool enabled)
        {
            using (var db = new DBManager(this.connectionString))
                db.ExecuteNonQuery("UPDATE NAMSYSMBLRULES SET STATUS = ?STATUS WHERE SEQUENCE = ?SEQUENCE",
                    new Dictionary<string, object> { { "STATUS", enabled ? Enabled : Disabled }, { "SEQUENCE", this.Sequence } });
        }

        /// <summary>
        /// New condition and action collections are assigned rather than the old ones cleared, so a
        /// reference taken earlier keeps its old contents.
        /// </summary>
        public void Reset()
        {
            this.Sequence = 0;
            this.Name = this.Description = this.Method = null;
            this.Module = this.WorkSchedule = this.TimeZone = this.RepeatTimes = this.Interval = this.DateTimeOffset = this.EditType = 0;
            this.IsSubjectToClock = this.RunDeferred = false;
            this.RunImmediately = true;
            this.DateTime = null;
            this.Conditions = new MBLConditionsClass();
            this.Actions = new MBLActionsClass();
        }

        public void Read(int sequence)
        {
            // Read appends to Conditions and Actions, so without this reset a second Read would
            // add to the first rule's items.
            this.Reset();
            // One key dictionary serves every query here; ORDINAL is added to it later for the
            // parameter query.
            var key = new Dictionary<string, object> { { "RULESEQ", sequence } };
            using (var db = new DBManager(this.connectionString))
            {
                var found = false;
                Query(db, "SELECT " + Columns + " FROM NAMSYSMBLRULES WHERE SEQUENCE = ?RULESEQ", key, row =>
                {
                    found = true;
                    this.Name = Text(row, 0);
                    this.Description = Text(row, 1);
                    this.Module = Number(row, 2);
                    this.Method = Text(row, 3);
                    this.IsSubjectToClock = Number(row, 4) != 0;
                    this.RunDeferred = Number(row, 5) != 0;
                    this.RunImmediately = Number(row, 6) != 0;
                    this.WorkSchedule = Number(row, 7);
                    this.TimeZone = Number(row, 8);
                    this.RepeatTimes = Number(row, 9);
                    this.Interval = Number(row, 10);
                    this.DateTimeOffset = Number(row, 11);
                    this.DateTime = row.IsDBNull(12) ? (DateTime?)null : row.GetDateTime(12);
                    this.EditType = Number(row, 13);
                });
                // The found flag is the only sign that the rule row exists, since the callback
                // runs once per row.
                if (!found)
                    throw new InvalidOperationException(string.Format("There is no business rule {0}.", sequence));
                // Sequence is set only after the row is found, so a failed Read leaves it at 0
                // from Reset.
                this.Sequence = sequence;

                var conditions = (IMBLConditions)this.Conditions;
                // Only each operand's text Value is stored, so a loaded expression has nothing set
                // but Value.
                Query(db, "SELECT LOGICALOP, OPERAND1, COMPARISONOP, OPERAND2 FROM NAMSYSMBLCONDITIONS WHERE RULESEQ = ?RULESEQ ORDER BY ORDINAL", key, row =>
                    conditions.Add(new MBLConditionClass
                    {
                        LogicalOp = Number(row, 0),
                        Operand1 = new MBLExpressionClass { Value = Text(row, 1) },
                        ComparisonOp = Number(row, 2),
                        Operand2 = new MBLExpressionClass { Value = Text(row, 3) }
                    }));

                // The actions are gathered into a list first so that each one's parameter query
                // runs after the actions reader has been closed.
                var actions = new List<IMBLAction>();
                Query(db, "SELECT ACTION_SEQ, METHOD, MODULE, ENABLED, NOTIFICATIONFOR FROM NAMSYSMBLACTIONS WHERE RULESEQ = ?RULESEQ ORDER BY ORDINAL", key, row =>
                    actions.Add(new MBLActionClass { Action_Seq = Number(row, 0), Method = Text(row, 1), Module = Number(row, 2), Enabled = Number(row, 3) != 0, NotificationFor = Text(row, 4) }));
                for (var i = 0; i < actions.Count; i++)
                {
                    var parameters = (IMData)actions[i].Params;
                    // Parameter rows are matched by position. Write numbers actions 0, 1, 2… in
                    // collection order, so the i-th action read by ORDINAL is the one stored with
                    // ACTIONORDINAL i.
                    key["ORDINAL"] = i;
                    Query(db, "SELECT NAME, VALUE FROM NAMSYSMBLACTIONPARAMS WHERE RULESEQ = ?RULESEQ AND ACTIONORDINAL = ?ORDINAL ORDER BY NAME", key, row =>
                        parameters[Text(row, 0)] = Text(row, 1));
                    ((IMBLActions)this.Actions).Add(actions[i]);
                }
            }
        }

        public void Write()
        {
            using (var db = new DBManager(this.connectionString))
            {
                // With Sequence 0 the duplicate check counts every rule of this name. For an
                // existing rule it leaves out the rule itself, so saving a rule under its own name
                // passes.
                var key = new Dictionary<string, object> { { "NAME", this.Name }, { "SEQUENCE", this.Sequence } };
                if (string.IsNullOrWhiteSpace(this.Name))
                    throw new ArgumentException("A business rule needs a name.");
                if (Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM NAMSYSMBLRULES WHERE NAME = ?NAME AND SEQUENCE <> ?SEQUENCE", key)) > 0)
                    throw new ArgumentException(string.Format("A business rule named '{0}' already exists.", this.Name));

                // The values follow the order of Columns. Booleans become 1 or 0, and a null
                // DateTime is passed through as null.
                var values = new object[] { this.Name, this.Description, this.Module, this.Method, this.IsSubjectToClock ? 1 : 0, this.RunDeferred ? 1 : 0,
                    this.RunImmediately ? 1 : 0, this.WorkSchedule, this.TimeZone, this.RepeatTimes, this.Interval, this.DateTimeOffset, this.DateTime, this.EditType };
                // Splitting gives the 14 names used both as columns and as parameter names. For
                // example, "NAME, DESCRIPTION" gives NAME and DESCRIPTION, bound as ?NAME and
                // ?DESCRIPTION.
                var names = Columns.Split(new[] { ", " }, StringSplitOptions.None);
                var parameters = new Dictionary<string, object>();
                for (var i = 0; i < names.Length; i++)
                    parameters[names[i]] = values[i];

                if (this.Sequence == 0)
                {
                    // The next sequence is MAX + 1, or 1 on an empty table. It is set before the
                    // insert so the detail rows below carry it.
                    this.Sequence = Convert.ToInt32(db.ExecuteScalar("SELECT COALESCE(MAX(SEQUENCE), 0) + 1 FROM NAMSYSMBLRULES"));
                    parameters["SEQUENCE"] = this.Sequence;
                    parameters["STATUS"] = Enabled;
                    parameters["DATECREATED"] = System.DateTime.UtcNow;
                    // The leading "?" plus the join on ", ?" turns the names A and B into "?A,
                    // ?B".
                    db.ExecuteNonQuery(string.Format("INSERT INTO NAMSYSMBLRULES (SEQUENCE, STATUS, DATECREATED, {0}) VALUES (?SEQUENCE, ?STATUS, ?DATECREATED, ?{1})",
                        Columns, string.Join(", ?", names)), parameters);
                }
                else
                {
                    parameters["SEQUENCE"] = this.Sequence;
                    // Each column is set to its same-named parameter, as in "NAME = ?NAME". STATUS
                    // and DATECREATED are not in the list, so an update keeps the rule's enabled
                    // state and creation date.
                    db.ExecuteNonQuery(string.Format("UPDATE NAMSYSMBLRULES SET {0} WHERE SEQUENCE = ?SEQUENCE",
                        string.Join(", ", Array.ConvertAll(names, n => n + " = ?" + n))), parameters);
                    // All old details are removed and the current ones inserted again, so dropped
                    // items disappear and ordinals restart at 0.
                    this.DeleteDetails(db);
                }

                var conditions = (IMBLConditions)this.Conditions;
                for (var i = 0; i < conditions.Count; i++)
                {
                    var condition = (IMBLCondition)conditions[i];
                    db.ExecuteNonQuery("INSERT INTO NAMSYSMBLCONDITIONS (RULESEQ, ORDINAL, LOGICALOP, OPERAND1, COMPARISONOP, OPERAND2) VALUES (?RULESEQ, ?ORDINAL, ?LOGICALOP, ?OPERAND1, ?COMPARISONOP, ?OPERAND2)",
                        new Dictionary<string, object>
                        {
                            { "RULESEQ", this.Sequence }, { "ORDINAL", i }, { "LOGICALOP", condition.LogicalOp }, { "COMPARISONOP", condition.ComparisonOp },
                            { "OPERAND1", ((IMBLExpression)condition.Operand1)?.Value }, { "OPERAND2", ((IMBLExpression)condition.Operand2)?.Value }
                        });
                }

                var actions = (IMBLActions)this.Actions;
                for (var i = 0; i < actions.Count; i++)
                {
                    var action = (IMBLAction)actions[i];
                    // Module may be an IMModule, whose Sequence is stored, or a value convertible
                    // to int; null stores 0.
                    var module = action.Module is IMModule m ? m.Sequence : Convert.ToInt32(action.Module ?? 0);
                    db.ExecuteNonQuery("INSERT INTO NAMSYSMBLACTIONS (RULESEQ, ORDINAL, ACTION_SEQ, METHOD, MODULE, ENABLED, NOTIFICATIONFOR) VALUES (?RULESEQ, ?ORDINAL, ?ACTION_SEQ, ?METHOD, ?MODULE, ?ENABLED, ?NOTIFICATIONFOR)",
                        new Dictionary<string, object>
                        {
                            { "RULESEQ", this.Sequence }, { "ORDINAL", i }, { "ACTION_SEQ", action.Action_Seq }, { "METHOD", action.Method },
                            { "MODULE", module }, { "ENABLED", action.Enabled ? 1 : 0 }, { "NOTIFICATIONFOR", action.NotificationFor?.ToString() }
                        });
                    var data = (IMData)action.Params;
                    // An action with null Params gets no parameter rows. Values are stored as
                    // strings, so Read returns every parameter as a string.
                    for (var j = 0; data != null && j < data.Count; j++)
                        db.ExecuteNonQuery("INSERT INTO NAMSYSMBLACTIONPARAMS (RULESEQ, ACTIONORDINAL, NAME, VALUE) VALUES (?RULESEQ, ?ORDINAL, ?NAME, ?VALUE)",
                            new Dictionary<string, object> { { "RULESEQ", this.Sequence }, { "ORDINAL", i }, { "NAME", data.get_Name(j) }, { "VALUE", Convert.ToString(data[data.get_Name(j)]) } });
                }
            }
        }

        /// <summary>
        /// Works from the current Sequence and does not Reset the object afterwards.
        /// </summary>
        public void Delete()
        {
            using (var db = new DBManager(this.connectionString))
            {
                this.DeleteDetails(db);
                db.ExecuteNonQuery("DELETE FROM NAMSYSMBLRULES WHERE SEQUENCE = ?RULESEQ", new Dictionary<string, object> { { "RULESEQ", this.Sequence } });
            }
        }

        private void DeleteDetails(DBManager db)
        {
            var key = new Dictionary<string, object> { { "RULESEQ", this.Sequence } };
            // Parameter rows are keyed only by RULESEQ here, so the parameters of every action go
            // together.
            foreach (var table in new[] { "NAMSYSMBLCONDITIONS", "NAMSYSMBLACTIONS", "NAMSYSMBLACTIONPARAMS" })
                db.ExecuteNonQuery("DELETE FROM " + table + " WHERE RULESEQ = ?RULESEQ", key);
        }

        /// <summary>
        /// The reader is disposed when the loop ends, even if the callback throws.
        /// </summary>
        private static void Query(DBManager db, string sql, IDictionary<string, object> parameters, Action<IDataRecord> onRow)
        {
            using (var reader = db.ExecuteReader(sql, parameters))
            {
                while (reader.Read())
                    onRow(reader);
            }
        }

        /// <summary>
        /// A NULL column reads as null text.
        /// </summary>
        private static string Text(IDataRecord row, int i) => row.IsDBNull(i) ? null : Convert.ToString(row.GetValue(i));

        /// <summary>
        /// A NULL column reads as 0, so a NULL flag column reads as false.
        /// </summary>
        private static int Number(IDataRecord row, int i) => row.IsDBNull(i) ? 0 : Convert.ToInt32(row.GetValue(i));
    }
}
