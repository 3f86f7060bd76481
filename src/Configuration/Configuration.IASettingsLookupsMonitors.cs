using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Resources;
using TrackIt.Core.BLL.Administration;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.BLL.Reporting;
using TrackIt.Core.Configuration;
using TrackIt.Core.DAL.DataAccess;
using StringHelper = TrackIt.Core.Utilities.Common.StringHelper;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        /// <summary>
        /// API that will save 'Enable InfoAccess Services' configuration from system configuration to database
        /// </summary>
        /// <param name="jsonSysPropertyConfigInfo">configuration object represented by JObject</param>
        /// <returns>true == success. Otherwise, an exception is always thrown.</returns>
        public bool PersistIASettings(dynamic jsonSysPropertyConfigInfo)
        {
            // get sysprop fields
            var sysPropFields = GetSysIASettingPropertyFields();

            // get the sysprop object for update
            var currentSysProp = ApplicationContext.MetaData.SysProps;
            var sysProp = currentSysProp as NAMMETADATALib.IMSysProps;

            // save
            for (var i = 0; i < sysPropFields.Length; i++)
            {
                // Fields missing from the JSON are skipped, so their current values stay as they
                // are.
                if (jsonSysPropertyConfigInfo[sysPropFields[i]] != null)
                {
                    string val;

                    // Any casing of true or false is stored lowercase, so "True" becomes "true".
                    // All other values are stored as their text unchanged.
                    if ((jsonSysPropertyConfigInfo[sysPropFields[i]].ToString().ToLower() == "true"))
                    {
                        val = "true";
                    }
                    else if ((jsonSysPropertyConfigInfo[sysPropFields[i]].ToString().ToLower() == "false"))
                    {
                        val = "false";
                    }
                    else
                    {
                        val = jsonSysPropertyConfigInfo[sysPropFields[i]].ToString();
                    }

                    // This only changes the in-memory system properties. Nothing reaches the
                    // database until SyncChanges runs after the loop.
                    sysProp.SysProp[sysPropFields[i]] = val;
                }
            }

            // commit
            this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));

            // done
            return true;
        }

        /// <summary>
        /// API that will save lookup from field properties to database
        /// </summary>
        /// <param name="moduleSequence">module sequence of the field</param>
        /// <param name="fieldSequence">datamap key of the field</param>
        /// <param name="valuelist">list of values</param>
        /// <param name="defaultvalue">default value of the field</param>
        /// <param name="replaceValue">replace value of the list when conversion factor of the unit changes</param>
        public void PersistLookup(string moduleSequence, string fieldSequence, string valuelist, string defaultvalue, string replaceValue)
        {
            // Both sequences must be integer text, or Convert.ToInt32 throws. The field sequence
            // is mapped to its datamap code, which the save and the sync both use.
            int datamapCode = DataAccess.GetLookupFieldSequence(Convert.ToInt32(moduleSequence), Convert.ToInt32(fieldSequence));

            defaultvalue = StringHelper.TrimQuote(defaultvalue);
            // A null or empty default becomes the empty string, so SaveFieldValues never gets null
            // for it.
            defaultvalue = string.IsNullOrEmpty(defaultvalue) ? string.Empty : defaultvalue;
            valuelist = StringHelper.TrimQuote(valuelist);
            // Whitespace is trimmed before the quotes are stripped. An empty or null value becomes
            // the empty string without calling TrimQuote.
            replaceValue = string.IsNullOrEmpty(replaceValue) ? string.Empty : StringHelper.TrimQuote(replaceValue.Trim());

            using (var validatedFields = new Lookups.ValidatedFields(ApplicationContext))
                validatedFields.SaveFieldValues(moduleSequence, datamapCode.ToString(), valuelist, defaultvalue, replaceValue);
            // The sync is limited to one column of one table: module 5 with datamap code 120 gives
            // "tblseq=5;colseq=120".
            ApplicationContext.MetaData.SyncChanges("2", "17", string.Format("tblseq={0};colseq={1}", moduleSequence, datamapCode));
        }

        /// <summary>
        /// API that will check whether a lookup value of a field is in use
        /// </summary>
        /// <param name="moduleSequence">module sequence of the field</param>
        /// <param name="fieldSequence">datamap key of the field</param>
        /// <param name="lookup">lookup value</param>
        public bool CheckLookupItemInUse(string moduleSequence, string fieldSequence, string lookup)
        {
            int datamapCode = DataAccess.GetLookupFieldSequence(Convert.ToInt32(moduleSequence), Convert.ToInt32(fieldSequence));

            // The lookup has its quotes stripped with the same helper used when saving value
            // lists.
            using (var validatedFields = new Lookups.ValidatedFields(ApplicationContext))
                return validatedFields.CheckLookupItemInUse(moduleSequence, datamapCode.ToString(), StringHelper.TrimQuote(lookup));
        }

        /// <summary>
        /// API that will save monitor configuration to database
        /// </summary>
        /// <param name="jsonMonitorConfigPropertyInfo">configuration object represented by JObject</param>
        /// <param name="isJobMonitor">indicates whether current config setting is for job monitor or not</param>
        /// <returns>true == success. Otherwise, an exception is always thrown.</returns>
        public bool PersistMonitorConfigSettings(dynamic jsonMonitorConfigPropertyInfo, bool isJobMonitor)
        {
            // get sysprop fields
            var sysPropFields = isJobMonitor ? GetJobMonitorPropertyFields() : GetMailMonitorPropertyFields();

            // get the sysprop object for update
            var currentSysProp = ApplicationContext.MetaData.SysProps;
            var sysProp = currentSysProp as NAMMETADATALib.IMSysProps;

            // save
            for (var i = 0; i < sysPropFields.Length; i++)
            {
                if (jsonMonitorConfigPropertyInfo[sysPropFields[i]] != null)
                {
                    // Monitor values go through GetProperOutput instead of the lowercase
                    // true/false handling used for the IA settings.
                    string data = GetProperOutput(jsonMonitorConfigPropertyInfo, sysPropFields[i]);
                    if ("namMBLJobRetryMax" == sysPropFields[i])
                    {
                        int number = Convert.ToInt32(data);
                        // The stored retry maximum is one more than the submitted value: 3 is
                        // saved as "4". A non-numeric value throws a FormatException and leaves
                        // the loop part-way, so nothing is synced.
                        data = (number + 1).ToString();
                    }

                    sysProp.SysProp[sysPropFields[i]] = data;
                }
            }

            // save the paramsjob to monitor
            if (isJobMonitor)
            {
                using (var service = new Services(this.ApplicationContext))
                {
                    var info = service.GetService(ServiceType.Job, true);

                    // If no job service is found, the job parameters are skipped without an error,
                    // but the other monitor fields are still synced.
                    if (info != null)
                    {
                        string jobServiceParams = GetProperOutput(jsonMonitorConfigPropertyInfo, "ParamJob");
                        // The job parameters go under a key per server, so server "APP01" uses
                        // "namMBLQParams|APP01|job".
                        sysProp.SysProp[string.Format("namMBLQParams|{0}|job", info.ServerName)] = jobServiceParams;
                    }
                }
            }

            // commit
            this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));

            // done
            return true;
        }
    }
}
