/*
 * Manages business rules and their scheduled jobs. Rule changes go through the COM business-logic
 * object: it is initialised with MBLParams carrying the application's connection, then loaded or
 * given a Sequence before it is changed. After each change, the ruleseq entry and the syspropseq=0
 * entry are synced through MetaData. Reads of rules and job rows go through DataAccess with
 * filters built from the module's field names. Job state changes go to the COM queue manager, and
 * jobs that are running are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using NAMDATALib;
using NAMMBLLib;
using NAMMBLPARAMSLib;
using NAMMETADATALib;
using NAMQUEUEMGRLib;
using TrackIt.Core.DAL.BOM.Rules;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Rules
{
    public partial class Rules : Component
    {
        public const string MethodCreate = "ML_Create";
        public const string MethodUpdate = "ML_Update";
        public const string MethodDelete = "ML_Delete";

        public Rules(ApplicationContext applicationContext)
            : base(applicationContext) { }

        /// <summary>
        /// Enables or disables every listed rule: Convert.ToBoolean turns 0 into false and any
        /// other value into true.
        /// </summary>
        public void ToggleRulesState(IList<int> ids, int state)
        {
            // One initialised business-logic object is reused for all ids; only its Sequence
            // changes from one id to the next.
            MBLParams objParams = new MBLParamsClass { Conns = ApplicationContext.MerlinConnection };
            IMBLBusinessLogic businessLogic = new MBLBusinessLogicClass();
            businessLogic.Init(objParams);

            foreach (int id in ids)
            {
                // Sequence must be set before ToggleEnabled so the toggle acts on this id, and the
                // per-rule sync then reads the same Sequence back.
                businessLogic.Sequence = id;
                businessLogic.ToggleEnabled(Convert.ToBoolean(state));
                ApplicationContext.MetaData.SyncChanges("101", "100", "ruleseq=" + businessLogic.Sequence);
            }

            // The system-property sync runs once after the loop; it still runs when ids is empty.
            ApplicationContext.MetaData.SyncChanges("1", "10", "syspropseq=0");
        }

        public void DeleteRules(int id)
        {
            MBLParams objParams = new MBLParamsClass { Conns = ApplicationContext.MerlinConnection };
            IMBLBusinessLogic businessLogic = new MBLBusinessLogicClass();
            businessLogic.Init(objParams);
            // Reset clears the reused object's state before Read loads the rule with this id, so
            // Delete acts on that rule.
            businessLogic.Reset();
            businessLogic.Read(id);

            businessLogic.Delete();

            // Sequence is read after Delete, so the sync uses whatever value the object keeps once
            // the rule is deleted.
            ApplicationContext.MetaData.SyncChanges("102", "100", "ruleseq=" + businessLogic.Sequence);
            ApplicationContext.MetaData.SyncChanges("1", "10", "syspropseq=0");
        }

		/// <summary>
		/// Gets the rules.
		/// </summary>
		/// <param name="moduleIds">Ids of modules for which Rules should be obtained.</param>
		/// <returns>List of <see cref="BusinessRule"/>s for provided modules. If no modules were provided - returns all the rules in system.
		/// </returns>
		public List<BusinessRule> GetRules(string moduleIds = "")
		{
		    // The filter uses the column names that the BusinessRule field metadata reports, so it
		    // follows the module's own naming.
		    string statusField = GetModuleField<BusinessRule>((int)BusinessRule.Fields.Status).name;
		    string dateCreatedField = GetModuleField<BusinessRule>((int)BusinessRule.Fields.DateCreated).name;

		    // The base filter keeps rules whose status is 0 or more; a module filter is ANDed onto
		    // it only when moduleIds is non-empty.
		    string filter = string.Format(GreaterEqualFilterFormat, statusField, 0);
		    if (!string.IsNullOrEmpty(moduleIds))
		    {
		        string moduleIdField = GetModuleField<BusinessRule>((int)BusinessRule.Fields.ModuleId).name;
		        // Each entry is trimmed, and any entry that is not an integer is dropped; for
		        // example, "3, x ,7" becomes "3,7". Only numbers therefore reach the IN clause.
		        string safeModuleIds = string.Join(",", moduleIds.Split(',').Select(id => id.Trim()).Where(id => { int value; return int.TryParse(id, out value); }));
		        filter = string.Format(AndFilterFormat, filter, string.Format(InFilterFormat, moduleIdField, safeModuleIds));
		    }
            // The ordering is appended after the whole filter, newest created rule first.
            filter += string.Format(OrderByFormatDescending, dateCreatedField);

            return DataAccess.RetrieveObjects<BusinessRule>(filter);
        }

        /// <summary>
        /// Loads the rule row by sequence; with loadDetails set, its conditions and actions are
        /// read through the COM rule object and added to the rule's lists.
        /// </summary>
        public BusinessRule GetBusinessRule(int ruleSeq, bool loadDetails = false, DataAccess.RetrieveContext retrieveContext = null)
        {
            string filter = string.Format(MatchBySequenceFilterFormat, ruleSeq);
            BusinessRule rule = DataAccess.RetrieveObject<BusinessRule>(filter, retrieveContext);

            if (loadDetails)
            {
                MBLBusinessLogic objRules = new MBLBusinessLogicClass();
                MBLConditions objConditions = null;
                MBLActions objActions = null;

                try
                {
                    var objParams = new MBLParamsClass();
                    objParams.Conns = ApplicationContext.MerlinConnection;

                    objRules.Init(objParams);

                    objRules.Read(ruleSeq);

                    objConditions = (MBLConditions)objRules.Conditions;
                    objActions = (MBLActions)objRules.Actions;

                    // Conditions are added as the COM condition objects themselves, while each
                    // action is passed through ConvertAction first.
                    for (int i = 0; i < objConditions.Count; i++)
                    {
                        rule.Conditions.Add((IMBLCondition)objConditions[i]);
                    }

                    for (int i = 0; i < objActions.Count; i++)
                    {
                        IMBLAction action = (IMBLAction)objActions[i];
                        rule.Actions.Add(ConvertAction(action));
                    }
                }
                finally
                {
                    // The finally block releases the COM collections and the rule object even when
                    // reading throws. Its null checks cover a failure before the collections were
                    // fetched.
                    if (objConditions != null && Marshal.IsComObject(objConditions)) Marshal.ReleaseComObject(objConditions);
                    if (objActions != null && Marshal.IsComObject(objActions)) Marshal.ReleaseComObject(objActions);
                    if (Marshal.IsComObject(objRules)) Marshal.ReleaseComObject(objRules);
                }
            }

            return rule;
        }
        /// <summary>
        /// Turns a count of seconds into hh:mm:ss, and returns null when the text is not an
        /// integer. For example, "3725" gives 1 h 2 min 5 s, so the result is "01:02:05". Only the
        /// Hours part is shown, so 90000 seconds (1 day 1 h) gives "01:00:00".
        /// </summary>
        private static string TryConvertDuration(string secs)
        {
            string result = null;
            try
            {
                int ss;
                if (Int32.TryParse(secs, out ss))
                {
                    TimeSpan time = TimeSpan.FromSeconds(ss);

                    result = String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
                }
            }
            catch (Exception)
            {}
            return result;
        }
        /// <summary>
        /// Copies a rule into a new rule named newRuleName. It returns an empty string on success
        /// or the exception message on any failure; nothing is thrown to the caller.
        /// </summary>
        public string CopyRule(string newRuleName, int copyFomRuleSeq)
        {
            string retResult = "";
            try
            {
                IMBLBusinessLogic bl = new MBLBusinessLogicClass();
                IMBLActions actions = new MBLActionsClass();
                MBLConditionsClass conds = new MBLConditionsClass();

                MBLParams objParams = new MBLParamsClass { Conns = ApplicationContext.MerlinConnection };

                bl.Init(objParams);
                actions.Init(objParams);
                conds.Init(objParams);

                // blSource holds the source rule, and bl is filled from it and written as the copy.
                IMBLBusinessLogic blSource = new MBLBusinessLogicClass();
                blSource.Init(objParams);//this object should be initialized before Read() method can be called
                blSource.Read(copyFomRuleSeq);

                // Description, module and method are copied straight from the source rule; the
                // name is set last, just before Write.
                bl.Description = blSource.Description;
                bl.Module = blSource.Module;
                bl.Method = blSource.Method;

                #region Set conditions collection

                IMBLConditions imbConds = (IMBLConditions)blSource.Conditions;

                for (int i = 0; i < imbConds.Count; i++)
                {
                    IMBLCondition imbCond = (IMBLCondition)imbConds[i];

                    IMBLExpression op1 = (IMBLExpression)imbCond.Operand1;
                    IMBLExpression op2 = (IMBLExpression)imbCond.Operand2;

                    IMBLCondition condNew = new MBLConditionClass();
                    IMBLExpression op1New = new MBLExpressionClass();
                    IMBLExpression op2New = new MBLExpressionClass();

                    condNew.Init(objParams);
                    op1New.Init(objParams);
                    op2New.Init(objParams);

                    // The new operands take the source's values, so the copy holds objects of its
                    // own rather than the source condition and its operands.
                    op1New.Value = op1.Value;
                    op2New.Value = op2.Value;

                    condNew.Operand1 = op1New;
                    condNew.Operand2 = op2New;

                    condNew.LogicalOp = imbCond.LogicalOp;
                    condNew.ComparisonOp = imbCond.ComparisonOp;

                    ((IMBLConditions)bl.Conditions).Add(condNew);
                }

                #endregion

                #region Set action collection

                IMBLActions imbActs = (IMBLActions)blSource.Actions;

                for (int i = 0; i < imbActs.Count; i++)
                {
                    IMBLAction actNew = new MBLActionClass();
                    actNew.Init(objParams);

                    IMBLAction act = (IMBLAction)imbActs[i];
                    actNew.Method = act.Method;
                    // When the source action has no NotificationFor, the new action keeps the
                    // source module. Otherwise GetActionModule copies NotificationFor onto the new
                    // action and returns the module with sequence 50.
                    actNew.Module = act.NotificationFor == null ? act.Module : GetActionModule(act, actNew);
                    actNew.Enabled = act.Enabled;
                    actNew.Action_Seq = act.Action_Seq;

                    #region Set action parameters

                    // The new parameter set is filled entry by entry, copying each value by name
                    // from the source, so the copy gets its own MData object.
                    IMData imD = new NAMDATALib.MData();

                    IMData imData = (IMData)act.Params;
                    for (int j = 0; j < imData.Count; j++)
                    {
                        imD[imData.get_Name(j)] = imData[imData.get_Name(j)];
                    }

                    actNew.Params = imD;
                    #endregion

                    ((IMBLActions)bl.Actions).Add(actNew);
                }

                #endregion

                bl.IsSubjectToClock = blSource.IsSubjectToClock;
                bl.RunDeferred = blSource.RunDeferred;
                bl.RunImmediately = blSource.RunImmediately;

                bl.WorkSchedule = blSource.WorkSchedule;
                bl.TimeZone = blSource.TimeZone;
                bl.RepeatTimes = blSource.RepeatTimes;
                bl.Interval = blSource.Interval;

                bl.DateTimeOffset = blSource.DateTimeOffset;

                bl.DateTime = blSource.DateTime;

                bl.EditType = blSource.EditType;

                bl.Name = newRuleName;
                // Sequence is set to 0 before Write. The sync call after Write uses the Sequence
                // the object holds after writing.
                bl.Sequence = 0;
                bl.Write();

                ApplicationContext.MetaData.SyncChanges("100", "100", "ruleseq=" + bl.Sequence);
                ApplicationContext.MetaData.SyncChanges("1", "10", "syspropseq=0");
            }
            catch (Exception ex)
            {
                // Only the message is kept, so a failure part way through still shows up as a
                // non-empty return value.
                retResult = ex.Message;
            }

            return retResult;
        }

        /// <summary>
        /// Reads every job queue row, joined to its work schedule, time zone, rule and module view,
        /// into BusinessRuleJobQueue objects.
        /// </summary>
        public List<BusinessRuleJobQueue> GetJobQueues()
        {
            // SUSPENDED is reported as 1 when the row holds 3 and RETRIES has reached the
            // namMBLJobRetryMax system property; otherwise it is the stored value. The LEFT OUTER
            // JOINs keep jobs with no matching schedule, zone, rule or module.
            const string sqlQuery =
                "select J1.SEQUENCE, J1.SEQ_ENTITY,J1.METHOD,J1.OFFSET,J2.NAME WSNAME,J3.DESCRIPTION TIMEZONE,J1.REPEAT,J1.NEXTTIME,J4.SEQUENCE RULESEQ,J4.NAME RULENAME,J1.RETRIES,J5.VIEWNAME,J1.ISCLK_STOPPED,J1.SEQ_RULE, " +
                " CASE WHEN J1.SUSPENDED = 3 AND J1.RETRIES >= (SELECT value FROM NAMSYSPROPERTIES WHERE NAME = 'namMBLJobRetryMax') THEN 1 ELSE J1.SUSPENDED  END  AS SUSPENDED " +
                " from NAMSYSJOBQUEUE J1 " +
                "  LEFT OUTER JOIN HOLIDAYSET J2 ON J2.SEQUENCE=J1.WORK_SCHEDULE" +
                "  LEFT OUTER JOIN \"_SMDBA_\".\"_GMT_\" J3 ON J3.SEQUENCE=J1.TIME_ZONE" +
                "  LEFT OUTER JOIN NAMSYSMBLRULES J4 ON J4.SEQUENCE=J1.SEQ_RULE" +
                " LEFT OUTER JOIN SMSYSTABLES J5 ON J5.TBLSEQ=J1.MODULE";

            List<BusinessRuleJobQueue> result = new List<BusinessRuleJobQueue>();
            using (DataAccess dataAccess = new DataAccess(ApplicationContext))
            {
                dataAccess.ExecuteSqlQuery(ApplicationContext, sqlQuery, reader =>
                {
                    BusinessRuleJobQueue jobQueue = new BusinessRuleJobQueue
                    {
                        JobSeq = Convert.ToInt32(reader["SEQUENCE"]),
                        ModuleName = Convert.ToString(reader["VIEWNAME"]),
                        Action = Convert.ToInt32(reader["METHOD"]),
                        WorkSchedule = reader["WSNAME"].ToString(),
                        RuleName = reader["RULENAME"].ToString(),
                        NextTime = DateTime.Parse(reader["NEXTTIME"].ToString()),
                        SeqEntity = Convert.ToInt32(reader["SEQ_ENTITY"]),
                        Retries = Convert.ToInt32(reader["RETRIES"]),
                        Suspended = Convert.ToInt32(reader["SUSPENDED"]),
                        RuleId = Convert.ToInt32(reader["SEQ_RULE"])
                    };

                    // REPEAT may be a database null, which is mapped to 0; the other columns are
                    // converted directly.
                    jobQueue.Repeat = reader["REPEAT"].GetType().FullName == "System.DBNull" ? 0 : Convert.ToInt32(reader["REPEAT"]);

                    result.Add(jobQueue);
                    return false;
                }, true);
            }

            return result;
        }

        public BusinessRuleJobQueue GetBusinessRuleJobQueue(int businessRuleSequence, DataAccess.RetrieveContext context = null)
        {
            string columnname = GetModuleField<BusinessRuleJobQueue>((int)BusinessRuleJobQueue.Fields.SeqRule).name;
            // The column name is wrapped in double quotes; for example, rule 5 gives "colname" =
            // 5.
            string filter = string.Format(@"""{0}"" = {1}", columnname, businessRuleSequence);

            return DataAccess.RetrieveObject<BusinessRuleJobQueue>(filter, context);
        }

        /// <summary>
        /// Runs a queue action on the listed jobs. Mode 1 suspends them, 2 resumes them, 3 deletes
        /// them and 4 executes them; any other mode does nothing. Jobs that are running are removed
        /// from ids, so the caller's list is changed and must allow Remove.
        /// </summary>
        public void ToggleJobState(IList<int> ids, int mode)
        {
            var connection = ApplicationContext.MerlinConnection;
            string jobIds = string.Join(",", ids);
            var retriveDataJobs = DataAccess.RetrieveObjects<BusinessRuleJobQueue>(string.Format(InFilterFormat, "SEQUENCE", jobIds));
            foreach (var job in retriveDataJobs)
            {
                // A job whose state is Executing is dropped, so the queue manager never receives
                // it.
                if (job.Suspended == (int)BusinessRuleJobQueue.SuspensionState.Executing)
                {
                    ids.Remove(job.Sequence);
                }
            }

            jobIds = string.Join(",", ids);
            // When every id was dropped, the joined string is empty and the queue manager is never
            // created.
            if (jobIds != string.Empty)
            {

                IMQueueMgr queueMgr = new NAMQUEUEMGRLib.MQueueMgrClass();
                switch (mode)
                {
                    case 1:
                        queueMgr.Suspend(connection, jobIds);
                        break;
                    case 2:
                        queueMgr.Resume(connection, jobIds);
                        break;
                    case 3:
                        queueMgr.Delete(connection, jobIds);
                        break;
                    case 4:
                        queueMgr.Execute(connection, jobIds);
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes every job row whose rule column matches, using the same quoted-column filter as
        /// GetBusinessRuleJobQueue.
        /// </summary>
        public void DeleteBusinessRuleJobQueue(int businessRuleSequence)
        {
            string columnname = GetModuleField<BusinessRuleJobQueue>((int)BusinessRuleJobQueue.Fields.SeqRule).name;
            string filter = string.Format(@"""{0}"" = {1}", columnname, businessRuleSequence);
            DataAccess.DeleteObjects<BusinessRuleJobQueue>(filter);
        }

        /// <summary>
        /// Hands the job and the optional parameter and option sets straight to
        /// DataAccess.PersistObject and returns its result.
        /// </summary>
        public BusinessRuleJobQueue PersistBusinessRuleJobQueue(BusinessRuleJobQueue businessRuleJobQueue, MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(businessRuleJobQueue, vParams, vOptions);
        }

        private static string ReplaceStr(string sVal, string sOrig, string sWith)
        {
            return sVal.Replace(sOrig, sWith);
        }

        /// <summary>
        /// Changes newAction as a side effect by giving it the source's NotificationFor; the module
        /// returned is always the one with sequence 50.
        /// </summary>
        private IMModule GetActionModule(IMBLAction existingAction, IMBLAction newAction)
        {
            newAction.NotificationFor = existingAction.NotificationFor;
            return ApplicationContext.MetaData.Modules.GetModuleBySequence(50);
        }
    }
}
