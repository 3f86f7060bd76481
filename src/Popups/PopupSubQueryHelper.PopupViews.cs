using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Popups
{
    /// <summary>
    /// The popup views whose sub-queries the helper knows, by module sequence.
    /// </summary>
    public enum PopupViewTables
    {
        Group = 13,
        Staff = 18,
        CHG_WORK = 27,
        CI = 943,
        Service = 944,
        CI_CATEGORY_AUTHOR = 945
    }

    public enum PopupViewColumnsForGroup
    {
        GroupNamesForMember = 1,
        MembersForGroup = 2
    }

    /// <summary>
    /// Fields of the work orders: their work groups, the names of their configuration items and
    /// the configuration item.
    /// </summary>
    public enum PopupViewColumnsForCHG_WORK
    {
        CI_Name = 17,
        Work_WorkGroups = 22,
        CI = 23
    }

    public enum PopupViewColumnsForCI
    {
        StaffAssignments = 3,
        ContractNames = 4
    }

    public enum PopupViewColumnForService
    {
        SupportedSrv = 1,
        SupportedBy = 2
    }

    public enum PopupViewColumnsForStaff
    {
        StaffsForRole = 1,
        RolesForStaff = 2
    }

    public enum PopupViewColumnsForAuthor
    {
        Author = 1
    }

    /// <summary>
    /// Roles of the system.
    /// </summary>
    public enum RoleForStaffGroup
    {
        DataExchangeUser = 6
    }

    public enum ModuleTables
    {
        CI = 943
    }

    /// <summary>
    /// The work order module's number field.
    /// </summary>
    public enum WorkModuleFields
    {
        Work = 1
    }

    public enum CIModuleFields
    {
        Name = 2
    }

    /// <summary>
    /// Items of a fetched configuration item record.
    /// </summary>
    public enum CIModuleColumns
    {
        Name = 2
    }

    internal partial class PopupSubQueryHelper
    {
        /// <summary>
        /// The sub-query of a popup view's column: the values of field subQrySeqCol of the view's
        /// records whose field subQryWhereCol holds one of the values (separated by "," or ";").
        /// With a filter, those records go to it with subQrySeqCol, and its list is the result.
        /// </summary>
        public string FetchPopupColListData(int subQryViewName, int subQrySeqCol, string subQryWhereCol, string subQryWhereColVal, GetFilterString getFilterString)
        {
            var view = ApplicationContext.MetaData.Modules.GetModuleBySequence(subQryViewName);
            var values = subQryWhereColVal.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => StringHelper.GetSafeString(v.Trim()));
            var condition = $"\"{view.Fields.GetFieldBySequence(int.Parse(subQryWhereCol)).name}\" IN ({string.Join(",", values)})";
            if (getFilterString == null)
                return $"select \"{view.Fields.GetFieldBySequence(subQrySeqCol).name}\" from \"_SMDBA_\".\"{view.TableName}\" where {condition}";

            var viewData = new NAMDATALib.MData();
            new NAMLOGICLib.MLogicDriverClass().Fetch(ApplicationContext.MerlinConnection, viewData, view, null, condition, null, null);
            var fetchColForSequenceColList = subQrySeqCol;
            return getFilterString(viewData, ref fetchColForSequenceColList);
        }

        /// <summary>
        /// The values of the field fetchColForSequenceColList of the records, each split at ","
        /// and ";", comma-joined once each.
        /// </summary>
        private static string GetWorkGroupCommaSeperated(NAMDATALib.IMData viewData, ref int fetchColForSequenceColList)
        {
            var workGroups = new List<string>();
            for (var i = 0; i < viewData.Count; i++)
            {
                string value = (viewData[i] as NAMDATALib.IMData)[fetchColForSequenceColList].ToString();
                workGroups.AddRange(value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()));
            }
            return string.Join(",", workGroups.Where(v => v.Length > 0).Distinct());
        }
    }
}
