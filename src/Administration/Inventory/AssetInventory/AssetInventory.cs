/*
 * Connects the inventory area to a BCM server. It reads and writes the BCM connection settings as
 * system properties, checks BCM user credentials and BCM SQL connectivity, and sends device
 * requests through an IDiscoveryBase. Stored password properties pass through a NamWorker COM
 * object, using SetWorker2 when saving and GetWorker2 when reading, and each worker is released in
 * a finally block. GetAssetDevice, RetireAsset and GetConnectionToken first call
 * IsBcmClientConfigured, which rebuilds the configuration from system properties and validates the
 * user against the server. They then use the injected _discovery for the actual requests. Failures
 * surface as InventoryException codes, as plain exceptions carrying a response's ErrorMsg, or as a
 * false result from the configuration checks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using DevExpress.DataProcessing;
using Newtonsoft.Json;
using NAMMETADATALib;
using NAMWORKLib;
using TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.Reporting;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetInventory
{
    public class AssetInventory : Inventory
    {

        #region BCMConfig.EF Settings
        /// <summary>
        /// Keys of the BCM master server settings. GetBCMConfiguration reads them and
        /// UpdateBCMConfiguration writes them under the same names, so any change must be made in
        /// both places.
        /// </summary>
        private const string BCMMASTERSERVER = "bcmMasterSettings|Server";

        private const string BCMMASTERPORT = "bcmMasterSettings|Port";

        private const string BCMMASTERSSLENABLE = "bcmMasterSettings|SSLEnabled";

        private const string BCMMASTERUSERNAME = "bcmMasterSettings|User";

        private const string BCMMASTERPASSWORD = "bcmMasterSettings|Password";
        #endregion

        /// <summary>
        /// Discovery client used by GetAssetDevice, RetireAsset and the BCM API requests. Only the
        /// two-argument constructor assigns it, so those members need an instance built with that
        /// constructor.
        /// </summary>
        private readonly IDiscoveryBase _discovery;

        #region Constructors   
        public AssetInventory(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public AssetInventory(IDiscoveryBase discovery, ApplicationContext applicationContext) : this(applicationContext)
        {
            _discovery = discovery;
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Checks whether Bcm client is configured
        /// </summary>
        /// <returns></returns>
        public bool IsBcmClientConfigured()
        {
            // Stays false when no configuration is present or when any step throws, because the
            // exception is logged and not rethrown.
            bool isConfigured = false;
            try
            {
                WebAPIConfiguration configuration = GetBCMConfiguration();

                // Skips the server round trip when the stored settings are incomplete, so an
                // unconfigured system answers false without a network call.
                if (configuration.IsConfigurationPresent())
                {
                    // Check for the validity of user
                    string errorCode;
                    isConfigured = CheckIfUserIsValid(configuration, out errorCode);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return isConfigured;
        }

        /// <summary>
        /// Gets BCM EF settings
        /// </summary>
        /// <returns></returns>
        public WebAPIConfiguration GetBCMConfiguration()
        {
            // Returned even when reading fails partway: fields set before the exception keep their
            // values and the rest keep their defaults.
            WebAPIConfiguration configuration = new WebAPIConfiguration();

            try
            {
                configuration.URL = GetSysProp(BCMMASTERSERVER);
                string port = GetSysProp(BCMMASTERPORT);
                configuration.Port = string.IsNullOrEmpty(port) ? string.Empty : port;
                string sslRequired = GetSysProp(BCMMASTERSSLENABLE);
                // The SSL flag is stored as a numeric string. "1" gives true, "0" gives false, and
                // an empty value gives false. A non-numeric value makes Convert.ToInt32 throw,
                // which the outer catch logs, so the remaining fields stay unset.
                configuration.SSLRequired = !string.IsNullOrEmpty(sslRequired) ? Convert.ToBoolean(Convert.ToInt32(sslRequired)) : false;
                configuration.UserName = GetSysProp(BCMMASTERUSERNAME);
                // Created just before its own try, so the finally below always releases it.
                NamWorker namWorker = new NamWorkerClass();
                try
                {
                    // The stored password property is passed through GetWorker2 before it goes
                    // into the configuration; the worker is released whether or not this call
                    // throws.
                    configuration.Password = namWorker.GetWorker2(GetSysProp(BCMMASTERPASSWORD));
                }
                finally
                {
                    if (Marshal.IsComObject(namWorker)) Marshal.ReleaseComObject(namWorker);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return configuration;
        }

        /// <summary>
        /// Gets BCM database connection settings
        /// </summary>
        /// <returns></returns>
        public BcmDbSettings GetBcmDbSettings()
        {
            return BcmSqlReportDataSource.GetBcmDbSettings(ApplicationContext);
        }

        /// <summary>
        /// Updates the BCM configuration in EF
        /// </summary>
        /// <param name="configuration">BCM configuration</param>
        /// <returns></returns>
        public bool UpdateBCMConfiguration(dynamic configuration)
        {
            try
            {
                // The cast exposes the indexed SysProp setter used for every key below.
                IMSysProps sysProperti = (IMSysProps)ApplicationContext.MetaData.SysProps;
                sysProperti.SysProp[BCMMASTERSERVER] = configuration.bcmServerName;
                sysProperti.SysProp[BCMMASTERPORT] = configuration.bcmHTTPPort.ToString();
                // Stored as received. GetBCMConfiguration later parses it as an integer and
                // ConnectBCM compares it with "1", so the value is expected to be "1" or "0".
                sysProperti.SysProp[BCMMASTERSSLENABLE] = configuration.bcmSSLEnable;
                sysProperti.SysProp[BCMMASTERUSERNAME] = configuration.bcmDBUserName;
                sysProperti.SysProp["bcmDbSettings|Server"] = configuration.bcmDbSettingsServer;
                sysProperti.SysProp["bcmDbSettings|Database"] = configuration.bcmDbSettingsDatabase;
                sysProperti.SysProp["bcmDbSettings|User"] = configuration.bcmDbSettingsUser;

                NamWorker namWorker = new NamWorkerClass();
                try
                {
                    // A password is overwritten only when a new value arrives. Null, or the
                    // WebAPIConfiguration.PasswordMask value echoed back, leaves the saved
                    // property as it is.
                    if (configuration.bcmDBPassword != null && configuration.bcmDBPassword != WebAPIConfiguration.PasswordMask)
                    {
                        sysProperti.SysProp[BCMMASTERPASSWORD] = namWorker.SetWorker2(configuration.bcmDBPassword);
                    }

                    if (configuration.bcmDbSettingsPassword != null && configuration.bcmDbSettingsPassword != WebAPIConfiguration.PasswordMask)
                    {
                        sysProperti.SysProp["bcmDbSettings|Password"] = namWorker.SetWorker2(configuration.bcmDbSettingsPassword);
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(namWorker)) Marshal.ReleaseComObject(namWorker);
                }


                // Records the system-property change with sequence 0. It is reached only if every
                // assignment above succeeded.
                SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));

                return true;
            }
            catch (Exception ex)
            {
                // Any failure goes to the caller, so unlike IsBcmClientConfigured this method
                // either returns true or throws; it never returns false.
                throw ex;
            }
        }

        /// <summary>
        /// Connects BCM
        /// Gets the configuration information, Build WebAPI Configuration, and
        /// Check for the validity of the user.
        /// </summary>
        /// <returns></returns>
        public bool ConnectBCM(dynamic bcmConfigInfo, out string errorCode)
        {
            // Built from the submitted values instead of the stored properties, so settings can be
            // checked before they are saved.
            WebAPIConfiguration configuration = new WebAPIConfiguration();

            try
            {
                configuration.UserName = bcmConfigInfo.bcmDBUserName;
                configuration.Password = bcmConfigInfo.bcmDBPassword;
                configuration.Port = Convert.ToString(bcmConfigInfo.bcmHTTPPort);
                configuration.URL = bcmConfigInfo.bcmServerName;
                // Here SSL is true only for the exact string "1", unlike the integer parse in
                // GetBCMConfiguration.
                configuration.SSLRequired = bcmConfigInfo.bcmSSLEnable == "1";

                // When IsPasswordChanged reports false, the stored BCM password (after GetWorker2)
                // replaces the submitted one, so a check can run without retyping it.
                if (!configuration.IsPasswordChanged)
                {
                    NamWorker namWorker = new NamWorkerClass();
                    try
                    {
                        configuration.Password = namWorker.GetWorker2(GetSysProp(BCMMASTERPASSWORD));
                    }
                    finally
                    {
                        if (Marshal.IsComObject(namWorker)) Marshal.ReleaseComObject(namWorker);
                    }
                }

                // errorCode comes from CheckIfUserIsValid; any exception before this line reaches
                // the caller instead.
                return CheckIfUserIsValid(configuration, out errorCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Test bcm database connectivity
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Returns true if connection is successful</returns>
        public bool TestBcmDbConnection(dynamic configuration, out string errorCode)
        {
            // Both outcomes start as success; only the failure paths below change them.
            errorCode = null;
            bool connectedSuccessfully = true;
            try
            {
                dynamic sqlPassword = configuration.bcmDbSettingsPassword;
                // The mask value means the saved database password should be used, so it is read
                // from system properties through GetWorker2 instead.
                if (sqlPassword == WebAPIConfiguration.PasswordMask)
                {
                    NamWorker namWorker = new NamWorkerClass();
                    try
                    {
                        sqlPassword = namWorker.GetWorker2(GetSysProp("bcmDbSettings|Password"));
                    }
                    finally
                    {
                        if (Marshal.IsComObject(namWorker)) Marshal.ReleaseComObject(namWorker);
                    }
                }

                SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
                connStrBuilder.DataSource = configuration.bcmDbSettingsServer;
                connStrBuilder.InitialCatalog = configuration.bcmDbSettingsDatabase;
                connStrBuilder.UserID = configuration.bcmDbSettingsUser;
                // Build connection string
                connStrBuilder.Password = sqlPassword;
                // The connection is disposed when the block ends, so this check only opens it and
                // never keeps it.
                using (SqlConnection conn = new SqlConnection(connStrBuilder.ConnectionString))
                {
                    conn.Open();
                    // Open reports failure by throwing, which the catches below handle; this state
                    // check marks the result false if the connection is still not open.
                    if (conn.State != System.Data.ConnectionState.Open)
                    {
                        connectedSuccessfully = false;
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                connectedSuccessfully = false;
                // SQL errors report their Number as the code, so an error numbered 4060 gives
                // "4060". When Number is 0 the message text is used instead, because a zero code
                // says nothing.
                errorCode = sqlEx.Number == 0 ? sqlEx.Message : sqlEx.Number.ToString();
            }
            catch (Exception ex)
            {
                connectedSuccessfully = false;
                errorCode = ex.Message;
            }

            return connectedSuccessfully;
        }

        /// <summary>
        /// Check If user is a is valid
        /// </summary>
        /// <returns>Returns true if credentials are valid and has admin privileges</returns>
        public bool CheckIfUserIsValid(WebAPIConfiguration configuration, out string errorCode)
        {
            bool adminUser = false;
            errorCode = string.Empty;

            // A new DiscoveryBase is built from the given configuration instead of using
            // _discovery, so unsaved settings from ConnectBCM are checked against the server they
            // name.
            IDiscoveryBase discoveryApi = new DiscoveryBase(configuration, ApplicationContext.TrackItLanguage);

            if (configuration.IsConfigurationPresent())
            {
                // The AssetDiscovery is disposed after its single UserValidation call. When no
                // configuration is present, errorCode stays empty and the result stays false.
                using (AssetDiscovery.AssetDiscovery assetDiscovery = new AssetDiscovery.AssetDiscovery(discoveryApi, ApplicationContext))
                {
                    adminUser = assetDiscovery.UserValidation(configuration.UserName, out errorCode);
                }
            }

            return adminUser;
        }
        #endregion

        #region Asset - Comprehensive
        /// <summary>
        /// Gets the Asset Device
        /// Gets the Bcm Device for the given Asset, and returns if it is retired or doesn't support Remote Control or BCM agent is not installed.
        /// </summary>
        /// <param name="id">Asset Id</param>
        /// <returns></returns>
        public object GetAssetDevice(int id)
        {
            Asset asset = GetAsset(id);

            // If Asset is null - throw exception
            if (asset == null)
            {
                // A missing asset fails before any BCM call is made.
                throw new Exception($"Asset: {id} not found.");
            }

            // Check if BCM client is configured
            if (!IsBcmClientConfigured())
            {
                throw new InventoryException(InventoryErrorCode.BcmClientIsNotConfigured);
            }

            // The ImportInventory is disposed on every path, including the many exceptions thrown
            // inside.
            using (ImportInventory.ImportInventory importInventory = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
            {
                try
                {
                    // Gets Device Info
                    WebResponse<Result<List<BCMAssetInfo>>> webResponse = importInventory.GetBCMDeviceInfo(int.Parse(asset.AssetId));

                    // If Result is null then throw Exception
                    if (webResponse.Result == null)
                    {
                        // A null Result marks a failed request; its ErrorMsg becomes the exception
                        // message.
                        throw new Exception(webResponse.ErrorMsg);
                    }

                    // Get the device
                    BCMAssetInfo bcmAssetInfo = webResponse.Result.Values.FirstOrDefault();

                    // If Device is null then throw BcmAgentIsNotInstalled error
                    if (bcmAssetInfo == null)
                    {
                        throw new InventoryException(InventoryErrorCode.BcmAgentIsNotInstalled);
                    }

                    // The checks run in a fixed order: no device, then no DeviceGUID, then
                    // retired, then unsupported topology. The first match decides the error code.
                    if (string.IsNullOrEmpty(bcmAssetInfo.DeviceGUID))
                    {
                        throw new InventoryException(InventoryErrorCode.AssetIsNotDiscovered);
                    }

                    // If device is retired then throw OperationPerformedOnRetiredAsset error
                    if (bcmAssetInfo.TopologyType.Equals($"{DeviceTopologyTypes._DB_DEVTYPE_RETIRED_}"))
                    {
                        throw new InventoryException(InventoryErrorCode.OperationPerformedOnRetiredAsset);
                    }

                    // If device is not Master or Client then throw AssetDoesNotSupportRemoteControl error
                    if (
                        new List<string>
                            {
                                $"{DeviceTopologyTypes._DB_DEVTYPE_CLIENT_}", $"{DeviceTopologyTypes._DB_DEVTYPE_MASTER_}"
                            }
                            .IndexOf(bcmAssetInfo.TopologyType) == -1)
                    {
                        using (AgentRollout.AgentRollout agentRollout = new AgentRollout.AgentRollout(_discovery, ApplicationContext))
                        {
                            // Get the rollout type
                            List<AgentRolloutType> agentRolloutType = AgentRollout.AgentRollout.GetRolloutType(asset.OSVersion);

                            // Try perform agent rollout
                            if (agentRolloutType.Count > 0)
                            {
                                DeviceGroup deviceGroup = new DeviceGroup(_discovery);
                                foreach (AgentRolloutType type in agentRolloutType)
                                {
                                    // Each rollout type is assigned in turn. The first null
                                    // response or response with an ErrorMsg stops the loop with
                                    // AgentRolloutOnAssetFailed, and groups assigned earlier stay
                                    // assigned.
                                    WebResponse<Result<OperationResult>> response = deviceGroup.AssignAssetToInstallRolloutDeviceGroup(int.Parse(asset.AssetId), type);

                                    if (response == null || (response != null && !string.IsNullOrEmpty(response.ErrorMsg)))
                                    {
                                        throw new InventoryException(InventoryErrorCode.AgentRolloutOnAssetFailed);
                                    }
                                }

                                // If agent credentials not set throw AgentCredentialsNotConfigured
                                if (!agentRollout.CheckIfRolloutCredentials())
                                {
                                    throw new InventoryException(InventoryErrorCode.AgentCredentialsNotConfigured);
                                }

                                // Even after a successful assignment the call fails with this
                                // code, so the device is not returned while the rollout is
                                // pending.
                                throw new InventoryException(InventoryErrorCode.OperationBlockedDueToAgentRollout);
                            }
                        }

                        throw new InventoryException(InventoryErrorCode.AssetDoesNotSupportRemoteControl);
                    }

                    // Return device
                    return bcmAssetInfo;
                }
                catch (Exception ex)
                {
                    // Finds an HttpRequestException thrown directly or wrapped one level deep;
                    // deeper nesting is not found and falls through to the plain rethrow.
                    HttpRequestException httpRequestException = (ex as HttpRequestException) ?? (ex.InnerException as HttpRequestException);

                    if (httpRequestException != null)
                    {
                        // Prefers the inner exception's message, which usually holds the
                        // lower-level connection error, and falls back to the HTTP exception's own
                        // message.
                        Exception innerException = httpRequestException.InnerException ?? httpRequestException;

                        throw new InventoryException(InventoryErrorCode.BcmServerConnectionError, innerException.Message);
                    }

                    // All other exceptions pass through unchanged, including the
                    // InventoryExceptions thrown above.
                    throw;
                }
            }
        }

        /// <summary>
        /// Copy the existing asset
        /// </summary>
        /// <param name="id">Selected asset Id</param>
        /// <param name="name">Copy name</param>
        /// <returns></returns>
        public Asset CopyAsset(int id, string name)
        {
            // Clone makes a new asset under the given name from the loaded one; an unknown id
            // fails at the Clone call.
            Asset copiedAsset = GetAsset(id).Clone(name);

            // Persists the copy and passes the source id under the COLSEQVALB4COPY key as metadata
            // built by ToMData.
            return PersistAsset(copiedAsset, new List<Tuple<string, object>>
            {
                Tuple.Create<string, object>("COLSEQVALB4COPY", id)
            }.ToMData(), null, null, false);
        }

        /// <summary>
        /// Retire Asset
        /// Sets the LifeCycleStatus as Retired within the BCM Server and client DB
        /// and Sets the Retired Flag to remove the asset from the list view.
        /// </summary>
        /// <param name="asset">Asset</param>
        /// <returns></returns>
        public void RetireAsset(Asset asset)
        {
            // The configuration check comes before any server change, so an unconfigured system
            // changes nothing.
            if (!IsBcmClientConfigured())
            {
                throw new InventoryException(InventoryErrorCode.BcmClientIsNotConfigured);
            }

            // Parsed once and shared by both BCM requests.
            int assetId = int.Parse(asset.AssetId);

            //[1] Update asset financial attributes in BCM for retiring the asset
            WebResponse<DeviceData> webResponse = UpdateAssetFinancialAttributes(new DeviceFinancialAttributes
            {
                AssetID = assetId,
                LifeCycleStatus = LifeCycleStatus.Retired
            });

            // A failure here stops before step 2, so nothing else is changed.
            if (webResponse.Result == null)
            {
                throw new Exception(webResponse.ErrorMsg);
            }

            //[2]
            //Update retiredBy user in the BCM Server and set the ASsetType as 'Retired' in the BCM Server
            webResponse = new AssetScanner(_discovery).UpdateAssetAttribute(
                new DeviceAttributes
                {
                    AssetID = assetId,
                    RetiredBy = ApplicationContext.CurrentUser.LoginName,
                    DeviceTopologyType = $"{DeviceTopologyTypes._DB_DEVTYPE_RETIRED_}"
                });

            if (webResponse.Result == null)
            {
                throw new Exception(webResponse.ErrorMsg);
            }

            // [3] Update the Asset Custom fields Client DB
            SetRetired(asset);
        }

        /// <summary>
        /// Gets the Connection Token
        /// </summary>
        /// <returns></returns>
        public string GetConnectionToken()
        {
           // Check if BCM client is configured
            if (!IsBcmClientConfigured())
            {
                throw new InventoryException(InventoryErrorCode.BcmClientIsNotConfigured);
            }

            // The token is requested only after the configuration check, through the injected
            // _discovery.
            WebResponse<DeviceData> webResponse = GetDeviceToken();

            if (webResponse.Result == null)
            {
                throw new Exception(webResponse.ErrorMsg);
            }

            // Returns only the AccessToken of the returned device data.
            return webResponse.Result.AccessToken;
        }

        #endregion

        #region BCM API Requests

        /// <summary>
        /// Update Asset Financial Attributes
        /// </summary>
        /// <param name="deviceFinancialAttributes"></param>
        /// <returns></returns>
        internal WebResponse<DeviceData> UpdateAssetFinancialAttributes(DeviceFinancialAttributes deviceFinancialAttributes)
        {
            // Sends a PUT to device/{AssetID}/financial. The null-ignoring settings leave unset
            // properties out of the JSON, so from RetireAsset only the fields set there are sent.
            return _discovery.SendWebRequest<DeviceData>($"device/{deviceFinancialAttributes.AssetID}/financial", WebRequestType.PUT,
                    JsonConvert.SerializeObject(deviceFinancialAttributes, Formatting.None, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }));
        }

        /// <summary>
        /// Gets Device Token
        /// Gets the Device AccessToken for the logged in user on BCM server.
        /// </summary>
        internal WebResponse<DeviceData> GetDeviceToken()
        {
            // Requests the getconnectiontoken endpoint with only its path; the request type and
            // body are whatever SendWebRequest uses by default.
            return _discovery.SendWebRequest<DeviceData>("getconnectiontoken");
        }
        #endregion
    }
}
