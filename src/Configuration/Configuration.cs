/*
 * Reads and writes configuration records and system settings. The records covered are user
 * configuration, mailbox rows, categories, locations, departments, users, form templates,
 * translations and languages. Most lookups build a filter string from module field names and pass
 * it to DataAccess.RetrieveObject or RetrieveObjects. The mailbox methods instead run SQL on a
 * DBManager from DataAccess.GetDbManager, rethrow any failure as a plain Exception prefixed
 * "GetDBManager failed:", and close the connection in a finally block. The settings getters gather
 * named system properties into Hashtables. The save methods write system properties and then call
 * SyncChanges with a SysProps sync object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TrackIt.Core.BLL.Application;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.BLL.Reporting;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.BOM.Configuration;
using TrackIt.Core.DAL.BOM.FormTemplate;
using TrackIt.Core.DAL.BOM.HelpDesk;
using TrackIt.Core.DAL.BOM.Reporting;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.BLL.Administration;
using AutoMapper;
using TrackIt.Core.Utilities.Common.Logging;
using SDM.ApiEndpoints.Core.v1;
using Newtonsoft.Json.Linq;
using NAMMETADATALib;

namespace TrackIt.Core.BLL.Configuration
{
    /// <summary>
    /// Configuration provides all functionality necessary to build and access system and user configuration objects.
    /// </summary>
    public partial class Configuration : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        /// <param name="applicationContext">Context of the application <see cref="ApplicationContext"/>.</param>
        public Configuration(ApplicationContext applicationContext) : base(applicationContext) { }

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public UserConfiguration GetUserConfiguration(string user)
        {
            // Uses the name of module field number 3 of UserConfiguration as the column to match
            // the user against.
            string fieldName = GetModuleField<UserConfiguration>(3).name;

            // The user value goes through StringHelper.GetSafeString before it is placed in the
            // filter; the field name is wrapped in double quotes.
            string filter = $@"""{fieldName}"" = {StringHelper.GetSafeString(user)}";

            // Expects at most one matching configuration; the second argument is passed as null.
            return DataAccess.RetrieveObject<UserConfiguration>(filter, null);
        }

        /// <summary>
        /// Persists the user configuration.
        /// </summary>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="vParams">The v parameters.</param>
        /// <param name="vOptions">The v options.</param>
        /// <returns></returns>
        public UserConfiguration PersistConfiguration(UserConfiguration userConfiguration, NAMDATALib.MData vParams = null, NAMDATALib.MData vOptions = null)
        {
            // Passes the optional parameter and option objects straight to DataAccess, which does
            // the insert or update and returns the persisted object.
            return DataAccess.PersistObject<UserConfiguration>(userConfiguration, vParams, vOptions);
        }

        /// <summary>
        /// Gets the mail boxes.
        /// </summary>
        /// <param name="brServer">The br server.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public IList<MailBox> GetMailBoxes(string brServer)
        {
            // Stays empty, not null, when no row matches the server.
            IList<MailBox> boxes = new List<MailBox>();

            // The finally block closes this manager's connection only if it is still open, so the
            // method keeps no connection open when it returns or throws.
            SDE.Data.DBManager dbManager = DataAccess.GetDbManager();
            try
            {
                // Create Command and parameters
                IDbCommand dbCommand = dbManager.CreateDBCommand(@"SELECT ""SEQUENCE"", ""BRSERVER"", ""MAILBOXTYPE"", ""MAILSERVER"", ""SSL"", ""PORT"", ""TRACE"", ""ACTIVE"", ""USERID"", ""PASSWORD"" FROM ""MAILBOXINFO"" WHERE ""BRSERVER"" = ?BRSERVER ORDER BY ""SEQUENCE"" ");
                // The server name is bound as a parameter rather than placed in the SQL text.
                dbManager.CreateDBParameter(dbCommand, "?BRSERVER", brServer);

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row becomes one MailBox built from the reader's current row, and
                        // rows arrive in SEQUENCE order.
                        boxes.Add(new MailBox(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one raised while reading rows, reaches the caller as a
                // new Exception that carries only the inner message after the prefix.
                throw new Exception(@"GetDBManager failed: " + ex.Message);
            }
            finally
            {
                if (dbManager != null && dbManager.dbConnection != null && dbManager.dbConnection.State != System.Data.ConnectionState.Closed)
                {
                    dbManager.CloseConnection();
                }
            }

            return boxes;
        }

        public IList<Report> GetPreviewReports(int moduleId, int categoryId)
        {
            using (Reporting.Reporting reporting = new Reporting.Reporting(ApplicationContext))
            {
                // Asks the reporting component for only fields 1 and 5 of each report; the
                // Reporting instance is disposed when the using block ends.
                DataAccess.RetrieveContext rp = new DataAccess.RetrieveContext() { Fields = new int[] { 1, 5 } };
                return reporting.GetPrintPreviewReports(moduleId, categoryId, rp);
            }
        }

        /// <summary>
        /// Gets the mail box.
        /// </summary>
        /// <param name="id">The ID of the Mail Box.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public MailBox GetMailBox(int id)
        {
            // Same open, query and close pattern as GetMailBoxes, but it matches a single SEQUENCE
            // value.
            SDE.Data.DBManager dbManager = DataAccess.GetDbManager();
            try
            {
                // Create Command and parameters
                IDbCommand dbCommand = dbManager.CreateDBCommand(@"SELECT ""SEQUENCE"", ""BRSERVER"", ""MAILBOXTYPE"", ""MAILSERVER"", ""SSL"", ""PORT"", ""TRACE"", ""ACTIVE"", ""USERID"", ""PASSWORD"" FROM ""MAILBOXINFO"" WHERE ""SEQUENCE"" = ?SEQUENCE ");
                dbManager.CreateDBParameter(dbCommand, "?SEQUENCE", id);

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    // Returns null when no row has the id; the finally block still closes the
                    // connection after this return.
                    return reader.Read() ? new MailBox(reader) : null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"GetDBManager failed: " + ex.Message);
            }
            finally
            {
                if (dbManager != null && dbManager.dbConnection != null && dbManager.dbConnection.State != System.Data.ConnectionState.Closed)
                {
                    dbManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Builds the mail box.
        /// </summary>
        /// <returns></returns>
        public MailBox BuildMailBox()
        {
            // Returns a new MailBox without touching the database; PersistMailBox later decides
            // between insert and update from its IsNew flag.
            return new MailBox();
        }

        /// <summary>
        /// Persists the mail box.
        /// </summary>
        /// <param name="mailBox">The mail box.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public MailBox PersistMailBox(MailBox mailBox)
        {
            // A new mailbox is inserted with the SQL below and an existing one is updated with the
            // mailbox's own UpdateSql; both use the parameters bound by CreateParameters.
            SDE.Data.DBManager dbManager = DataAccess.GetDbManager();
            try
            {
                // Create Command and parameters
                IDbCommand dbCommand = dbManager.CreateDBCommand(mailBox.IsNew ? @"INSERT INTO ""MAILBOXINFO""
                    (""SEQUENCE"", ""BRSERVER"", ""MAILBOXTYPE"", ""MAILSERVER"", ""USERID"", ""PASSWORD"", ""SSL"", ""PORT"", ""TRACE"", ""ACTIVE"")
                    VALUES (?SEQUENCE, ?BRSERVER, ?MAILBOXTYPE, ?MAILSERVER, ?USERID, ?MAILPASSWORD, ?SSL, ?PORT, ?MAILTRACE, ?ACTIVE);" : mailBox.UpdateSql);

                // A new mailbox gets its SEQUENCE from GetNextRecNum on this manager before the
                // insert; an existing one keeps its Id. The same value is used to re-read the row
                // afterwards.
                int mailBoxId = mailBox.IsNew ? mailBox.GetNextRecNum(dbManager) : mailBox.Id;

                using (Administration.Services services = new Administration.Services(ApplicationContext))
                {
                    // The mailbox is stored under the mail service's server name. If GetService
                    // returns null, reading ServerName throws, and the catch below wraps that
                    // exception.
                    ServiceInfo serviceInfo = services.GetService(ServiceType.Mail);

                    mailBox.CreateParameters(serviceInfo.ServerName,
                        mailBoxId,
                        dbManager,
                        ref dbCommand);
                }

                // Zero affected rows counts as failure. That exception is itself caught below, so
                // for id 12 the caller sees "GetDBManager failed: Failed to Persist record: 12".
                if (dbCommand.ExecuteNonQuery() <= 0)
                {
                    throw new Exception(@"Failed to Persist record: " + mailBoxId);
                }

                // Re-reads the stored row, so the caller gets values as saved. GetMailBox takes a
                // manager from DataAccess.GetDbManager as well and closes its connection in its
                // own finally block.
                return GetMailBox(mailBoxId);
            }
            catch (Exception ex)
            {
                throw new Exception(@"GetDBManager failed: " + ex.Message);
            }
            finally
            {
                if (dbManager?.dbConnection != null && dbManager.dbConnection.State != System.Data.ConnectionState.Closed)
                {
                    dbManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Deletes the mail boxes.
        /// </summary>
        /// <param name="ids">The identifiers.</param>
        /// <exception cref="System.Exception"></exception>
        public void DeleteMailBoxes(IList<int> ids)
        {
            SDE.Data.DBManager dbManager = DataAccess.GetDbManager();
            try
            {
                // The ids are written into the statement as a comma-separated list. For ids 3 and
                // 7 the statement ends with IN (3, 7);.
                IDbCommand dbCommand = dbManager.CreateDBCommand($@"DELETE FROM ""MAILBOXINFO"" WHERE ""SEQUENCE"" IN ({string.Join(", ", ids)});");
            
                // Fails when no row was deleted, so a list made only of ids that no longer exist
                // raises an exception instead of returning quietly.
                if (dbCommand.ExecuteNonQuery() <= 0)
                {
                    throw new Exception(@"Failed to Delete record(s): " + string.Join(", ", ids));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"GetDBManager failed: " + ex.Message);
            }
            finally
            {
                if (dbManager?.dbConnection != null && dbManager.dbConnection.State != System.Data.ConnectionState.Closed)
                {
                    dbManager.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <param name="parentId">The parent identifier.</param>
        /// <param name="showInActive">If false then don't show inactive (disabled) categories</param>
        /// <returns></returns>
        public IList<Category> GetCategories(int parentId = 0, bool showInActive = true)
        {
            // A parentId of 0 selects categories whose parent field is null, that is, top-level
            // categories. Any other value matches that parent exactly; for 12 the filter is
            // "<parent field>" = 12.
            string fieldName = GetModuleField<Category>((int)CategoryField.Parent).name;
            string filter = parentId == 0 ?
                string.Format(IsNullFilterFormat, fieldName) :
                $@"""{fieldName}"" = {parentId}";
            return GetCategories(filter, showInActive);
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <param name="filter">SQL query filter.</param>
        /// <param name="showInActive">If false then don't show inactive (disabled) categories</param>
        /// <returns></returns>
        public IList<Category> GetCategories(string filter, bool showInActive = true)
        {
            // By default disabled categories are included. Only when showInActive is false is a
            // disabled = 0 condition appended to the given filter with AndFilter.
            if (!showInActive)
            {
                var isDisabledFieldName = GetModuleField<Category>((int)CategoryField.IsDisabled).name;
                filter += AndFilter + string.Format(@"""{0}"" = {1}", isDisabledFieldName, 0);
            }
            return DataAccess.RetrieveObjects<Category>(filter);
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <param name="id">The ID of the category.</param>
        /// <returns></returns>
        public Category GetCategory(int id)
        {
            // Builds the filter "id = X" AND "disabled = 0", so a disabled category is not matched
            // even by its exact id. The {0} inside the interpolated string is the literal integer
            // 0, because interpolation happens before string.Format sees the text.
            var idField = GetModuleField<Category>((int)CategoryField.Id);
            var isDisabledField = GetModuleField<Category>((int)CategoryField.IsDisabled);

            string filter = string.Format(
              AndFilterFormat,
              $@"""{idField.name}"" = {id}",
              $@"""{isDisabledField.name}"" = {0}");

            return DataAccess.RetrieveObject<Category>(filter);
        }

        /// <summary>
        /// Gets the Location.
        /// </summary>
        /// <param name="id">The ID of the Location.</param>
        /// <returns></returns>
        public Location GetLocation(int id)
        {
            // Same id-and-not-disabled filter as GetCategory, applied to the Location module's
            // fields.
            var idField = GetModuleField<Location>((int)LocationField.Id);
            var isDisabledField = GetModuleField<Location>((int)LocationField.IsDisabled);

            string filter = string.Format(
              AndFilterFormat,
              $@"""{idField.name}"" = {id}",
              $@"""{isDisabledField.name}"" = {0}");

            return DataAccess.RetrieveObject<Location>(filter);
        }

        /// <summary>
        /// Gets the Department.
        /// </summary>
        /// <param name="id">The ID of the Department.</param>
        /// <returns></returns>
        public Department GetDepartment(int id)
        {
            // Same id-and-not-disabled filter as GetCategory, applied to the Department module's
            // fields.
            var idField = GetModuleField<Department>((int)DepartmentField.Id);
            var isDisabledField = GetModuleField<Department>((int)DepartmentField.IsDisabled);

            string filter = string.Format(
              AndFilterFormat,
              $@"""{idField.name}"" = {id}",
              $@"""{isDisabledField.name}"" = {0}");

            return DataAccess.RetrieveObject<Department>(filter);
        }

        /// <summary>
        /// Gets the User.
        /// </summary>
        /// <param name="id">The ID of the User.</param>
        /// <returns></returns>
        public TrackIt.Core.DAL.BOM.Administration.User GetUser(int id)
        {
            // Same id-and-not-disabled filter as GetCategory, applied to the User module's fields,
            // so disabled users are not returned.
            var idField = GetModuleField<TrackIt.Core.DAL.BOM.Administration.User>((int)UserField.Id);
            var isDisabledField = GetModuleField<TrackIt.Core.DAL.BOM.Administration.User>((int)UserField.IsDisabled);

            string filter = string.Format(
              AndFilterFormat,
              $@"""{idField.name}"" = {id}",
              $@"""{isDisabledField.name}"" = {0}");

            return DataAccess.RetrieveObject<TrackIt.Core.DAL.BOM.Administration.User>(filter);
        }

        /// <summary>
        /// Gets the category path.
        /// </summary>
        /// <param name="id">The category identifier.</param>
        /// <returns></returns>
        public IList<int> GetCategoryPath(int id)
        {
            var path = new List<int>();
            // The recursive query starts at the category row and climbs one parent per step. Each
            // recursive row's SEQUENCE column holds the parent reached. For category 9 with parent
            // 4, whose parent is 1 with no parent, the rows give 9, 4 and 1. The result includes
            // the starting id and each ancestor; DISTINCT gives no guaranteed order.
            string query = $@"WITH cats AS (SELECT Parent, SEQUENCE FROM _SMDBA_._CATEGORIES_ WHERE SEQUENCE = {id} UNION ALL SELECT t.Parent, d.Parent FROM _SMDBA_._CATEGORIES_ t INNER JOIN cats  AS d ON t.SEQUENCE = d.Parent) SELECT DISTINCT SEQUENCE from cats;";
            DataAccess.ExecuteSqlQuery(ApplicationContext, query, x =>
            {
                // The first column of each row is the category sequence. The callback returns
                // false for every row.
                path.Add(Convert.ToInt32(x[0]));
                return false;
            });
            return path;
        }

        /// <summary>
		/// Gets the translations by message cause type
		/// </summary>
		/// <param name="msgType"></param>
		/// <param name="langId"></param>
		/// <returns></returns>
		public List<TranslationsConfiguration> GetTranslationByMessageType(int msgType, int langId)
        {
            string msgTypeFieldName = GetModuleField<TranslationsConfiguration>((int)TranslationsConfigurationField.MessageCauseType).name;
            string languageIdField = GetModuleField<TranslationsConfiguration>((int)TranslationsConfigurationField.LanguageId).name;

            // Matches both the message cause type and the language, so each call yields
            // translations for a single language.
            string filter = string.Format(AndFilterFormat, $@"""{msgTypeFieldName}"" = {msgType}", $@"""{languageIdField}"" = {langId}");

            // The cast requires RetrieveObjects to return an actual
            // List<TranslationsConfiguration>; any other IList implementation would make the cast
            // throw.
            return (List<TranslationsConfiguration>)DataAccess.RetrieveObjects<TranslationsConfiguration>(filter);
        }

        /// <summary>
        /// Gets the languages.
        /// </summary>
        /// <returns></returns>
        public List<Languages> GetLanguages()
        {
            // Retrieves every language with no filter; it uses the same List cast as
            // GetTranslationByMessageType.
            return (List<Languages>)DataAccess.RetrieveObjects<Languages>();
        }

        /// <summary>
        /// Gets the system settings sm sys flags.
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSystemSettingsSmSysFlags()
        {
            Hashtable SmSysFlagsHashTable = new Hashtable();
            var smSysFlagsObject = GetSysSettingFlagsFields();

            for (int i = 0; i < smSysFlagsObject.Length; i++)
            {
                // These two flag names are stored as booleans from isOptionEnabled, while every
                // other flag is stored as its option value. A name listed twice keeps the last
                // value written.
                if (smSysFlagsObject[i] == "EnableWordWrapping" || smSysFlagsObject[i] == "DisableNewButton")
                {
                    SmSysFlagsHashTable[smSysFlagsObject[i]] = ApplicationContext.FeatureManager.isOptionEnabled(smSysFlagsObject[i]);
                }
                else
                {
                    SmSysFlagsHashTable[smSysFlagsObject[i]] = ApplicationContext.FeatureManager.getOptionValue(smSysFlagsObject[i]);
                }
            }

            return SmSysFlagsHashTable;
        }

        /// <summary>
        /// Gets the system settings nam sys properties.
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSystemSettingsNamSysProperties()
        {
            Hashtable NamSysPropertiesHashTable = new Hashtable();

            string[] sysPropertyFields;

            // Each listed property name becomes a Hashtable key whose value is read through
            // GetSysProp.
            sysPropertyFields = GetSysSettingPropertyFields();

            for (int i = 0; i < sysPropertyFields.Length; i++)
            {
                NamSysPropertiesHashTable[sysPropertyFields[i]] = GetSysProp(sysPropertyFields[i]);
            }

            return NamSysPropertiesHashTable;
        }

        /// <summary>
        /// Gets the system IA settings.
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSystemIASettings()
        {
            Hashtable NamSysPropertiesHashTable = new Hashtable();

            string[] sysIAPropertyFields;

            // Same name-to-value mapping as GetSystemSettingsNamSysProperties, over the IA
            // property name list.
            sysIAPropertyFields = GetSysIASettingPropertyFields();

            for (int i = 0; i < sysIAPropertyFields.Length; i++)
            {
                NamSysPropertiesHashTable[sysIAPropertyFields[i]] = GetSysProp(sysIAPropertyFields[i]);
            }

            return NamSysPropertiesHashTable;
        }

        /// <summary>
        /// Gets the monitor configuration nam sys properties.
        /// </summary>
        /// <param name="responseUrl">The response URL.</param>
        /// <param name="isJobMonitor">if set to <c>true</c> [is job monitor].</param>
        /// <returns></returns>
        public Hashtable GetMonitorConfigNamSysProperties(string responseUrl, bool isJobMonitor)
        {
            Hashtable namSysPropertiesHashTable = new Hashtable();
            // The job monitor and the mail monitor each read their own property name list.
            string[] sysPropertyFields = isJobMonitor ? GetJobMonitorPropertyFields() : GetMailMonitorPropertyFields();
            // Stays empty when no monitor service is found, so the ServiceState entry is then an
            // empty string and ParamJob is not set.
            string serviceStateObject = "";

            for (int i = 0; i < sysPropertyFields.Length; i++)
            {
                namSysPropertiesHashTable[sysPropertyFields[i]] = GetSysProp(sysPropertyFields[i]);
            }

            using (Administration.Services services = new Administration.Services(ApplicationContext))
            {
                ServiceInfo monitorService = services.GetService(isJobMonitor ? ServiceType.Job : ServiceType.Mail);

                if (monitorService != null)
                {
                    // The job parameters are stored per server under namMBLQParams|<server>|job.
                    namSysPropertiesHashTable["ParamJob"] = GetSysProp($"namMBLQParams|{monitorService.ServerName}|job");
                    // Encodes the service type and state as integers in the form "type,state;". A
                    // service whose type converts to 2 and state to 1 gives "2,1;".
                    serviceStateObject = ((int)monitorService.ServiceType) + "," + ((int)monitorService.ServiceState) + ";";
                }

                namSysPropertiesHashTable[BusinessRuleSettingsConstants.ServiceState] = serviceStateObject;

                // The ToString calls below need namMBLResponseURL, namMBLSSDResponseURL and
                // namMBLMailParams to have been filled with non-null values by the loop above.
                if (!isJobMonitor) // Mail Monitor
                {
                    // Auto update persist Endpoint URLs
                    if (string.IsNullOrEmpty(namSysPropertiesHashTable["namMBLResponseURL"].ToString()) &&
                        string.IsNullOrEmpty(namSysPropertiesHashTable["namMBLSSDResponseURL"].ToString()))
                    {
                        // The mail parameters are a comma-separated list, and the fifth entry
                        // decides whether the URL may be filled in automatically.
                        string[] mailParamValues = namSysPropertiesHashTable["namMBLMailParams"].ToString().Split(',');

                        // With "a,b,c,d,0" the fifth entry is "0", so the URL is filled and saved.
                        // With "a,b,c,d,1", or with fewer than five entries, nothing changes.
                        if (mailParamValues.Length >= 5 && mailParamValues[4] != "1")
                        {
                            namSysPropertiesHashTable["namMBLResponseURL"] = responseUrl;
                            // Saves the whole table, now holding the new response URL, so the
                            // returned table matches what was stored.
                            PersistMonitorConfigSettings(namSysPropertiesHashTable, isJobMonitor);
                        }
                    }
                }
            }

            return namSysPropertiesHashTable;
        }

        public object GetServiceManagementServiceSettings()
        {
            using (Administration.Services services = new Administration.Services(ApplicationContext))
            {
                var smConfigData = services.GetService(ServiceType.ServiceManagement);
                // Wraps the mail-management service info in RestApiResults; a null service is
                // wrapped as it is.
                return new RestApiResults<ServiceInfo>(smConfigData);
            }
        }

        public object GetServiceInfo(int type)
        {
            using (Administration.Services services = new Administration.Services(ApplicationContext))
            {
                // The integer is cast to ServiceType unchecked, so any value reaches GetService.
                var smConfigData = services.GetService((ServiceType)type);
                return new RestApiResults<ServiceInfo>(smConfigData);
            }
        }

        public EmailSettings GetEmailSettings(bool isTestMode = false)
        {
            using (Administration.Services services = new Administration.Services(ApplicationContext))
            {
                ServiceInfo serviceInfo = services.GetService(ServiceType.Mail);

                // The service lookup happens inside the using block, and the overload below builds
                // the settings from it.
                return GetEmailSettings(serviceInfo, isTestMode);
            }
        }

        public EmailSettings GetEmailSettings(ServiceInfo serviceInfo, bool isTestMode = false)
        {
            if (serviceInfo != null)
            {
                // The sender address is kept per mail server under
                // namMBLQParams|<server>|mailsmtp; GetSmtpConfigValues receives it with the
                // test-mode flag.
                string prefix = $@"namMBLQParams|{serviceInfo.ServerName}|";
                string emailFromAddress = GetSysProp(prefix + "mailsmtp");

                return new EmailSettings(GetSmtpConfigValues(emailFromAddress, isTestMode));
            }

            // Returns null when there is no service, without reading any SMTP values.
            return null;
        }

        public void SaveEmailSettings(SmtpSettings smtpSettings)
        {
            using (Administration.Services services = new Administration.Services(ApplicationContext))
            {
                IMSysProps sysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;
                ServiceInfo serviceInfo = services.GetService(ServiceType.Mail);

                // The from address is kept per mail server, so with no mail service it is not
                // stored; the settings below still are.
                if (serviceInfo != null)
                {
                    string prefix = $@"namMBLQParams|{serviceInfo.ServerName}|";

                    // A sequence above zero means the property already exists and is updated;
                    // otherwise it is added. SMTPCONFIG below uses the same rule.
                    if (sysProps.GetSequenceByName(prefix + "mailsmtp") > 0)
                    {
                        sysProps.set_SysProp(prefix + "mailsmtp", smtpSettings.FromAddress);
                    }
                    else
                    {
                        sysProps.AddNew(prefix + "mailsmtp", smtpSettings.FromAddress);
                    }
                }

                // namMBLMailAppendReplyTo = 1
                sysProps.set_SysProp("namMBLMailAppendReplyTo", "1");

                // A password equal to this asterisk string is replaced by the password from the
                // current SMTP configuration, read with test mode on. This keeps the stored
                // password instead of overwriting it with asterisks, and it must happen before
                // txtValue[5] is built.
                if (smtpSettings.Password == "*************")
                {
                    smtpSettings.Password = GetSmtpConfigValues(smtpSettings.FromAddress, true).Password;
                }

                // SMTPCONFIG is written only when a mail server is given; with a blank server only
                // the sender address and the reply-to flag change.
                if (!string.IsNullOrWhiteSpace(smtpSettings.MailServer))
                {
                    // The six comma-joined fields are server, port, security type as an integer,
                    // authenticate as 1 or 0, and the SetWorker2 results for user and password.
                    // Server mail1 on port 587 with security 1 and authentication gives
                    // "mail1,587,1,1,<user value>,<password value>".
                    string[] txtValue = new string[6];

                    txtValue[0] = smtpSettings.MailServer;
                    txtValue[1] = smtpSettings.Port.ToString();
                    txtValue[2] = ((int)smtpSettings.SecurityType).ToString();
                    txtValue[3] = smtpSettings.Authenticate ? "1" : "0";

                    // The wrapper's using block ends the use of the COM worker once both values
                    // are produced.
                    using (ComObjectWrapper<NAMWORKLib.NamWorker> namWorkerWrapper = ComObjectWrapper.Wrap(new NAMWORKLib.NamWorker()))
                    {
                        txtValue[4] = namWorkerWrapper.GetObject().SetWorker2(smtpSettings.User);
                        txtValue[5] = namWorkerWrapper.GetObject().SetWorker2(smtpSettings.Password);
                    }

                    if (sysProps.GetSequenceByName("SMTPCONFIG") > 0)
                    {
                        sysProps.set_SysProp("SMTPCONFIG", string.Join(",", txtValue));
                    }
                    else
                    {
                        sysProps.AddNew("SMTPCONFIG", string.Join(",", txtValue));
                    }
                }

                // After the properties are written, a SysProps sync change is sent through
                // SyncChanges, as in the other save methods.
                SyncChangesObject syncToWorkers = new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}");
                SyncChanges(syncToWorkers);
            }
        }


        /// <summary>
        /// Saves the namMBLSSDResponseURL settings.
        /// </summary>
        /// <param name="strnamMBLSSDResponseURL">The string namMBLSSDResponseURL.</param>
        public void SaveNamMBLSSDResponseURL(string strnamMBLSSDResponseURL)
        {
            try
            {
                IMSysProps sysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;

                // Unlike SaveEmailSettings, the value is set directly, with no check for whether
                // the property exists.
                sysProps.set_SysProp("namMBLSSDResponseURL", strnamMBLSSDResponseURL);

                SyncChangesObject syncToWorkers = new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}");
                SyncChanges(syncToWorkers);
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on, so the caller knows the URL was not saved or
                // not synced.
                Log.Error($"Error while saving Self Service Response URL: {ex.ToString()}");
                throw;
            }
        }

        /// <summary>
        /// Gets the form template.
        /// </summary>
        /// <param name="id">The ID of the form template.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate GetFormTemplate(int id, string name)
        {
            string filter;

            // A non-empty name takes precedence and the id is ignored; only when the name is null
            // or empty is the template matched by sequence.
            if (!string.IsNullOrEmpty(name))
            {
                string fieldName = GetModuleField<TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate>((int)FormTemplateField.Name).name;
                filter = $@"""{fieldName}"" = {StringHelper.GetSafeString(name)}";
            }
            else
            {
                filter = string.Format(MatchBySequenceFilterFormat, id);
            }

            return DataAccess.RetrieveObject<TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate>(filter);
        }
        public IList<TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate> GetFormTemplate(int moduleSequence)
        {
            // Returns the templates of the given module that are not disabled, using field names
            // from the IncidentTemplate module.
            var moduleSequenceFieldname = GetModuleField<IncidentTemplate>((int)IncidentTemplateField.ModuleSequence).name;
            var isDisabledFieldname = GetModuleField<IncidentTemplate>((int)IncidentTemplateField.IsDisabled).name;

            string filter = string.Format(
            AndFilterFormat,
                $@"""{moduleSequenceFieldname}"" = {moduleSequence}",
                $@"""{isDisabledFieldname}"" = {0}");


            return DataAccess.RetrieveObjects<TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate>(filter);
        }

        /// <summary>
        /// Persists the form template.
        /// </summary>
        /// <param name="formTemplate">The form template.</param>
        /// <param name="selectedTempId">selected template id.</param>
        /// <param name="vParams">The v parameters.</param>
        /// <param name="vOptions">The v options.</param>
        /// <returns></returns>
        public TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate PersistFormTemplate(TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate formTemplate, int selectedTempId, NAMDATALib.MData vParams = null, NAMDATALib.MData vOptions = null)
        {
            TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate oformTemplateAfterPersist = DataAccess.PersistObject<TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate>(formTemplate, vParams, vOptions);

            // Template access is updated only when AllGroup is 0 on the persisted template. It
            // uses the persisted Id, so a newly inserted template already has its id here.
            if(oformTemplateAfterPersist.AllGroup == 0)
            {
                formTemplate.UpdateTemplateAccess(DataAccess.GetDbManager(), oformTemplateAfterPersist.Id, selectedTempId);
            }

            return oformTemplateAfterPersist;
        }

        /// <summary>
        /// Get restricted email properties form the db.
        /// </summary>
        public string GetRestrictedEmailProperties()
        {
            // Returns the stored string in the same users|addresses|subjects form that
            // SaveRestrictedEmailProperties writes.
            return GetSysProp("EmailFilters");
        }
        /// <summary>
        /// Save the restricted email properties.
        /// </summary>
        /// <returns></returns>
        public void SaveRestrictedEmailProperties(dynamic jsonSysPropertyConfigInfo)
        {
            // save the data to db.
            IMSysProps sysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;

            // The three values are joined with '|' in a fixed order. Users "a;b", an empty address
            // list and subject "x" give "a;b||x".
            sysProps.set_SysProp("EmailFilters", $"{jsonSysPropertyConfigInfo["RestrictedEmailUsers"]}|{jsonSysPropertyConfigInfo["RestrictedEmailAddress"]}|{jsonSysPropertyConfigInfo["RestrictedEmailSubjects"]}");
            SyncChangesObject syncToWorkers = new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}");
            SyncChanges(syncToWorkers);
        }
    }
}
