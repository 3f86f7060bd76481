/*
 * Saves system settings taken from a dynamic, JSON-like object. Property fields are written to the
 * metadata SysProps store, and flag fields go to the feature manager. A field whose value is null
 * is skipped, so its stored setting stays as it was. One SysProps sync change is posted only after
 * both loops finish.
 */
using System.Security.Principal;
using System.Data.SqlClient;

using TrackIt.Core.BLL.Configuration;
using NAMMETADATALib;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration
    {
        /// <summary>
        /// No path returns false; the result is true whenever the method runs to the end.
        /// </summary>
        public bool PersistSystemSettings(dynamic jsonSysPropertyConfigInfo)
        {
            string[] booleanFields = GetSysSettingFlagsFields();
            string[] propertyFields = GetSysSettingPropertyFields();

            IMSysProps sysProps = ApplicationContext.MetaData.SysProps as IMSysProps;
            for (int j = 0; j < propertyFields.Length; j++)
            {
                // A missing or null entry is skipped here, so callers can send only the settings
                // that changed.
                if (jsonSysPropertyConfigInfo[propertyFields[j]] != null)
                {
                    string value;
                    // The match is exact and case-sensitive: a boolean true gives "True" and is
                    // stored as "1", but the string "true" is stored unchanged as "true".
                    if (jsonSysPropertyConfigInfo[propertyFields[j]].ToString() == "True")
                    {
                        value = "1";
                    }
                    else if (jsonSysPropertyConfigInfo[propertyFields[j]].ToString() == "False")
                    {
                        value = "0";
                    }
                    else
                        value = jsonSysPropertyConfigInfo[propertyFields[j]].ToString();
                    // Any non-boolean text, such as a number, is stored as its ToString() form.
                    sysProps.set_SysProp(propertyFields[j], value);
                }
            }

            for (int j = 0; j < booleanFields.Length; j++)
            {
                if (jsonSysPropertyConfigInfo[booleanFields[j]] != null)
                {
                    string value;
                    // The on/off flags (EnableWordWrapping, DisableNewButton, read back with
                    // isOptionEnabled) are converted to 1/0 and switched with setOptionEnabled;
                    // every other flag field passes its text unchanged to setOptionValue.
                    if (booleanFields[j] == "EnableWordWrapping" || booleanFields[j] == "DisableNewButton")
                    {
                        if (jsonSysPropertyConfigInfo[booleanFields[j]].ToString() == "True")
                        {
                            value = "1";
                        }
                        else if (jsonSysPropertyConfigInfo[booleanFields[j]].ToString() == "False")
                        {
                            value = "0";
                        }
                        else
                            value = jsonSysPropertyConfigInfo[booleanFields[j]].ToString();
                        ApplicationContext.FeatureManager.setOptionEnabled(booleanFields[j], value);
                    }
                    else
                    {
                        // These flag fields get no True/False mapping, so a boolean arrives as the
                        // text "True" or "False".
                        value = jsonSysPropertyConfigInfo[booleanFields[j]].ToString();
                        ApplicationContext.FeatureManager.setOptionValue(booleanFields[j], value);
                    }
                }
            }
            // A single sync record covers every SysProps write above, using the "syspropseq={0}"
            // pattern with argument 0.
            SyncChanges(new Common.SyncChangesObject(Common.SyncAction.Add, Common.SyncCategory.SysProps, "syspropseq={0}", 0));

            return true;
        }
    }
}
