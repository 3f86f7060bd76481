/*
 * Produces the value list for a popup sub-query column, chosen by the numeric view and column
 * sequence. FetchPopupColListData first normalises the where column or value by turning semicolons
 * into commas. It then builds SQL text itself, or delegates to the overload that takes a
 * GetFilterString, which may return finished text. GetCommaSeparatedResults runs any result that
 * contains a select and flattens its first column into a comma-separated literal list; any other
 * string is returned unchanged. The ApplicationContext given to the constructor supplies metadata,
 * connection settings and feature info to every step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.Popups
{
    internal partial class PopupSubQueryHelper
    {
        /// <summary>
        /// Keeps the context for later calls; no connection is opened until a select has to be run.
        /// </summary>
        public PopupSubQueryHelper(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }
        private ApplicationContext ApplicationContext { get; set; }


        /// <summary>
        /// The ref parameters come back to the caller already normalised, because
        /// ReplaceSubQryWhereColValues may rewrite either one. The result is either a
        /// comma-separated list of values or whatever text the delegated overload returns.
        /// </summary>
        public string FetchPopupColListData(int subQryViewName, int subQrySeqCol, ref string subQryWhereCol, ref string subQryWhereColVal, string subQryFunctionCall)
        {
            string strSqlCommand = string.Empty;

            if (subQryViewName == (int)PopupViewTables.Group)
            {
                // Group, Service and Staff ask for the semicolon rewrite, so a value such as "5;7"
                // becomes "5,7" before it is appended to the where clause.
                ReplaceSubQryWhereColValues(ref subQryWhereCol, ref subQryWhereColVal, true);
                switch (subQrySeqCol)
                {
                    case (int)PopupViewColumnsForGroup.GroupNamesForMember:
                        strSqlCommand += " select \"_GROUP_\" from \"_SMDBA_\".\"_GROUPDET_\" where \"_MEMBER_\" = " + subQryWhereColVal;
                        break;
                    case (int)PopupViewColumnsForGroup.MembersForGroup:
                        strSqlCommand += " select \"_MEMBER_\" from \"_SMDBA_\".\"_GROUPDET_\" where \"_GROUP_\" = " + subQryWhereColVal;
                        break;
                }
            }
            else if (subQryViewName == (int)PopupViewTables.CHG_WORK &&
                     (subQrySeqCol == (int)PopupViewColumnsForCHG_WORK.Work_WorkGroups ||
                      subQrySeqCol == (int)PopupViewColumnsForCHG_WORK.CI_Name ||
                      subQrySeqCol == (int)PopupViewColumnsForCHG_WORK.CI))
            {
                // With false the call changes nothing, so the raw where values reach the overload
                // along with the GetWorkGroupCommaSeperated filter.
                ReplaceSubQryWhereColValues(ref subQryWhereCol, ref subQryWhereColVal, false);
                strSqlCommand = FetchPopupColListData(subQryViewName, subQrySeqCol, subQryWhereCol, subQryWhereColVal, GetWorkGroupCommaSeperated);
            }
            else if (subQryViewName == (int)PopupViewTables.CI &&
                     (subQrySeqCol == (int)PopupViewColumnsForCI.StaffAssignments ||
                      subQrySeqCol == (int)PopupViewColumnsForCI.ContractNames))
            {
                ReplaceSubQryWhereColValues(ref subQryWhereCol, ref subQryWhereColVal, false);
                // The value is copied to a local because a lambda cannot capture a ref parameter.
                // The lambda ignores its own arguments and fetches by this captured work order
                // value.
                string whereColVal = subQryWhereColVal;
                strSqlCommand = FetchPopupColListData(subQryViewName, subQrySeqCol, subQryWhereCol, whereColVal,
                    (NAMDATALib.IMData viewData, ref int fetchColForSequenceColList) => FetchCISelectedInWOForm(whereColVal));
            }
            else if (subQryViewName == (int)PopupViewTables.Service)
            {
                ReplaceSubQryWhereColValues(ref subQryWhereCol, ref subQryWhereColVal, true);
                switch (subQrySeqCol)
                {
                    case (int)PopupViewColumnForService.SupportedSrv:
                        // With "(LINK)", the union returns the service itself, selected from the
                        // one-row dual table, plus links in both directions. For 10 that gives 10,
                        // the SUPPORTED_SRV values where SEQ_SERVICE = 10, and the SEQ_SERVICE
                        // values where SUPPORTED_SRV = 10.
                        if (subQryFunctionCall.IndexOf("(LINK)") > -1)
                        {
                            strSqlCommand = "select " + subQryWhereColVal + " from dual union all select \"SUPPORTED_SRV\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SEQ_SERVICE\" =" + subQryWhereColVal;
                            strSqlCommand += " union all select \"SEQ_SERVICE\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SUPPORTED_SRV\" = " + subQryWhereColVal;
                        }
                        else
                        {
                            strSqlCommand += " select \"SUPPORTED_SRV\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SEQ_SERVICE\" = " + subQryWhereColVal;
                        }
                        break;
                    case (int)PopupViewColumnForService.SupportedBy:
                        // This mirrors the SupportedSrv case with the link columns swapped in the
                        // first union branch.
                        if (subQryFunctionCall.IndexOf("(LINK)") > -1)
                        {
                            strSqlCommand = "select " + subQryWhereColVal + " from dual union all select \"SEQ_SERVICE\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SUPPORTED_SRV\" =" + subQryWhereColVal;
                            strSqlCommand += " union all select \"SUPPORTED_SRV\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SEQ_SERVICE\" = " + subQryWhereColVal;
                        }
                        else
                        {
                            strSqlCommand += " select \"SEQ_SERVICE\" from \"_SMDBA_\".\"_SERVSERVLINK_\" where \"SUPPORTED_SRV\" = " + subQryWhereColVal;
                        }
                        break;
                }
            }
            else if (subQryViewName == (int)PopupViewTables.Staff)
            {
                ReplaceSubQryWhereColValues(ref subQryWhereCol, ref subQryWhereColVal, true);
                var vAPMDBVersion = ApplicationContext.FeatureManager.FeatureInfoObj.APMDBVersion;
                switch (subQrySeqCol)
                {
                    case (int)PopupViewColumnsForStaff.StaffsForRole:
                        strSqlCommand += " select \"_MEMBER_\" from \"_SMDBA_\".\"_ROLEDET_\" where \"_ROLE_\" = " + subQryWhereColVal;
                        break;
                    case (int)PopupViewColumnsForStaff.RolesForStaff:
                        // The DataExchangeUser role is left out only when the APM database version
                        // is not "0" and the function call is not StaffRoleAssign(ASSIGN),
                        // compared case-insensitively. Otherwise every role of the member is
                        // listed.
                        if (vAPMDBVersion != "0" && subQryFunctionCall.ToUpper() != ("StaffRoleAssign(ASSIGN)".ToUpper()))
                        {
                            strSqlCommand += " select \"_ROLE_\" from \"_SMDBA_\".\"_ROLEDET_\" where \"_ROLE_\" NOT IN (" + (int)RoleForStaffGroup.DataExchangeUser + ") AND \"_MEMBER_\" = " + subQryWhereColVal;
                        }
                        else
                        {
                            strSqlCommand += " select \"_ROLE_\" from \"_SMDBA_\".\"_ROLEDET_\" where \"_MEMBER_\" = " + subQryWhereColVal;
                        }
                        break;
                }
            }
            else if (subQryViewName == (int)PopupViewTables.CI_CATEGORY_AUTHOR && subQrySeqCol == (int)PopupViewColumnsForAuthor.Author)
            {
                // This branch skips the semicolon rewrite, so the category value is appended
                // exactly as received.
                strSqlCommand = " SELECT \"CODE\" from \"_SMDBA_\".\"_AUTHOR_\" where \"CATEGORY\" = " + subQryWhereColVal;
            }
            else
            {
                // Any other view and column pair goes to the overload with no filter delegate.
                strSqlCommand = FetchPopupColListData(subQryViewName, subQrySeqCol, subQryWhereCol, subQryWhereColVal, null);
            }

            // Every branch ends here, so SQL text is executed and turned into a list, while a list
            // built from fetched data passes through unchanged.
            strSqlCommand = GetCommaSeparatedResults(strSqlCommand);

            return strSqlCommand;
        }

        /// <summary>
        /// The text is run as a query only if it contains the whole word select in any case. That
        /// lets a plain result such as "12,15" come back unchanged, while a word like "selection"
        /// does not count.
        /// </summary>
        private string GetCommaSeparatedResults(string strSql)
        {
            // Take care of cases, where the method returns a query
            if (string.IsNullOrEmpty(strSql))
            {
                return strSql;
            }

            if (!Regex.IsMatch(strSql, @"\bselect\b", RegexOptions.IgnoreCase))
            {
                return strSql;
            }

            var vResult = new List<string>();
            SDEDBType connectionDBType;
            // The DB type is matched to SDEDBType by its enum name. If TryParse fails,
            // connectionDBType is left at its default value.
            System.Enum.TryParse(ApplicationContext.MetaData.DBType.ToString(), out connectionDBType);

            bool isString;
            // A new connection with the system user's credentials is opened and disposed on every
            // call.
            using (var vConnection = DBManager.CreateConnection(connectionDBType, string.Empty,
                ApplicationContext.MetaData.DataSource, ApplicationContext.MetaData.Catalog,
                ApplicationContext.MerlinConnection.SysUsername, ApplicationContext.MerlinConnection.SysPassword))
            using (var vCommand = vConnection.CreateCommand())
            {
                vConnection.Open();
                vCommand.CommandText = strSql;
                vCommand.CommandType = System.Data.CommandType.Text;
                using (var vReader = vCommand.ExecuteReader())
                {
                    // Only the type of the first column decides whether values are quoted, and
                    // only the first column of each row is read.
                    isString = vReader.GetFieldType(0) == typeof(string);
                    while (vReader.Read())
                    {
                        vResult.Add(vReader.GetValue(0).ToString());
                    }
                }
            }
            if (vResult.Count > 0)
            {
                // String values are quoted with embedded quotes doubled, so A and O'B become
                // 'A','O''B'. Numbers are joined bare, so 3 and 9 become 3,9.
                return string.Join(",", vResult.Select(val => isString ? $"'{val.Replace("'", "''")}'" : val));
            }
            // With no rows, a single literal of the column's kind is returned instead of an empty
            // string.
            return isString ? " '' " : " 0 ";
        }

        /// <summary>
        /// The delegate takes a data object and a ref column index and returns filter text. The CI
        /// lambda in FetchPopupColListData ignores both arguments.
        /// </summary>
        public delegate string GetFilterString(NAMDATALib.IMData viewData, ref int fetchColForSequenceColList);

        /// <summary>
        /// It looks up the work record whose Work field equals woSeq. If that record's CI_Name
        /// field is empty, it returns the raw CI field. Otherwise it returns the comma-joined names
        /// of the CI records matching that name.
        /// </summary>
        private string FetchCISelectedInWOForm(string woSeq)
        {
            var workGroupResult = new StringBuilder();
            NAMLOGICLib.IMLogicDriver monitoredFetch = new NAMLOGICLib.MLogicDriverClass();
            NAMDATALib.IMData modData = new NAMDATALib.MData();
            NAMDATALib.IMData ciSequence = null;
            try
            {
                //Get the WO module
                NAMMETADATALib.IMModule objModWO = ApplicationContext.MetaData.Modules.GetModuleBySequence((int)PopupViewTables.CHG_WORK);
                NAMMETADATALib.IMField objFieldWORK = objModWO.Fields.GetFieldBySequence((int)WorkModuleFields.Work);
                int fieldNo = (int)PopupViewColumnsForCHG_WORK.CI;
                int fieldNoForCINames = (int)PopupViewColumnsForCHG_WORK.CI_Name;
                var criteria = $"\"{objFieldWORK.name}\" = {woSeq}";
                monitoredFetch.Fetch(ApplicationContext.MerlinConnection, modData, objModWO, null, criteria, null, null);
                // From here on modData refers to the first fetched row rather than the collection,
                // and the field indexes below read that row.
                modData = modData[0] as NAMDATALib.IMData;
                if (modData != null && Convert.ToInt32(modData.Count) > 0)
                {
                    string ciValue = modData[fieldNoForCINames].ToString();
                    if (string.IsNullOrEmpty(ciValue))
                    {
                        if (!string.IsNullOrEmpty(modData[fieldNo].ToString()))
                        {
                            workGroupResult.Append(modData[fieldNo].ToString());
                        }
                    }
                    else
                    {
                        ciSequence = new NAMDATALib.MData();
                        var objModCI = ApplicationContext.MetaData.Modules.GetModuleBySequence((int)ModuleTables.CI);
                        var objFieldCI = objModCI.Fields.GetFieldBySequence((int)CIModuleFields.Name);
                        // The CI name is passed through StringHelper.GetSafeString before going
                        // into the criteria, while woSeq above is inserted as given.
                        criteria = $"\"{objFieldCI.name}\" = {TrackIt.Core.Utilities.Common.StringHelper.GetSafeString(ciValue)}";
                        monitoredFetch.Fetch(ApplicationContext.MerlinConnection, ciSequence, objModCI, null, criteria, null, null);
                        if (ciSequence != null && Convert.ToInt32(ciSequence.Count) > 0)
                        {
                            for (int count = Convert.ToInt32(ciSequence.Count), i = 0; i < count; i++)
                            {
                                var currCISequence = ciSequence[i] as NAMDATALib.IMData;
                                string ciName = currCISequence[(int)CIModuleColumns.Name].ToString();
                                if (!string.IsNullOrEmpty(ciName))
                                {
                                    // A comma is written only between non-empty names, so blank
                                    // names leave no empty entries. With names A, blank and B the
                                    // result is "A,B".
                                    if (workGroupResult.Length > 0)
                                    {
                                        workGroupResult.Append(",");
                                    }
                                    workGroupResult.Append(ciName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return (workGroupResult.ToString());
        }

        /// <summary>
        /// Nothing changes when the flag is false. When it is true, semicolons in the value are
        /// replaced and the method returns. The column name is rewritten only when the value has no
        /// semicolon, so at most one of the two is changed per call.
        /// </summary>
        private static void ReplaceSubQryWhereColValues(ref string subQryWhereCol, ref string subQryWhereColVal, bool checkSubQryWhereColVal)
        {
            if (checkSubQryWhereColVal)
            {
                if (subQryWhereColVal.IndexOf(";") != -1)
                {
                    subQryWhereColVal = subQryWhereColVal.Replace(";", ",");
                    return;
                }
                else
                {
                    if (subQryWhereCol.IndexOf(";") != -1)
                    {
                        subQryWhereCol = subQryWhereCol.Replace(";", ",");
                        return;
                    }
                }
                if (subQryWhereColVal.IndexOf(";") != -1)
                {
                    subQryWhereColVal = subQryWhereColVal.Replace(";", ",");
                }
            }
        }
    }
}
