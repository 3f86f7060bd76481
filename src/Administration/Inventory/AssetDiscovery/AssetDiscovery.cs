/*
 * Drives network discovery on the BCM web API for the inventory module. It validates the API user,
 * lists scanners with their scan status, reads and saves a scanner's protocols, target list and
 * schedule, pushes a one-run immediate scan, and fetches a device's discovery log. Every remote
 * call goes through helper objects built from the shared _discovery client, and each helper's
 * response carries either a Result or an ErrorMsg. The ids of two scans, a scheduled one and an
 * immediate one, are kept as XML in a system property and reread on every call. Reading a
 * configuration may create a missing scan, configuration or target list on the service, but only
 * the save paths write the resulting ids back. Private save helpers return true when an error
 * occurred, and the public methods turn that into a success flag or a response message.
 */
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common.Attributes;
using TrackIt.Core.Utilities.Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    /// <summary>
    /// Keeps no state besides the discovery client. Every method rebuilds its helper objects and
    /// rereads the stored scan ids, so nothing is cached between calls.
    /// </summary>
    public class AssetDiscovery : Inventory
    {
        /// <summary>
        /// Shared client for every remote call. Each helper (AssignedScan, ScanConfiguration,
        /// AssignedTarget, AssignedSchedule and the others) is built from it. Its APIConfiguration
        /// supplies the connection settings and the user name and password used to open device
        /// sessions.
        /// </summary>
        private readonly IDiscoveryBase _discovery;

        /// <summary>
        /// System-property key under which the scheduled and immediate scan ids are stored as
        /// serialized XML.
        /// </summary>
        private const string CONFIGURED_DISCOVERY_SCANS = "ConfiguredDiscoveryScans";

        /// <summary>
        /// The application context goes to the base class; it is used later when the stored scan
        /// ids are written back.
        /// </summary>
        public AssetDiscovery(IDiscoveryBase discovery, ApplicationContext applicationContext) : base(applicationContext)
        {
            _discovery = discovery;
        }

        /// <summary>
        /// Check is user is valid 
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public bool UserValidation(string userName, out string errorCode)
        {
            // Starts false, so a failed connection test, or an exception handled below, reports
            // the user as invalid.
            var isValid = false;
            try
            {

                // The request object only serves the connection test, but the user lookups run
                // inside the using block, so it is disposed after them, even when they throw.
                using (var request = new BCMWebRequest(_discovery.APIConfiguration))
                {
                    // Preset so the out parameter has a value; TestConnection then overwrites it
                    // with its own code.
                    errorCode = "0";
                    // A failed test skips the user checks and returns false with the code the test
                    // produced.
                    isValid = request.TestConnection(out errorCode);
                    if (isValid)
                    {
                        var userInfo = new UserInfo(_discovery);
                        var result = userInfo.GetUserInfo(userName);
                        // If the lookup returns no values and no error message, isValid keeps the
                        // true from the connection test, so such a response counts as valid.
                        if (result.Result != null && result.Result.Values != null)
                        {
                            var lstUsers = result.Result.Values;
                            //Validate that Access App Gateway user is valid
                            var validateUser = new ValidateUser(_discovery);
                            // Only the first user returned is checked against the service. An
                            // empty list (an unknown user) is not valid.
                            var valUsr = lstUsers.Count > 0 ? validateUser.GetValidUser(lstUsers[0].id) : new WebResponse<Result<fault>>();
                            // A null Result from the validation call marks the user invalid, and
                            // the response's ErrorMsg becomes the error code. The empty response
                            // built for an empty user list also has a null Result.
                            if (valUsr.Result == null)
                            {
                                isValid = false;
                                errorCode = valUsr.ErrorMsg;
                            }
                        }
                        else if (!string.IsNullOrEmpty(result.ErrorMsg))
                        {
                            isValid = false;
                            errorCode = result.ErrorMsg;
                            Log.Error("An Error occured while get List of User, Error From WebAPI: {0}", result.ErrorMsg);
                        }
                    }
                }
            }
            catch (System.Exception ex) when (ex.GetType().Equals(typeof(UriFormatException)))
            {
                // A malformed address in the API configuration surfaces as UriFormatException. It
                // becomes the fixed code "601" with a false result instead of an exception; all
                // other exceptions go to the caller.
                isValid = false;
                errorCode = "601";
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return isValid;
        }

        /// <summary>
        /// Get scanners from BCM
        /// </summary>
        /// <returns></returns>
        public WebResponse<List<BCMScanner>> GetScanners(int offset = 0, int count = 100)
        {
            Log.Info("Start Function GetScanners");
            try
            {
                // Fetches one page of scanners. offset and count go straight to the service, so
                // the defaults ask for the first 100.
                var assetScanner = new AssetScanner(_discovery);
                var getScanners = assetScanner.GetBCMScanners(offset, count);
                List<BCMScanner> lstScanners = null;
                // When the service returns no list, control skips to the error response below,
                // with a null Result and the service's message.
                if (getScanners.Result != null && getScanners.Result.Values != null)
                {
                    lstScanners = getScanners.Result.Values;
                    if (lstScanners != null && lstScanners.Count > 0)
                    {
                        //Get Discovery Status and Schedule Type for Scanner(s)
                        AssignedScan assignedScan = null;
                        foreach (var scanner in lstScanners)
                        {
                            assignedScan = new AssignedScan(_discovery);
                            // The stored ids are reread for every scanner, and the assignment
                            // lookup takes only the scan id. Every scanner in the page therefore
                            // gets its status from the same ScheduledScanId.
                            var config = GetSavedConfiguredScanIds();

                            // A scheduled scan id of zero means none has been saved yet, so the
                            // scanner is shown as not configured.
                            if (config.ScheduledScanId > 0)
                            {
                                var webResponse = assignedScan.GetScanAssignmentInfo(config.ScheduledScanId);
                                if (webResponse.Result != null)
                                {
                                    scanner.lastStatusUpdate = webResponse.Result.lastStatusUpdate;
                                    // The service's status text is mapped to ExecutionStatusValue.
                                    // Its description becomes the displayed status, and its
                                    // ColorCode attribute supplies the color.
                                    var execStatus = EnumOperation.GetEnum<ExecutionStatusValue>(webResponse.Result.status);
                                    scanner.status = EnumOperation.GetDescription(execStatus);
                                    var color = EnumOperation.GetAttribute<ExecutionStatusValue, ColorCode>(execStatus);
                                    scanner.color = color.Value;
                                    //Get Discovery Schedule
                                    var assignSchedule = new AssignedSchedule(_discovery);
                                    // The assignment's scheduleId leads to the schedule, whose
                                    // state gives the activation and schedule-type labels. If the
                                    // schedule lookup returns nothing, these two fields stay as
                                    // the service sent them.
                                    var getScanSchedule = assignSchedule.GetDiscoveryScheduleDetails(webResponse.Result.scheduleId);
                                    if (getScanSchedule.Result != null && getScanSchedule.Result.Values != null)
                                    {
                                        scanner.Activation = getScanSchedule.Result.Values.GetState().ActiveState;
                                        scanner.Schedule = getScanSchedule.Result.Values.GetState().ScheduleTypeState;
                                    }
                                }
                                else if (string.IsNullOrEmpty(webResponse.ErrorMsg))
                                {
                                    //Set to Not Configured. scheduleId that we got now valid on BCM,
                                    scanner.status = EnumOperation.GetDescription(ExecutionStatusValue._NOT_CONFIGURED_);
                                    // Reached when the assignment lookup returned no result and no
                                    // message, which this code takes to mean the stored scan id is
                                    // no longer valid on the service.
                                    var color = EnumOperation.GetAttribute<ExecutionStatusValue, ColorCode>(ExecutionStatusValue._NOT_CONFIGURED_);
                                    scanner.color = color.Value;
                                }
                                else
                                {
                                    // With an error message the scanner keeps the fields the
                                    // service returned, and only the failure is logged.
                                    Log.Error("An error occured while get assignment status of scanner Id: {0}.Error From WebAPI: {1}", scanner.ObjectId, webResponse.ErrorMsg);
                                }
                            }
                            else
                            {
                                //Set to Not Configured for first time
                                scanner.status = EnumOperation.GetDescription(ExecutionStatusValue._NOT_CONFIGURED_);
                                var color = EnumOperation.GetAttribute<ExecutionStatusValue, ColorCode>(ExecutionStatusValue._NOT_CONFIGURED_);
                                scanner.color = color.Value;
                            }
                        }
                    }
                    // The service's ErrorMsg is passed along even when a list came back, so a
                    // caller can get both.
                    var webResponseWithscanners = new WebResponse<List<BCMScanner>>
                    {
                        Result = lstScanners,
                        ErrorMsg = getScanners.ErrorMsg
                    };
                    return webResponseWithscanners;
                }
                var webResponseWithErr = new WebResponse<List<BCMScanner>>
                {
                    Result = null,
                    ErrorMsg = getScanners.ErrorMsg
                };
                return webResponseWithErr;
            }
            catch (Exception ex)
            {
                // Logged here and then rethrown to the caller.
                Log.Error(ex, "An Error occured while get scanner(s)");
                throw ex;
            }
        }

        /// <summary>
        /// Get Scanner Configuration
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public WebResponse<ScannerConfiguration> GetScannerConfiguration(int scannerId)
        {
            try
            {
                //Get saved scanId and initiate new scan if condition scanId is zero
                var configSettings = GetSavedConfiguredScanIds();
                // Passes the stored scheduled scan id. The private overload may create a new scan,
                // configuration or target list, but the new ids are not stored here; they only
                // travel back in the result and are stored when that result is saved.
                var scannerConfig = GetScannerConfiguration(scannerId, configSettings.ScheduledScanId, out var errorOccured);
                //Protocol censorship : clean password
                if (scannerConfig != null && scannerConfig.ConfiguredProtocols != null && scannerConfig.ConfiguredProtocols.Count > 0)
                {
                    // Secrets are removed before the configuration is returned.
                    // CleanPasswordsFromScanConfigurationProtocol runs before GetProtocolAttrs, so
                    // the attributes are built from the protocol after its AdminLogin has been
                    // cleaned.
                    scannerConfig.ConfiguredProtocols.ForEach(x =>
                    {
                        CleanPasswordsFromScanConfigurationProtocol(x);
                        x.ProtocolsAttrs = x.GetProtocolAttrs();
                    });
                }

                // errorOccured only selects a generic message. The partly filled configuration is
                // returned either way, and the details are in the log.
                var webResponse = new WebResponse<ScannerConfiguration>
                {
                    Result = scannerConfig,
                    ErrorMsg = errorOccured ? "An Error occured while get scanner configuration, please go to log file for detail error(s)." : string.Empty
                };
                return webResponse;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An Error occured while get scanner configuration");
                throw ex;
            }
        }

        /// <summary>
        /// Save Scanner Configuration changed by user
        /// </summary>
        /// <param name="scannerConfig"></param>
        /// <returns></returns>
        public WebResponse<bool> SaveScannerConfiguration(ScannerConfiguration scannerConfig, bool isProtocolFieldDirty, bool isTargetListFieldDirty)
        {
            Log.Info("Start Function SaveScanConfiguration");
            // Each flag records whether that part failed. All parts are attempted, and the flags
            // are combined at the end instead of stopping at the first failure.
            var isTargetListError = false; var isProtocolError = false; var isScheduleError = false;
            if (scannerConfig != null)
            {
                // When a dirty flag is false, that part is not sent at all; the schedule below is
                // sent on every call.
                if (isTargetListFieldDirty)
                {
                    //Save Target List Members
                    isTargetListError = SaveTargetListMembers(scannerConfig.ScanId, scannerConfig.TargetListId, scannerConfig.TargetLists);
                }

                //Save saved scan configuration protocol
                if (isProtocolFieldDirty)
                {
                    // SaveConfigurationProtocols rereads the current protocols from the service so
                    // that credentials the client left unchanged get their stored passwords back
                    // before each protocol is written.
                    isProtocolError = SaveConfigurationProtocols(scannerConfig.ScanId, scannerConfig.ConfigurationId, scannerConfig.ConfiguredProtocols);
                }

                //Save discovery schedule attributes
                isScheduleError = SaveDiscoverSchedule(scannerConfig.ScanId,
                   scannerConfig.DiscoverySchedule);

                // The stored ids are read, changed and written back. Only ScheduledScanId changes,
                // so the immediate scan id is kept. The id is stored even when a part above
                // failed, which makes a scan created during the last configuration read the
                // current one.
                var configuredScans = GetSavedConfiguredScanIds();
                configuredScans.ScheduledScanId = scannerConfig.ScanId;
                SaveConfiguredScanIds(configuredScans);
            }
            Log.Info("End Function SaveScanConfiguration");
            // The three flags are combined with a non-short-circuit or, and Result is the
            // negation. Example: only the schedule failed, so the error is true, Result is false
            // and the generic message is set. A null scannerConfig saves nothing and reports
            // success.
            var isErrorOccured = isTargetListError | isProtocolError | isScheduleError ? true : false;
            return new WebResponse<bool>()
            {
                Result = !isErrorOccured,
                ErrorMsg = isErrorOccured ? "An error occured while save scanner configuration, please go to log file for detail error(s)." : string.Empty
            };
        }

        /// <summary>
        /// Get discovery Details
        /// </summary>
        /// <returns></returns>
        public dynamic GetDiscoveryDetails(int id)
        {
            Log.Info("Start Function GetDiscoveryDetails");

            // ImportInventory supplies the device-info and session calls. It is disposed on every
            // return from inside the block.
            using (var importInventory = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
            {
                var asset = GetAsset(id);
                // The local asset's AssetId holds the service's numeric device id. Int32.Parse
                // throws if it is not a number.
                var deviceId = Int32.Parse(asset.AssetId);

                var deviceResponse = importInventory.GetBCMDeviceInfo(deviceId);
                // The method returns the last response it received when a step yields nothing
                // usable. Callers therefore get different shapes: a rows/total object on success,
                // or a service response on failure.
                if (deviceResponse != null && deviceResponse.Result != null)
                {
                    var deviceResults = deviceResponse.Result.Values;
                    var deviceInfo = deviceResults.FirstOrDefault();
                    if (deviceInfo != null)
                    {
                        //Get Asset Device Info
                        var deviceAppliance = GetAssetDeviceByName(deviceInfo.DiscoveryBy);
                        if (deviceAppliance != null)
                        {
                            //Create Device Session
                            dynamic sessionModel = importInventory.GetDeviceSession(deviceAppliance.deviceId,
                                                 new SessionCredential()
                                                 {
                                                     credentials = new SessionCredential.UserCredential()
                                                     {
                                                         user = _discovery.APIConfiguration.UserName,
                                                         password = _discovery.APIConfiguration.Password
                                                     }
                                                 });

                            if (sessionModel != null && sessionModel.Result != null)
                            {
                                // A GET carries no body: the device's address goes in the query.
                                string detailResource = String.Format("device/{0}/discovery/details?ipaddress={1}", deviceAppliance.deviceId, Uri.EscapeDataString(deviceInfo.IpAddress ?? string.Empty));
                                // The number of capture groups in the log-line pattern below. A
                                // line is split into columns only when exactly this many non-empty
                                // pieces remain.
                                var listColSize = 6;
                                var body = "{ \"ipaddress\": \"" + deviceInfo.IpAddress + "\" }";
                                bool isHeader = true;

                                Dictionary<string, string> additionalHeaders = new Dictionary<string, string>();
                                additionalHeaders.Add("Session-Id", sessionModel.Result.session.id);
                                // The session id goes in a Session-Id header. The address travels
                                // in the query string, and the body string is passed as well.
                                var getResponse = _discovery.SendWebRequest<Result<string>>(detailResource, WebRequestType.GET, body, null, isHeader, additionalHeaders);
                                if (getResponse.Result != null && getResponse.Result.Values != null)
                                {
                                    // The log arrives as one string, and each line becomes one row
                                    // in order.
                                    var logEntries = getResponse.Result.Values.Split('\n').Select(s =>
                                    {
                                        // Regex.Split returns the text around each match together
                                        // with every captured group. For a line laid out as a
                                        // slash-separated date, a time, two tokens without spaces,
                                        // a bracketed thread id, a two-word scope and the rest,
                                        // the text before and after the match is empty. Except
                                        // drops those empty pieces, leaving six fields.
                                        var listVal = Regex.Split(s, @"([0-9]{4}\/[0-9]{2}\/[0-9]{2}[ ]+[0-9]{2}:[0-9]{2}:[0-9]{2})[ ]+(\S+)[ ]+(\S+)[ ]+(\[[^\]]+\])[ ]+(\w+\s\S+)[ ]+([^""]*)").Except(new List<string> { string.Empty }).ToList();
                                        if (listVal.Count == listColSize)
                                        {
                                            // Trim removes the brackets around the thread id,
                                            // colons at either end of the scope and tabs at either
                                            // end of the description.
                                            return new
                                            {
                                                EntryTime = listVal[0],
                                                EntryType = listVal[1],
                                                ProcessId = listVal[2],
                                                ThreadId = listVal[3].Trim('[', ']'),
                                                Scope = listVal[4].Trim(':'),
                                                Description = listVal[5].Trim('\t')
                                            };
                                        }
                                        else
                                        {
                                            // Lines that do not fit the layout, blank ones
                                            // included, are kept whole in Description with the
                                            // other columns empty. Each line therefore yields
                                            // exactly one row.
                                            return new
                                            {
                                                EntryTime = string.Empty,
                                                EntryType = string.Empty,
                                                ProcessId = string.Empty,
                                                ThreadId = string.Empty,
                                                Scope = string.Empty,
                                                Description = s
                                            };
                                        }
                                    }).ToList();
                                    // total counts every line, not only the parsed entries.
                                    return new { rows = logEntries, total = logEntries.Count };
                                }
                                // A log request without values returns the raw response, so its
                                // ErrorMsg reaches the caller.
                                return getResponse;

                            }
                            else
                            {
                                return sessionModel;
                            }
                        }
                    }
                    return deviceResponse;
                }
            }

            // Reached only when the device lookup returned no Result; every other path returns
            // from inside the block before this point.
            Log.Info("End Function GetDiscoveryDetails");
            return new WebResponse<string>() { ErrorMsg = "Unknown Error" };
        }

        /// <summary>
        /// Get the device on which the asset was discovered
        /// </summary>
        /// <param name="assetName"></param>
        /// <returns></returns>
        public dynamic GetAssetDeviceByName(string assetName)
        {
            Log.Info("Start Function GetAssetDeviceByName");
            //Get Device Id where discovered
            var webRequest = new AssetScanner(_discovery);
            // Searches the service by asset name to find the appliance that discovered the asset.
            var assetSearchResponse = webRequest.GetAssetByName(assetName);
            dynamic result = null;
            if (assetSearchResponse.Result == null)
            {
                // Error code 16402 leaves the result null. Any other response without a Result is
                // thrown as an exception carrying the service message.
                if (assetSearchResponse.errorCode != 16402)
                {
                    throw new Exception(assetSearchResponse.ErrorMsg);
                }
            }
            else
            {
                var discoveryOnResult = assetSearchResponse.Result;
                // A Total of zero returns null. Otherwise the first property of the result object
                // is keyed by the appliance's device id.
                if (discoveryOnResult.Value<int>("Total") != 0)
                {
                    // First is the first property and First.First is its value, which holds the
                    // GUID, name and IP address. The property name is parsed as the integer device
                    // id.
                    JToken discoveredDevice = discoveryOnResult.First.First;
                    result = new { deviceId = Int32.Parse(((JProperty)discoveryOnResult.First).Name), deviceGUID = discoveredDevice.Value<string>("DeviceGUID"), deviceName = discoveredDevice.Value<string>("DeviceName"), ipAddress = discoveredDevice.Value<string>("DeviceIpAddress") };
                }
            }
            Log.Info("End Function GetAssetDeviceByName");
            // Returns an anonymous object or null. GetDiscoveryDetails reads it dynamically
            // through deviceId.
            return result;
        }


        /// <summary>
        /// Set Enable disable Scan Now button based on the Scan which is currently assinged to scanner
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public bool EnableScanNowOption(int scannerId)
        {
            var config = GetSavedConfiguredScanIds();
            // With no stored scheduled scan, the option stays off.
            if (config.ScheduledScanId > 0)
            {
                var scanAssignStatus = GetScannerScanAssignment(scannerId, config.ScheduledScanId);
                // Only a paused assignment, a completed run or a scheduled execution enables the
                // option. Every other status, not configured included, falls through to false.
                switch (scanAssignStatus)
                {
                    case ExecutionStatusValue._STATUS_ASSIGNPAUSED_:
                    case ExecutionStatusValue._STATUS_EXECUTEDOK_:
                    case ExecutionStatusValue._STATUS_EXECUTESCHEDULED_:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Start Discovery Scan
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public bool StartDiscoveryScanNow(int scannerId)
        {
            // Starts true, and each step below can only clear it. An exception sets it to false
            // after logging instead of propagating.
            var isSuccess = true;
            Log.Info("Start Function StartDiscoveryScanNow");
            try
            {
                //Get saved scanId and initiate new scan if condition scanId is zero
                var configSettings = GetSavedConfiguredScanIds();

                //Get Schedule Scanner Configuration to Push Immediate Scan
                var scannerConfig = GetScannerConfiguration(scannerId, configSettings.ScheduledScanId, out var isError);
                // If the scheduled configuration could not be read completely, nothing is pushed
                // and the method returns false.
                isSuccess = !isError;
                // Get Immediate Scanner Configuration and Re-Assign With new schedule details(INOW) and save the scan configuration
                if (!isError)
                {
                    //Get existing configured scan, dummy scan for scan schuduled now
                    var immedScanConfig = GetScannerConfiguration(scannerId, configSettings.ImmediateScanId, out var isImmedScanError);
                    isSuccess = !isImmedScanError;
                    if (!isImmedScanError)
                    {
                        //Re-Assign protocols
                        foreach (var configuredProtocol in scannerConfig.ConfiguredProtocols)
                        {
                            //Get ImmedScanProtocol
                            var immedScanProtocol = immedScanConfig.ConfiguredProtocols.SingleOrDefault(s => s.EnumValue == configuredProtocol.EnumValue);
                            // The active flag is copied for every protocol, SNMP included.
                            immedScanProtocol.IsActive = configuredProtocol.IsActive;

                            if (immedScanProtocol.EnumValue != "SNMP")
                            {
                                // For protocols other than SNMP, the scheduled AdminLogin is
                                // decoded into plain login:password pairs. GetProtocolAttrs then
                                // rebuilds the attributes.
                                immedScanProtocol.AdminLogin = GetProtocolCredentials(configuredProtocol.AdminLogin);
                                immedScanProtocol.ProtocolsAttrs = immedScanProtocol.GetProtocolAttrs();
                                // Every credential is flagged as added, so
                                // MapCredentialsToBCMCredentials keeps its password instead of
                                // restoring the stored one.
                                immedScanProtocol.ProtocolsAttrs?.credentials.ForEach(s => s.isAdded = true);
                            }
                        }
                        // Combined with &= on the negated error flag, so one failed save keeps
                        // isSuccess false for the rest of the run.
                        isSuccess &= !SaveConfigurationProtocols(immedScanConfig.ScanId, immedScanConfig.ConfigurationId,
                            immedScanConfig.ConfiguredProtocols);

                        //Re-Assign Target List Members
                        immedScanConfig.TargetLists?.ForEach(s => s.IsDeleted = true);
                        // Ensures the list exists, so the copies can be added when the immediate
                        // scan had no members.
                        immedScanConfig.TargetLists = (immedScanConfig.TargetLists ?? new List<TargetListMember>());
                        foreach (var targetList in scannerConfig.TargetLists)
                        {
                            var scannerImmedConfigTargetList = new TargetListMember
                            {
                                ObjectName = targetList.ObjectName,
                                ExcludedMember = targetList.ExcludedMember
                            };
                            immedScanConfig.TargetLists?.Add(scannerImmedConfigTargetList);
                        }
                        // SaveTargetListMembers deletes the marked members that have an AssignId,
                        // then sends the copies in one save.
                        isSuccess &= !SaveTargetListMembers(immedScanConfig.ScanId, immedScanConfig.TargetListId, immedScanConfig.TargetLists);

                        //Re-Assign Schedule options
                        immedScanConfig.DiscoverySchedule.validity.execution = "immediate";
                        immedScanConfig.DiscoverySchedule.validity.termination = "runCount";
                        immedScanConfig.DiscoverySchedule.validity.terminationRunCount = 1;
                        immedScanConfig.DiscoverySchedule.frequency.periodAt = "*:*";
                        isSuccess &= !SaveDiscoverSchedule(immedScanConfig.ScanId, immedScanConfig.DiscoverySchedule);
                        // Stores the immediate scan id, which may be newly created, together with
                        // the scheduled id read at the start.
                        configSettings.ImmediateScanId = immedScanConfig.ScanId;
                        SaveConfiguredScanIds(configSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Log.Error(ex, "An Error occured while get scanner configuration");
            }
            Log.Info("End Function StartDiscoveryScanNow");
            return isSuccess;
        }


        /// <summary>
        /// Check the assignment status of the immediate discovery scan
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public bool IsImmediateScheduleIsRunning(int scannerId)
        {
            var config = GetSavedConfiguredScanIds();
            // With no stored immediate scan, the method returns true.
            if (config.ImmediateScanId > 0)
            {
                var scanAssignStatus = GetScannerScanAssignment(scannerId, config.ImmediateScanId);
                // Returns true for these five statuses and false for every other status.
                switch (scanAssignStatus)
                {
                    case ExecutionStatusValue._STATUS_EXECUTEDOK_:
                    case ExecutionStatusValue._STATUS_CONFIGUREFAILURE_:
                    case ExecutionStatusValue._NOT_CONFIGURED_:
                    case ExecutionStatusValue._STATUS_UPDATESENT_:
                    case ExecutionStatusValue._STATUS_ASSIGNOK_:
                        return true;
                }
                return false;
            }
            return true;
        }

        #region Save Assigned Discovery Scan Options

        /// <summary>
        /// Save Discovery Scan Configuration protocols
        /// </summary>
        /// <param name="scanId"></param>
        /// <param name="configurationId"></param>
        /// <param name="configurationProtocols"></param>
        /// <returns></returns>
        private bool SaveConfigurationProtocols(int scanId, int configurationId, List<ScanConfigurationProtocol> configurationProtocols)
        {
            // Returns true when any fetch or save failed. Exceptions are logged and rethrown.
            var isError = false;
            try
            {
                // A null list saves nothing and reports no error.
                if (configurationProtocols != null)
                {
                    var webRequest = new ScanConfiguration(_discovery);
                    // The current protocols are fetched from the service first. They supply the
                    // stored credentials that are put back into unchanged client entries.
                    var scanConfigProtocols = webRequest.GetScanConfigurationProtocols(configurationId);
                    List<ScanConfigurationProtocol> scanProtocolList = null;
                    if (scanConfigProtocols.Result != null && scanConfigProtocols.Result.Values != null)
                    {
                        scanProtocolList = scanConfigProtocols.Result.Values;
                    }
                    else if (!string.IsNullOrEmpty(scanConfigProtocols.ErrorMsg))
                    {
                        isError = true;
                        Log.Error("An error occured while get scan configuration protocol(s), configuration Id :{0}, Error from WebAPI: {1}", configurationId, scanConfigProtocols.ErrorMsg);
                    }
                    // If the fetch gave no list, nothing is saved. When that response also had no
                    // error message, the method reports success.
                    if (scanProtocolList != null)
                    {

                        foreach (ScanConfigurationProtocol objScanConfigurationProtocol in configurationProtocols)
                        {
                            JsonSerializerSettings settings = new JsonSerializerSettings();
                            // The client's protocol is matched to the service's copy by AssignId,
                            // and the first match is used.
                            var selectedProtocol = scanProtocolList.Where(s => s.AssignId.Equals(objScanConfigurationProtocol.AssignId)).FirstOrDefault();

                            if (selectedProtocol.EnumValue == "SNMP")
                            {
                                // SNMP attributes are built fresh from the client's active flag
                                // and a single credential with a fixed community string. Any
                                // credentials the client sent are ignored.
                                objScanConfigurationProtocol.ProtocolsAttrs = new ProtocolAttrs()
                                {
                                    activated = objScanConfigurationProtocol.IsActive,
                                    credentials = new List<CredentialAttrs>()
                                    {
                                                new CredentialAttrs()
                                                {
                                            community = "public"
                                                }
                                    }
                                };
                            }
                            else
                            {
                                // The service copy gets its attributes built so that its
                                // credentials can be searched by login in
                                // MapCredentialsToBCMCredentials.
                                selectedProtocol.ProtocolsAttrs = selectedProtocol.GetProtocolAttrs();
                                // The attributes travel in no JSON: a caller that has none sends them built from the protocol.
                                objScanConfigurationProtocol.ProtocolsAttrs ??= objScanConfigurationProtocol.GetProtocolAttrs();
                                // Restores the passwords the client did not change, editing the
                                // client's credential list in place.
                                MapCredentialsToBCMCredentials(objScanConfigurationProtocol, selectedProtocol);
                            }
                            // Each protocol is saved separately. A failure is logged and the loop
                            // goes on to the next protocol.
                            var result = webRequest.SaveConfigurationProtocol(configurationId,
                                        objScanConfigurationProtocol.AssignId,
                                        objScanConfigurationProtocol.ProtocolsAttrs, settings);

                            if (!string.IsNullOrEmpty(result.ErrorMsg))
                            {
                                isError = true;
                                Log.Error("An error occured while save scan configuration protocol(s), configuration Id :{0} protocol assigned Id: {1}, Error from WebAPI: {2}", configurationId, objScanConfigurationProtocol.AssignId, result.ErrorMsg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while save scan configuration protocol(s)");
                throw;
            }
            return isError;
        }

        /// <summary>
        /// Save Discovery Scan Configuration TargetList members
        /// </summary>
        /// <param name="scanId"></param>
        /// <param name="targetListId"></param>
        /// <param name="targetListMembers"></param>
        /// <returns></returns>
        private bool SaveTargetListMembers(int scanId, int targetListId, List<TargetListMember> targetListMembers)
        {
            // Returns true when any delete or the save failed. Exceptions are logged and rethrown.
            var isError = false;
            try
            {
                // A null or empty list does nothing and reports no error.
                if (targetListMembers != null && targetListMembers.Count > 0)
                {
                    var assignTarget = new AssignedTarget(_discovery);
                    WebResponse<AssignValueResult> webResponse = null;

                    // Only members that exist on the service (AssignId above zero) and are flagged
                    // deleted are removed, with one call per member. A deleted member without an
                    // AssignId is simply skipped.
                    var deleteTargetLists = targetListMembers.Where(s => s.AssignId > 0 && s.IsDeleted).Select(s => s.AssignId).ToList();
                    if (deleteTargetLists != null && deleteTargetLists.Count > 0)
                    {
                        WebResponse<OperationResult> deleteResponse = null;
                        foreach (var deleteTargetListId in deleteTargetLists)
                        {
                            deleteResponse = assignTarget.DeleteTargetListMember(targetListId, deleteTargetListId);
                            // A failed delete is logged, and the remaining deletes still run.
                            if (!string.IsNullOrEmpty(deleteResponse.ErrorMsg))
                            {
                                isError = true;
                                Log.Error("An error occured while deleting targetlist member, member assigned Id: {0}, Error from WebAPI: {1}", deleteTargetListId, deleteResponse.ErrorMsg);
                            }
                        }
                    }

                    // Every member not flagged deleted, existing or new, goes in one save call.
                    // Example: members with AssignId 5 (deleted), AssignId 7 and 0 (new) give one
                    // delete call for 5, then a save with the other two.
                    var addTargetLists = targetListMembers.Where(s => !s.IsDeleted).ToList();
                    if (addTargetLists != null && addTargetLists.Count > 0)
                    {
                        List<MemberAssign> lstTargetLists = new List<MemberAssign>();

                        foreach (TargetListMember targetList in addTargetLists)
                        {
                            // GetAssignedMember converts each member into the shape the save call
                            // expects.
                            lstTargetLists.Add(targetList.GetAssignedMember());
                        }

                        webResponse = assignTarget.SaveTargetListMembers(targetListId, lstTargetLists);

                        if (!string.IsNullOrEmpty(webResponse.ErrorMsg))
                        {
                            isError = true;
                            Log.Error("An error occured while save targetlist member, targetlist Id: {0}, Error from WebAPI: {1}", targetListId, webResponse.ErrorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while save targetlist member(s)");
                throw ex;
            }
            return isError;
        }

        /// <summary>
        /// Save Discovery Scan Configuration Discovery Schedule options
        /// </summary>
        /// <param name="scanId"></param>
        /// <param name="discoveryScheduleData"></param>
        /// <returns></returns>
        private bool SaveDiscoverSchedule(int scanId, DiscoverySchedule discoveryScheduleData)
        {
            var isError = false;
            try
            {
                // Skipped, with no error, when there is no schedule or its id is not positive.
                if (discoveryScheduleData != null && discoveryScheduleData.id > 0)
                {
                    var scheduleId = discoveryScheduleData.id;
                    var assignSchedule = new AssignedSchedule(_discovery);
                    WebResponse<OutputResult> webResponse = null;
                    // Only the name, validity and frequency are sent.
                    var scheduleModel = new ScheduleAttrs()
                    {
                        name = discoveryScheduleData.name,
                        validity = discoveryScheduleData.validity,
                        frequency = discoveryScheduleData.frequency
                    };
                    var assignScan = new AssignedScan(_discovery);
                    // The scan's current assignment is fetched, and its Result is passed with the
                    // schedule to the save call. That Result is null when the lookup returns
                    // nothing.
                    var scanAssignment = assignScan.GetScanAssignmentInfo(scanId);
                    webResponse = assignSchedule.SaveDiscoveryScheduleDetails(scanAssignment.Result, scheduleId, scheduleModel);
                    if (!string.IsNullOrEmpty(webResponse.ErrorMsg))
                    {
                        isError = true;
                        Log.Error("An error occured while save Discovery Schedule , scheduleId: {0}, Error from WebAPI: {1}", scheduleId, webResponse.ErrorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while save Discovery Schedule");
                throw ex;
            }
            return isError;
        }

        #endregion

        #region Scan Assignment Information

        /// <summary>
        /// Get Assigned Discovery Scan Schedule
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="scanId"></param>
        /// <returns></returns>
        public int GetScanAssignedScheduleId(int scannerId, int scanId)
        {
            // Zero when scanId is not positive or the assignment lookup returns no result. Errors
            // are not logged here.
            var scheduleId = 0;
            var assignScan = new AssignedScan(_discovery);
            if (scanId > 0)
            {
                var scanAssignInfo = assignScan.GetScanAssignmentInfo(scanId);
                if (scanAssignInfo.Result != null)
                {
                    scheduleId = scanAssignInfo.Result.scheduleId;
                }
            }
            return scheduleId;
        }

        /// <summary>
        /// Get Assigned Discovery Scan Schedule
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="scanId"></param>
        /// <returns></returns>
        private DiscoverySchedule GetScanAssignedSchedule(int scannerId, int scanId)
        {
            WebResponse<Result<DiscoverySchedule>> webResponse = null;
            // No lookup is made when the schedule id is zero, and the method then returns null. It
            // also returns null when the lookup yields no values.
            var scheduleId = GetScanAssignedScheduleId(scannerId, scanId);
            if (scheduleId > 0)
            {
                var assignSchedule = new AssignedSchedule(_discovery);
                webResponse = assignSchedule.GetDiscoveryScheduleDetails(scheduleId);
            }
            return webResponse?.Result?.Values;
        }

        /// <summary>
        /// Get Scanner Scan Assignment
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="scanId"></param>
        /// <returns></returns>
        private ExecutionStatusValue GetScannerScanAssignment(int scannerId, int scanId)
        {
            // Used when there is no scan id. Otherwise GetEnum converts the assignment's status
            // text, which is null when the lookup returns no result.
            var execStatus = ExecutionStatusValue._NOT_CONFIGURED_;
            if (scanId > 0)
            {
                var assignScan = new AssignedScan(_discovery);
                var scanAssignInfo = assignScan.GetScanAssignmentInfo(scanId);
                execStatus = EnumOperation.GetEnum<ExecutionStatusValue>(scanAssignInfo?.Result?.status);
            }
            return execStatus;
        }
        #endregion

        #region Operation with Scan configuration stored in SysProps
        /// <summary>
        /// Get Saved Configured Scans Id
        /// </summary>
        /// <returns></returns>
        private ConfiguredScans GetSavedConfiguredScanIds()
        {
            // With no stored property, the caller gets a fresh ConfiguredScans, whose ids callers
            // test with > 0.
            var configSettings = new ConfiguredScans();
            var configuredScanSetting = GetSysProp(CONFIGURED_DISCOVERY_SCANS);
            if (!string.IsNullOrEmpty(configuredScanSetting))
            {
                // Each call returns a new object, so changes are lost unless they are passed to
                // SaveConfiguredScanIds.
                configSettings = SerializeHelper.GetObjectFromXml<ConfiguredScans>(configuredScanSetting);
            }
            return configSettings;
        }

        /// <summary>
        /// Save Configured Scan Ids
        /// </summary>
        /// <param name="configuredScans"></param>
        /// <returns></returns>
        private bool SaveConfiguredScanIds(ConfiguredScans configuredScans)
        {
            var isSuccess = false;
            try
            {

                string xmlOfObject = SerializeHelper.GetXmlFromObject(configuredScans);

                // An empty serialization stores nothing and returns false.
                if (!string.IsNullOrEmpty(xmlOfObject))
                {
                    ApplicationContext.MetaData.SysProps.set_SysProp(CONFIGURED_DISCOVERY_SCANS, xmlOfObject);
                    // After the system property is set, a SysProps update is passed to
                    // SyncChanges.
                    SyncChanges(new Common.SyncChangesObject(Common.SyncAction.Update, Common.SyncCategory.SysProps, "syspropseq={0}", 0));
                    isSuccess = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return isSuccess;
        }
        #endregion

        #region Scanner Configuration

        /// <summary>
        /// Get Scanner Configuration
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        private ScannerConfiguration GetScannerConfiguration(int scannerId, int scanId, out bool errorOccured)
        {
            // Always returns a configuration object, filled as far as the calls succeed.
            // errorOccured reports whether any step failed, and exceptions are rethrown.
            ScannerConfiguration scanConfiguration = new ScannerConfiguration();
            Log.Info("Start Function GetScannerConfiguration");
            errorOccured = false;
            try
            {
                //Get Saved Scan Configurations
                var assignedScan = new AssignedScan(_discovery);
                var scanConfig = new ScanConfiguration(_discovery);

                AssignedTarget assignTarget = null;
                // configId, and the scanId parameter itself, are overwritten when scans or
                // configurations are created. The later steps use these final values.
                int configId = 0, scheduleId = 0;

                //If saved scan present in BCM for
                if (scanId > 0)
                {
                    var scanInfo = assignedScan.GetAssignedScans(scannerId).Result;
                    if (scanInfo != null && scanInfo.Values.Any(s => s.id == scanId))
                    {
                        if (!scanConfig.GetAssignedScanConfigurationId(scanId, out configId))
                        {
                            errorOccured = true;
                        }
                        //This operation will not happen because, if we create new assignedScan, scanConfig will also be created detaultly by BCM
                        if (configId == 0)
                        {
                            if (!scanConfig.CreateNewScanConfiguration(scanId, out configId))
                            {
                                errorOccured = true;
                            }
                        }
                    }
                    //Create new scan for scanner when scan is removed from BCM.
                    else if (assignedScan.CreateNewScan(scannerId, out scanId))
                    {
                        if (!scanConfig.CreateNewScanConfiguration(scanId, out configId))
                        {
                            errorOccured = true;
                        }
                    }
                    else
                    {
                        errorOccured = true;
                    }
                }
                else
                {
                    // With no stored scan, a new scan and configuration are created the same way.
                    if (assignedScan.CreateNewScan(scannerId, out scanId))
                    {
                        if (!scanConfig.CreateNewScanConfiguration(scanId, out configId))
                        {
                            errorOccured = true;
                        }
                    }
                    else
                    {
                        errorOccured = true;
                    }
                }

                //Get scan configuration protocols
                if (configId > 0 && scanConfig != null)
                {
                    scanConfiguration.ConfigurationId = configId;
                    var scanConfigProtocols = scanConfig.GetScanConfigurationProtocols(configId);
                    if (scanConfigProtocols.Result != null && scanConfigProtocols.Result.Values != null)
                    {
                        scanConfiguration.ConfiguredProtocols = scanConfigProtocols.Result.Values;
                    }
                    else if (!string.IsNullOrEmpty(scanConfigProtocols.ErrorMsg))
                    {
                        errorOccured = true;
                        Log.Error($"An Error occured while get scan configuration protocol, Error From WebAPI: {scanConfigProtocols.ErrorMsg}");
                    }
                }

                //Get scan configuration targetlist members
                if (scanId > 0)
                {
                    scanConfiguration.ScanId = scanId;
                    assignTarget = new AssignedTarget(_discovery);
                    //Get Assigned Target List
                    WebResponse<Result<List<TargetListAssign>>> assignedTargetList = assignTarget.GetAssignedTargetList(scanId);
                    int targetListId = 0;
                    if (assignedTargetList.Result?.Values != null && assignedTargetList.Result.Values.Count > 0)
                    {
                        // Only the first assigned target list is used; any others are ignored.
                        targetListId = assignedTargetList.Result.Values.Select(s => s.id).FirstOrDefault();
                    }
                    //Get Assigned Static Target List
                    else if (!string.IsNullOrEmpty(assignedTargetList.ErrorMsg))
                    {
                        errorOccured = true;
                        Log.Error($"An Error occured while get assigned targetlist of scan Id: {scanId}, Error From WebAPI: {assignedTargetList.ErrorMsg}");
                    }
                    //Create new target list for scanId, If discovery scan and targtlist is deleted from BCM
                    else if (!assignTarget.CreateNewTargetList(scanId, out targetListId))
                    {
                        errorOccured = true;
                    }

                    //Get existing target list if any member is added to the targetlist
                    if (targetListId > 0)
                    {
                        scanConfiguration.TargetListId = targetListId;
                        var targetListMembers = assignTarget.GetTargetListMembers(targetListId);
                        if (targetListMembers.Result != null && targetListMembers.Result.Values != null)
                        {
                            scanConfiguration.TargetLists = targetListMembers.Result.Values;
                        }
                        else if (!string.IsNullOrEmpty(targetListMembers.ErrorMsg))
                        {
                            errorOccured = true;
                            Log.Error($"An Error occured while get targetlist member(s) of targetlist Id: {targetListId}, Error From WebAPI: {targetListMembers.ErrorMsg}");
                        }
                    }

                    // The schedule comes from the scan's assignment, not from the scanner.
                    var scanAssignmentInfo = assignedScan.GetScanAssignmentInfo(scanId);
                    if (scanAssignmentInfo.Result != null)
                    {
                        scheduleId = scanAssignmentInfo.Result.scheduleId;
                    }
                    else if (!string.IsNullOrEmpty(scanAssignmentInfo.ErrorMsg))
                    {
                        errorOccured = true;
                        Log.Error($"An Error occured while get assigned scan information scan Id: {scanId}, Error From WebAPI: {scanAssignmentInfo.ErrorMsg}");
                    }

                    if (scheduleId > 0)
                    {
                        var assignSchedule = new AssignedSchedule(_discovery);
                        var discoverySchedule = assignSchedule.GetDiscoveryScheduleDetails(scheduleId);
                        if (discoverySchedule.Result != null && discoverySchedule.Result.Values != null)
                        {
                            scanConfiguration.DiscoverySchedule = discoverySchedule.Result.Values;
                        }
                        else if (!string.IsNullOrEmpty(discoverySchedule.ErrorMsg))
                        {
                            errorOccured = true;
                            Log.Error($"An Error occured while get scan schedule of schedule Id: {scheduleId}, Error From WebAPI: {discoverySchedule.ErrorMsg}");
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            Log.Info("End Function GetScannerConfiguration");

            return scanConfiguration;
        }

        /// <summary>
        /// Clean credential from scanConfigurationProtocol
        /// </summary>
        /// <param name="scanConfigurationProtocol"></param>
        public void CleanPasswordsFromScanConfigurationProtocol(ScanConfigurationProtocol scanConfigurationProtocol)
        {
            // A null or empty AdminLogin is left as it is. Otherwise the secret after each colon
            // is removed, while logins and separators are kept.
            if (!string.IsNullOrEmpty(scanConfigurationProtocol.AdminLogin))
            {
                scanConfigurationProtocol.AdminLogin = CleanPasswordsFromLoginPasswordPair(scanConfigurationProtocol.AdminLogin);
            }
        }

        /// <summary>
        /// Generic funtion to clean passwords from login pair
        /// </summary>
        /// <param name="LoginPasswordPair"></param>
        /// <returns></returns>
        private string CleanPasswordsFromLoginPasswordPair(string LoginPasswordPair)
        {
            if (string.IsNullOrEmpty(LoginPasswordPair))
            {
                // Null or empty input yields an empty string.
                return string.Empty;
            }
            // Removes each run of characters other than ':' or ';' that ends at a ';' or at the end,
            // so only the part after each login's colon is dropped. Example: "admin:YWJj;root:eHl6"
            // becomes "admin:;root:", and "admin:YWJj;root:eHl6;" becomes "admin:;root:;".
            return Regex.Replace(LoginPasswordPair, @"[^:;]*(;|$)", "$1");
        }

        /// <summary>
        /// map credentials to bcm credentials
        /// </summary>
        /// <param name="scanConfigurationProtocolEditedByClient"></param>
        /// <param name="scanConfigurationProtocolFromBCM"></param>
        /// <returns></returns>
        private bool MapCredentialsToBCMCredentials(ScanConfigurationProtocol scanConfigurationProtocolEditedByClient, ScanConfigurationProtocol scanConfigurationProtocolFromBCM)
        {
            // Always returns true. With no client credentials nothing changes.
            var credentials = scanConfigurationProtocolEditedByClient?.ProtocolsAttrs?.credentials;
            if (credentials == null || credentials.Count == 0) { return true; }

            //Remove deleted credentials
            credentials.RemoveAll(credential => credential.isDeleted);

            //insert at credential position which remains unchanged on client side.
            for (int i = 0; i < credentials.Count; i++)
            {
                CredentialAttrs clientCredential = credentials[i];
                // Credentials the client added carry the password the user typed. Only the others,
                // which reached the client with cleaned passwords, get their stored password back.
                if (!clientCredential.isAdded)
                {
                    // Matched by login, ignoring case under the current culture. The first match
                    // wins, and a login with no match keeps the password as sent.
                    CredentialAttrs bcmCredential = scanConfigurationProtocolFromBCM.ProtocolsAttrs.credentials.FirstOrDefault(x => x.login.Equals(clientCredential.login, StringComparison.CurrentCultureIgnoreCase));
                    if (bcmCredential != null)
                    {
                        // The service's password is base64-encoded. It is decoded as UTF-8 before
                        // it is put back into the client credential.
                        byte[] encodedDataAsBytes = Convert.FromBase64String(bcmCredential.password);
                        string bcmOriginalPassword = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);

                        clientCredential.password = bcmOriginalPassword;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Turns an AdminLogin made of login:secret pairs separated by ';' into the same pairs with
        /// each base64 secret decoded as UTF-8. Empty pairs are dropped, and null or empty input
        /// gives an empty string.
        /// </summary>
        private string GetProtocolCredentials(string loginCredentials)
        {
            List<string> lstLoginCredentials = new List<string>();

            if (!string.IsNullOrEmpty(loginCredentials))
            {
                string[] loginPairs = loginCredentials.Trim().Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (loginPairs.Length > 0)
                {
                    foreach (string loginPair in loginPairs)
                    {
                        // Splitting on ':' takes the login from the first piece and the secret
                        // from the second. Anything after a further colon is dropped.
                        string[] loginSecret = loginPair.Trim().Split(new Char[] { ':' });
                        if (loginSecret.Length > 0)
                        {
                            byte[] encodedDataAsBytes = Convert.FromBase64String(loginSecret[1]);
                            string originalPassword = Encoding.UTF8.GetString(encodedDataAsBytes);
                            string originalLoginPair = loginSecret[0] + ":" + originalPassword;
                            lstLoginCredentials.Add(originalLoginPair);
                        }
                    }
                }
            }
            // The pairs are rejoined with ';' and no trailing separator, so two pairs give one
            // separator between them.
            return string.Join(";", lstLoginCredentials);
        }
        #endregion
    }
}
