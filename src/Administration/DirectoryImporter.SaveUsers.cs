using System;
using System.Collections.Generic;
using System.Data;
using NAMDATALib;
using NAMLOGICLib;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration
{
    public partial class DirectoryImporter
    {
        private const string TECHNICIANINACTIVEFIELD = "26";
        private const string REQUESTORINACTIVEFIELD = "59";

        private void SaveTechnician(DataRow row)
        {
            SaveUser(row, ImportType.Technician);
        }

        private void SaveRequestor(DataRow row)
        {
            SaveUser(row, ImportType.Requestor);
        }

        /// <summary>
        /// Saves an imported user, whose row's columns are field sequences of the technician (18) or
        /// requestor (10) module, through the logic driver: the user imported before (same directory
        /// SID) or of the same ID is updated, another added. Departments and locations the fields
        /// name are added when missing. The user is active, with the licence of its selection when a
        /// seat is free; a technician joins the configured group, a requestor gets its Windows
        /// account and self-service access with its licence. The user goes to the log's success
        /// list, or to its failed list when it can't be saved.
        /// </summary>
        private void SaveUser(DataRow row, ImportType importType)
        {
            bool isTechnician = importType == ImportType.Technician;
            int moduleSeq = isTechnician ? 18 : User.ModuleSequence;
            string licenseColumn = isTechnician ? TECHNICIANLICENSEFIELD : REQUESTORLICENSEFIELD;
            string userId = Convert.ToString(row[isTechnician ? "4" : "8"]);
            try
            {
                IMModule module = Modules.GetModuleBySequence(moduleSeq);
                MLogicDriverClass logicDriver = new MLogicDriverClass();
                string sid = Convert.ToString(row[isTechnician ? TECHNICIANSIDCOLUMN : REQUESTORSIDCOLUMN]);
                int recordSeq = string.IsNullOrEmpty(sid) ? 0 : GetRecordSequenceByField(moduleSeq, DIRECTORY_SID_FIELD, sid);
                if (recordSeq == 0)
                {
                    recordSeq = GetRecordSequenceByName(moduleSeq, userId);
                }

                IMData record = new MData();
                record["1"] = recordSeq;
                foreach (DataColumn column in row.Table.Columns)
                {
                    object value = row[column];
                    IMField field = module.Fields.GetFieldBySequence(int.Parse(column.ColumnName));
                    int linkModuleSeq = field?.LinkField?.Module.Sequence ?? 0;
                    if (column.ColumnName == licenseColumn)
                    {
                        value = GetLicenseType(Convert.ToString(value));
                    }
                    else if ((linkModuleSeq == Department.ModuleSequence || linkModuleSeq == Location.ModuleSequence) && !string.IsNullOrEmpty(Convert.ToString(value))
                        && GetRecordSequenceByName(linkModuleSeq, value.ToString()) == 0)
                    {
                        IMData lookup = new MData();
                        lookup[field.LinkField.Sequence.ToString()] = value;
                        logicDriver.Save(ApplicationContext.MerlinConnection, lookup, field.LinkField.Module, null, null);
                    }
                    record[column.ColumnName] = value;
                }

                record[isTechnician ? TECHNICIANINACTIVEFIELD : REQUESTORINACTIVEFIELD] = 0;
                if (!isTechnician)
                {
                    record[User.WinUserIdField.ToString()] = GetWindowsUserName(userId);
                    record[REQUESTORACCESSLEVEL] = record[licenseColumn];
                }
                recordSeq = logicDriver.Save(ApplicationContext.MerlinConnection, record, module, null, null);

                if (isTechnician && GroupSequence > 0)
                {
                    using (var db = DataAccess.GetDbManager(true))
                    {
                        db.ExecuteNonQuery("INSERT INTO _GROUPDET_ (\"_GROUP_\", \"_MEMBER_\") SELECT ?GROUPSEQ, ?MEMBERSEQ WHERE NOT EXISTS "
                            + "(SELECT 1 FROM _GROUPDET_ WHERE \"_GROUP_\" = ?GROUPSEQ AND \"_MEMBER_\" = ?MEMBERSEQ)",
                            new Dictionary<string, object> { { "GROUPSEQ", GroupSequence }, { "MEMBERSEQ", recordSeq } });
                    }
                }
                (isTechnician ? technicianSuccessImport : requestorSuccessImport).AppendLine(GetUserDetailForLog(GetRecordBySequence(moduleSeq, recordSeq), importType));
            }
            catch (Exception ex)
            {
                importSuccess = false;
                (isTechnician ? technicianFailedImport : requestorFailedImport).AppendLine(string.Format("{0}\t{1}", userId, ex.Message));
                Log.Error(ex, "Failed to import {0} {1}", importType, userId);
            }
        }

        /// <summary>
        /// Deletes the technicians and requestors whose directory SID is one of those given (users
        /// deleted in the directory) when the settings say so; else marks the active ones inactive.
        /// </summary>
        private void UpdateDeletedUsers(List<string> sids)
        {
            if (sids.Count == 0)
            {
                return;
            }
            InActivatedUsersFormTrackIt = new Dictionary<string, ImportType>();
            MLogicDriverClass logicDriver = new MLogicDriverClass();
            foreach (ImportType importType in new[] { ImportType.Technician, ImportType.Requestor })
            {
                int moduleSeq = importType == ImportType.Technician ? 18 : User.ModuleSequence;
                IMModule module = Modules.GetModuleBySequence(moduleSeq);
                foreach (KeyValuePair<int, string> user in GetRecordsBySid(moduleSeq, string.Join("','", sids)))
                {
                    if (DeleteUsersNotFoundInAD)
                    {
                        logicDriver.Delete(ApplicationContext.MerlinConnection, module, user.Key.ToString(), null, null, null, null);
                    }
                    else
                    {
                        IMData record = new MData();
                        record["1"] = user.Key;
                        record[importType == ImportType.Technician ? TECHNICIANINACTIVEFIELD : REQUESTORINACTIVEFIELD] = 1;
                        logicDriver.Save(ApplicationContext.MerlinConnection, record, module, null, null);
                    }
                    InActivatedUsersFormTrackIt[user.Value] = importType;
                    Log.Info("{0} {1} deleted in the directory: {2}.", importType, user.Value, DeleteUsersNotFoundInAD ? "deleted" : "made inactive");
                }
            }
        }
    }
}
