namespace TrackIt.Core.BLL.Configuration
{
    using System;
    using DAL.BOM.Configuration;
    using NAMMBLLib;
    using NAMQUEUEMGRLib;
    using TrackIt.Core.BLL.Common;
    using TrackIt.Core.DAL.DataAccess;
    using TrackIt.Core.Utilities.Common;
    using SvcCommon = Executables.ServiceManagement.Core.Common;
    using System.DirectoryServices;
    using Newtonsoft.Json;
    using System.IO;
    using System.ServiceModel;
    using TrackIt.Executables.ServiceManagement.Contracts;
    using TrackIt.Core.Utilities.Common.Logging;
    using System.Security.Principal;
    using System.Linq;
    using NAMDATALib;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Represents the core configuration module.
    /// </summary>
    public partial class Configuration : Component
    {
        /// <summary>
        /// Applies the changess.
        /// </summary>
        /// <param name="syncChangesObject">The synchronize changes object.</param>
        public new void SyncChanges(SyncChangesObject syncChangesObject)
        {
            // Because the method is declared with new, it hides the base member rather than
            // overriding it, so only calls made through a Configuration-typed reference land here;
            // it adds nothing and forwards to the base implementation.
            base.SyncChanges(syncChangesObject);
        }

        /// <summary>
        /// Retrieves the System Setting webAPI setting info, based on the name
        /// </summary>
        /// <param name="name">The Sysettingflags property names.</param>
        /// <returns>SystemSettingNamSysProperty.</returns>
        public SystemSettingNamSysProperty GetSystemSettingNamSysProperty(string name)
        {
            // The module field for sysStngNamSysPropSysSetPropID supplies the column name that the
            // criteria filters on, so the column is not hard-coded here.
            var sysSetting = GetModuleField<SystemSettingNamSysProperty>(sysStngNamSysPropSysSetPropID).name;
            // Builds criteria of the form "column" = value, with the column in double quotes as an
            // identifier and the value taken as returned by StringHelper.GetSafeString.
            string criteria = string.Format(@"""{0}"" = {1}", sysSetting, StringHelper.GetSafeString(name));
            var systemSettingsPropMaintenance = DataAccess.RetrieveObject<SystemSettingNamSysProperty>(criteria);
            return systemSettingsPropMaintenance;
        }

        /// <summary>
        /// Persist Sysem Setting Property object
        /// </summary>
        /// <param name="systemSettingNamSysProperty"></param>
        /// <returns>System</returns>
        public SystemSettingNamSysProperty PersistSystemSettingNamSysProperty(SystemSettingNamSysProperty systemSettingNamSysProperty, MData vParams = null, MData vOptions = null)
        {
            // vParams and vOptions default to null and are passed to the data layer unchanged.
            return DataAccess.PersistObject<SystemSettingNamSysProperty>(systemSettingNamSysProperty, vParams, vOptions);
        }

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="dsn">The DSN.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>UserConfiguration.</returns>
        public static UserConfiguration GetUserConfiguration(string user, string dsn, string connectionString)
        {
            UserConfiguration userConfiguration = null;
            // Doubling single quotes keeps a name such as O'Brien inside the literal as
            // 'O''Brien'; a null user formats as an empty string, giving WEBSTAFFID = ''.
            string query = string.Format(@"SELECT WEBSTAFFPWD, WEBGROUPID, ISPASSWORDREQ, COMPANY_NAME FROM NAMSYSCSCONFIG WHERE WEBSTAFFID = '{0}'", user == null ? null : user.Replace("'", "''"));
            DataAccess.ExecuteSqlQuery(dsn, connectionString, query, reader =>
            {
                // The casts fix the expected column types: three text columns and an integer flag
                // where any non-zero value means a password is required. A DBNull in any column
                // fails the cast. If the callback runs for several rows, each one replaces the
                // previous object.
                userConfiguration = new UserConfiguration(user, (string)reader[0], (string)reader[1], (int)reader[2] != 0, (string)reader[3]);
                return true;
            });
            // Stays null when no row matches the user.
            return userConfiguration;
        }

        /// <summary>
        /// To get SID of particular user from AAD and  Azure AD Directory Traversal.
        /// </summary>
        /// <param name="winUserId">domain\userId or email/userId (for azure AD).</param>
        /// <returns>String.</returns>
        public static string GetWindowsUserSIDField(string winUserId)
        {
            // Every failure path, including bad input and exceptions, ends with an empty string
            // rather than null.
            string userSIDValue = string.Empty;
            try
            {
                Log.Info("Start Method GetWindowsUserSIDField From Configuration");
                string adDirName = string.Empty;
                string domainUser = string.Empty;
                // "CORP\jdoe" splits into CORP and jdoe; empty pieces are dropped, so "\jdoe"
                // yields one piece and falls through to the '@' check. A null winUserId throws
                // here and is caught below.
                string[] splitedUserName = winUserId.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitedUserName.Length > 1)
                {
                    adDirName = splitedUserName[0];
                    domainUser = splitedUserName[1];
                }
                else
                {
                    if (winUserId.IndexOf('@') > 0)
                    {
                        splitedUserName = winUserId.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
                        if (splitedUserName.Length > 1)
                        {
                            domainUser = splitedUserName[0];
                            adDirName = splitedUserName[1];
                        }
                    }
                }

                // Both a directory name and an account name are required before any LDAP call is
                // made.
                if (!string.IsNullOrEmpty(adDirName) && !string.IsNullOrEmpty(domainUser))
                {
                    // The directory name becomes the LDAP path, so the bind goes to whatever
                    // server or domain that name resolves to.
                    using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + adDirName))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(entry)
                        {
                            Filter = string.Format("(sAMAccountName={0})", EscapeLdapFilterValue(domainUser)),
                            SearchScope = SearchScope.Subtree
                        })
                        {
                            Log.Info("Try to Find Particular User In Domain");
                            // Only objectSid is requested, which keeps each search result small.
                            searcher.PropertiesToLoad.Add("objectSid");
                            using (var res = searcher.FindAll())
                            {
                                // The first result holding a binary SID wins; the loop stops
                                // there.
                                foreach (SearchResult result in res)
                                {
                                    if (result.Properties["objectSid"] != null)
                                    {
                                        var sid = result.Properties["objectSid"][0];

                                        if (sid is byte[])
                                        {
                                            // Converts the binary SID from offset 0 into its
                                            // string form, which starts with "S-1-".
                                            sid = new SecurityIdentifier((byte[])sid, 0);
                                            userSIDValue = sid.ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {   // In Case of Invalid user name We Set userSIDValue to Empty String
                    userSIDValue = string.Empty;
                }
                Log.Info("End Method GetWindowsUserSIDField From Configuration");
            }
            catch (Exception ex)
            {
                // Errors such as an unreachable directory are logged, and the method returns an
                // empty string rather than throwing.
                userSIDValue = string.Empty;
                Log.Error(ex, "Error Occured While Fetch ObjectSID field for Particualr User in GetWindowsUserSIDField of Configuration.");
            }
            return userSIDValue;
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>String.</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Each backslash, '*', '(', ')' and NUL becomes a backslash plus two hex digits, and
            // all other characters pass through. For example, "a*b(c)" becomes "a\2ab\28c\29". The
            // input must not be null.
            var builder = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append(@"\5c"); break;
                    case '*': builder.Append(@"\2a"); break;
                    case '(': builder.Append(@"\28"); break;
                    case ')': builder.Append(@"\29"); break;
                    case '\0': builder.Append(@"\00"); break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Retrieves the System Setting Property Field Values.
        /// </summary>
        /// <returns></returns>
        private static string[] GetSysSettingPropertyFields()
        {
            // Each call returns a new array, so a caller that changes it does not affect later
            // calls; the same holds for the other field-list helpers below.
            string[] sysStngPropConfigFields = new string[] { "DisplayMyProfile", "AutoCloseFormOnStatusClosed", "AlwaysShowDetailsSection", "RememberLastUserName", "ShowDetailedErrorMsg" };
            return sysStngPropConfigFields;
        }

        /// <summary>
        /// Retrieves the IA related System Settings Property Field Values.
        /// </summary>
        /// <returns></returns>
        private static string[] GetSysIASettingPropertyFields()
        {
            string[] sysStngPropConfigFields = new string[] { "EnableIAForServiceDesk", "EnableIAForSelfService" };
            return sysStngPropConfigFields;
        }

        /// <summary>
        /// Retrieves the Mail Monitor Property Field Values.
        /// </summary>
        /// <returns></returns>
        private static string[] GetMailMonitorPropertyFields()
        {
            string[] mailMonitorPropFields = new string[] { "namMBLResponseURL", "namMBLSSDResponseURL", "namMBLMailParams" };
            return mailMonitorPropFields;
        }

        /// <summary>
        /// Retrieves the Job Monitor Property Field Values.
        /// </summary>
        /// <returns></returns>
        private static string[] GetJobMonitorPropertyFields()
        {
            string[] jobMonitorPropFields = new string[] { "namMBLJobStaleTimeout", "namMBLJobRetryMax" };
            return jobMonitorPropFields;
        }

        /// <summary>
        /// Retrieves the System Setting Flags Property Field Values.
        /// </summary>
        /// <returns></returns>
        private static string[] GetSysSettingFlagsFields()
        {
            string[] sysStngflagsFields = new string[] { "TabTitleLength", "Precision", "FirstDay", "DisableNewButton", "EnableWordWrapping" };
            return sysStngflagsFields;
        }

        /// <summary>
        /// Converts the json boolean values to proper.
        /// </summary>
        /// <param name="jsonMonitorConfigPropertyInfo">The json monitor configuration property information.</param>
        /// <param name="sysSetnPropertyConfigFieldName">The system setn property configuration field name.</param>
        /// <returns>System.String.</returns>
        private static string GetProperOutput(dynamic jsonMonitorConfigPropertyInfo, string sysSetnPropertyConfigFieldName)
        {
            string returnOutPut;
            // Json.NET boolean values print as "True" or "False", so true maps to "1", false to
            // "0", and any other value, such as 30, passes through as its text. The key must be
            // present, because its value is converted to a string.
            if (jsonMonitorConfigPropertyInfo[sysSetnPropertyConfigFieldName].ToString() == "True")
            {
                returnOutPut = "1";
            }
            else if (jsonMonitorConfigPropertyInfo[sysSetnPropertyConfigFieldName].ToString() == "False")
            {
                returnOutPut = "0";
            }
            else
            {
                returnOutPut = jsonMonitorConfigPropertyInfo[sysSetnPropertyConfigFieldName].ToString();
            }
            return returnOutPut;
        }

        /// <summary>
        /// Gets the SMTP config values.
        /// </summary>
        /// <param name="fromAddress">The from address.</param>
        /// <param name="isTestMode">SMTP Test mode.</param>
        /// <returns>TrackIt.Core.BLL.Configuration.Configuration.SmtpSettings.</returns>
        private SmtpSettings GetSmtpConfigValues(string fromAddress, bool isTestMode = false)
        {
            // SMTPCONFIG holds server, port, security type, authenticate flag, user and password,
            // separated by commas. At least five fields are read, and the sixth only in test mode.
            var smtpConfig = GetSysProp("SMTPCONFIG");
            // Reply-To appending is on only when the trimmed property is exactly "1".
            var appendReplyTo = GetSysProp("namMBLMailAppendReplyTo").Trim() == "1";
            SmtpSettings smtpSettings = new SmtpSettings(fromAddress, fromAddress, appendReplyTo);
            // Port 25 applies when SMTPCONFIG is blank or its port is not a number.
            smtpSettings.Port = 25;
            if (!string.IsNullOrWhiteSpace(smtpConfig))
            {
                var smtpConfigArray = smtpConfig.Split(',');
                smtpSettings.MailServer = CheckNullString(smtpConfigArray[0].Trim());
                Int32 portNum;
                // For example, "587" gives port 587, while "" or "abc" fall back to 25.
                smtpSettings.Port = Int32.TryParse(CheckNullString(smtpConfigArray[1]), out portNum) ? portNum : 25;
                ConnectionSecurityType encMode;
                // If the text names no ConnectionSecurityType member, TryParse leaves encMode at
                // the enum's default value.
                Enum.TryParse(CheckNullString(smtpConfigArray[2]), out encMode);
                smtpSettings.SecurityType = encMode;
                // Authentication is on only when the trimmed field is exactly "1".
                smtpSettings.Authenticate = CheckNullString(smtpConfigArray[3].Trim()) == "1";
                // The COM worker is wrapped in using so that it is released once the user and
                // password fields have been read.
                using (var w = ComObjectWrapper.Wrap(new NAMWORKLib.NamWorker()))
                {
                    smtpSettings.User = w.GetObject().GetWorker2(CheckNullString(smtpConfigArray[4].Trim()));

                    // Only Password Needed in case of Testing the SMTP Settings.
                    if (isTestMode)
                    {
                        // The stored password field is passed through GetWorker2 only when testing
                        // the settings.
                        smtpSettings.Password = w.GetObject().GetWorker2(CheckNullString(smtpConfigArray[5].Trim()));
                    }
                    else
                    {
                        if (smtpSettings.Authenticate)
                        {
                            // Outside test mode, an authenticated configuration gets a fixed mask,
                            // so the stored password never reaches these settings. Without
                            // authentication, Password keeps whatever the constructor set.
                            smtpSettings.Password = "*************";
                        }
                    }
                }
            }
            return smtpSettings;
        }

        /// <summary>
        /// Checks the null string.
        /// </summary>
        /// <param name="inString">The in string.</param>
        /// <returns>String.</returns>
        private string CheckNullString(string inString)
        {
            // Null, empty and whitespace-only input all become an empty string; any other input is
            // returned unchanged, untrimmed.
            var outString = string.Empty;
            if (!string.IsNullOrWhiteSpace(inString))
            {
                outString = inString;
            }

            return outString;
        }

        /// <summary>
        /// Get Max Sequence from given Prefix
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private int GetMaxPOSeq(string prefix)
        {
            // Quotes are doubled because the prefix is placed inside SQL string literals several
            // times below.
            string safePrefix = prefix == null ? null : prefix.Replace("'", "''");
            // The inner query takes the first LEN(prefix) characters of each PONUM as its prefix;
            // if the rest is numeric, it is cast to INT, otherwise it is -1. The outer query takes
            // MAX over rows whose prefix matches. With prefix "PO", the numbers PO0007, PO0012 and
            // POX1 give 7, 12 and -1, so the result is 12.
            string query = @"SELECT MAX(Suffix) AS [MaxNumericSequence] FROM (" +
                            "  SELECT PONUM, SUBSTRING(PONUM, 1, LEN('" + safePrefix + "')) as Prefix," +
                            "  CASE " +
                            "   WHEN ISNUMERIC(SUBSTRING(PONUM,LEN('" + safePrefix + "') + 1,  LEN(PONUM) - LEN('" + safePrefix + @"'))) = 1" +
                            "  THEN CAST(SUBSTRING(PONUM,LEN('" + safePrefix + @"') + 1, LEN(PONUM) - LEN('" + safePrefix + "')) AS INT)" +
                            "  ELSE -1  " +
                            " END AS Suffix  " +
                            "  FROM _SMDBA_._PO_  " +
                            "  ) as TempTable " +
                            " WHERE Prefix = '" + safePrefix + "' ";

            // -1 is returned when no PO number matches the prefix.
            int outData = -1;
            using (TrackIt.Core.DAL.DataAccess.DataAccess sqlQueryObj = new TrackIt.Core.DAL.DataAccess.DataAccess(ApplicationContext))
            {
                sqlQueryObj.ExecuteSqlQuery(ApplicationContext, query, reader =>
                {
                    // MAX yields a single row, which is NULL when no rows match, so outData keeps
                    // -1 in that case.
                    if (!IsDbNullOrMissing(reader["MaxNumericSequence"]))
                        outData = Convert.ToInt32(reader["MaxNumericSequence"]);
                    return false;
                }, true);
            }
            return outData;
        }
    }
}
