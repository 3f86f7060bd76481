/*
 * Maps operating system strings and assets to agent rollout platforms, and keeps the four rollout
 * configurations (Windows, Linux_32, Linux_64, Mac) in step with device groups and account
 * credentials. Static helpers turn an OS string into rollout types, and a rollout type into its
 * configuration name or parent dynamic device group. Instance methods build RolloutConfiguration,
 * DeviceGroup and account objects from the shared _discovery dependency and look up a platform's
 * configuration, setting it up when it is missing on the add, remove and credential-assign paths.
 * They then assign or remove a group or credential. The multi-platform wrappers walk the platforms
 * in the order Windows, Linux_32, Linux_64, Mac and stop at the first failure, leaving earlier
 * platforms already changed.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using TrackIt.Core.Utilities.Common.Logging;
    using TrackIt.Core.BLL.Administration.Inventory.Bcm;
    using TrackIt.Core.DAL.BOM.Inventory;
    using TrackIt.Core.DAL.DataAccess;
    using TrackIt.Framework.ErrorHandling;

    /// <summary>
    /// Gets ApplicationContext from Inventory through the base constructor; the instance methods
    /// read it for resources and system properties.
    /// </summary>
    public class AgentRollout : Inventory
    {
        /// <summary>
        /// Discovery dependency handed to every RolloutConfiguration, DeviceGroup and
        /// DiscoveryAndAgentRolloutAccount this class creates. Only the two-argument constructor
        /// assigns it, so it stays null when the single-argument constructor is used.
        /// </summary>
        private readonly IDiscoveryBase _discovery;
        /// <summary>
        /// Names of the four rollout configurations and of the rollout folder, exposed through the
        /// static getters below so callers and GetRolloutName share one spelling.
        /// </summary>
        private const string WINDOWS_AGENT_ROLLOUT_CONFIGURATION_NAME = "Windows Agent Rollout";
        private const string LINUX_32_AGENT_ROLLOUT_CONFIGURATION_NAME = "Linux_32 Agent Rollout";
        private const string LINUX_64_AGENT_ROLLOUT_CONFIGURATION_NAME = "Linux_64 Agent Rollout";
        private const string MAC_AGENT_ROLLOUT_CONFIGURATION_NAME = "MAC Agent Rollout";
        private const string TRACK_IT_ROLLOUT_FOLDER = "Track-It!";

        public AgentRollout(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }
        /// <summary>
        /// Chains to the other constructor so the base receives applicationContext first, which is
        /// null when the argument is omitted, and then stores discovery.
        /// </summary>
        public AgentRollout(IDiscoveryBase discovery,ApplicationContext applicationContext=null)
            :this(applicationContext)
        {
          _discovery = discovery;
        }
        public static string GetWindowsRolloutName()
        {
            return WINDOWS_AGENT_ROLLOUT_CONFIGURATION_NAME;
        }

        public static string GetLinux_32RolloutName()
        {
            return LINUX_32_AGENT_ROLLOUT_CONFIGURATION_NAME;
        }

        public static string GetLinux_64RolloutName()
        {
            return LINUX_64_AGENT_ROLLOUT_CONFIGURATION_NAME;
        }

        public static string GetMACRolloutName()
        {
            return MAC_AGENT_ROLLOUT_CONFIGURATION_NAME;
        }
        public static string GetTrackItRolloutFolderName()
        {
            return TRACK_IT_ROLLOUT_FOLDER;
        }
        /// <summary>
        /// Classifies an OS description by substring tests, checked in the order Windows, Mac,
        /// Linux, so the first matching family wins. A null or empty string, or one that matches no
        /// family, gives an empty list rather than null.
        /// </summary>
        public static List<AgentRolloutType> GetRolloutType(string OperatingSystem)
        {
            List<AgentRolloutType> rolloutTypes = new List<AgentRolloutType>();
            if (string.IsNullOrEmpty(OperatingSystem))
            {
                return rolloutTypes;
            }
            // Windows needs both words: "Microsoft Windows Server 2019" gives [WINDOWS], but
            // "Windows 10" alone matches nothing and falls through to the Mac and Linux tests.
            // Matching ignores case under the current culture.
            if (OperatingSystem.IndexOf("Microsoft", StringComparison.CurrentCultureIgnoreCase) != -1 &&
                OperatingSystem.IndexOf("Windows", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                //This is a Microsoft Windows OS
                rolloutTypes.Add(AgentRolloutType.WINDOWS);
            }
            else if (OperatingSystem.IndexOf("Mac OS", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                OperatingSystem.IndexOf("macOS", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                //This is a Mac OS
                rolloutTypes.Add(AgentRolloutType.MAC);
            }
            else if (OperatingSystem.IndexOf("Linux", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                //This is a Linux OS
                rolloutTypes.Add(AgentRolloutType.LINUX_32);
                // A Linux string always yields two entries, so "Ubuntu Linux" gives [LINUX_32,
                // LINUX_64] and a caller iterating the list handles both configurations.
                rolloutTypes.Add(AgentRolloutType.LINUX_64);
            }
            return rolloutTypes;
        }

        /// <summary>
        /// Decides whether an agent can be pushed to an asset: the asset needs an IP address, an OS
        /// version and one of three asset types, and at least one rollout account must exist.
        /// assetObj must not be null, because its properties are read without a check.
        /// </summary>
        public bool CanRolloutAgentOnAsset(Asset assetObj)
        {

            // The cheap property checks run first, so the account lookup is skipped for unsuitable
            // assets. AssetType is compared with ==, which is case-sensitive, so "server" is
            // rejected while "Server" passes.
            if (string.IsNullOrEmpty(assetObj.IPAddress)
                || string.IsNullOrEmpty(assetObj.OSVersion)
                || (assetObj.AssetType != "Workstation"
                    && assetObj.AssetType != "Server"
                    && assetObj.AssetType != "Laptop"))
            {

                return false;
            }
            return CheckIfRolloutCredentials();
        }

        /// <summary>
        /// Returns the configuration name for a rollout type; any value outside the four handled
        /// cases falls to default and returns the empty string it started with, not null.
        /// </summary>
        public static string GetRolloutName(AgentRolloutType agentRolloutType)
        {
            string rolloutName = "";
           
            switch (agentRolloutType)
            {
                case AgentRolloutType.WINDOWS:
                    rolloutName = GetWindowsRolloutName();
                    break;
                case AgentRolloutType.LINUX_32:
                    rolloutName = GetLinux_32RolloutName();
                    break;
                case AgentRolloutType.LINUX_64:
                    rolloutName = GetLinux_64RolloutName();
                    break;
                case AgentRolloutType.MAC:
                    rolloutName = GetMACRolloutName();
                    break;
                default:
                    break;
            }
            return rolloutName;
        }

        /// <summary>
        /// Reports whether any discovery or agent rollout account exists, and is used as the gate
        /// for CanRolloutAgentOnAsset and both group wrappers.
        /// </summary>
        public bool CheckIfRolloutCredentials()
        {
            List<DiscoveryAndAgentRolloutAccountAttr> discoveryAccounts = null;
            using (DiscoveryAndAgentRolloutAccount discoveryAccount = new DiscoveryAndAgentRolloutAccount(_discovery,this.ApplicationContext))
            {
                // The accounts are read inside the using block so the account object is disposed
                // before the list is examined. Only the returned list is used after disposal.
                discoveryAccounts = discoveryAccount.GetAccounts();
            }
            // A null list and an empty list are both treated as "no credentials".
            if (discoveryAccounts == null || discoveryAccounts.Count == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Assigns one credential to all four rollout configurations through the per-type overload.
        /// Each call may set up a missing configuration first.
        /// </summary>
        public  TrackIt.Core.BLL.Administration.Inventory.Bcm.WebResponse<AccountCredentialDetails> SetAccountCredentialsToRollout(int accountCredentialId) {
            WebResponse<AccountCredentialDetails> result = SetAccountCredentialsToRollout(accountCredentialId, AgentRolloutType.WINDOWS);
            // A non-zero errorCode stops the sequence and is returned as is. For example, a
            // failure on LINUX_64 leaves the Windows and Linux_32 assignments in place, and the
            // Mac assignment is never attempted.
            if (result.errorCode != 0) {
                Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.WINDOWS.ToString(), result.errorCode);
                return result;
            }
            result = SetAccountCredentialsToRollout(accountCredentialId, AgentRolloutType.LINUX_32);
            if (result.errorCode != 0) {
                Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.LINUX_32.ToString(), result.errorCode);
                return result;
            }
            result = SetAccountCredentialsToRollout(accountCredentialId, AgentRolloutType.LINUX_64);
            if (result.errorCode != 0) {
                Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.LINUX_64.ToString(), result.errorCode);
                return result;
            }
            result = SetAccountCredentialsToRollout(accountCredentialId, AgentRolloutType.MAC);
            if (result.errorCode != 0) {
                Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.MAC.ToString(), result.errorCode);
                return result;
            }
            return result;
        }
        /// <summary>
        /// Gets the system property for automatically rolling out agents on discovered devices.
        /// </summary>
        public bool GetAutoRolloutOnDiscoveredDeviceSetting() {
            string InstallAgentsOnDiscoveredDevices = this.GetSysProp("InstallAgentsOnDiscoveredDevices");
            bool result = false;
            // TryParse leaves result false when the property is missing or unparseable. Values are
            // matched without regard to case, so the "True" and "False" strings written by the
            // save method read back correctly.
            Boolean.TryParse(InstallAgentsOnDiscoveredDevices, out result);
            return result;
        }
        public  WebResponse<OperationResult> SaveAutoRolloutOnDiscoveredDeviceSetting(bool AutoRolloutOnDiscoveredDevice)
        {
            WebResponse<OperationResult> response = new WebResponse<OperationResult>();
            // bool.ToString writes "True" or "False", which is the form the getter parses.
            ApplicationContext.MetaData.SysProps.set_SysProp("InstallAgentsOnDiscoveredDevices", AutoRolloutOnDiscoveredDevice.ToString());
            // The change is pushed through SyncChanges after the property is set. The returned
            // response is a fresh WebResponse with no fields set here.
            this.SyncChanges(new Common.SyncChangesObject(Common.SyncAction.Add, Common.SyncCategory.SysProps, "syspropseq={0}", 0));
            return response;
        }
        /// <summary>
        /// Adds the "All Windows","All Mac" and "All Linux_32" and "All Linux_64" Dynamic group to the respective
        /// Windows Agent Rollout,MAC Agent Rollout and Linux Rollout Configurations.
        /// </summary>
        public WebResponse<OperationResult> AddAllDeviceGroupToRolloutConfigurations()
        {
            // Without any rollout account, nothing is changed and errorCode -1 is returned with
            // localized message 5719.
            if (!CheckIfRolloutCredentials())
            {
                return new WebResponse<OperationResult>() { ErrorMsg = this.ApplicationContext.ResourceManager.GetLocalizedString(5719), errorCode = -1 };
            }
            WebResponse<OperationResult> response = AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType.WINDOWS);
           
            // Each step runs only if the previous response has an empty ErrorMsg, so the last
            // response returned is either the first failure or the Mac result. An
            // InventoryException thrown by a step propagates out of this method.
            if (string.IsNullOrEmpty(response.ErrorMsg))
            {
                response = AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType.LINUX_32);
                if (string.IsNullOrEmpty(response.ErrorMsg))
                {
                    response = AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType.LINUX_64);
                    if (string.IsNullOrEmpty(response.ErrorMsg))
                    {
                        response = AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType.MAC);
                    }
                }
            }
            return response;
        }

        public WebResponse<OperationResult> RemoveAllDeviceGroupToRolloutConfigurations()
        {
            // Same credential gate and chaining as the add wrapper, but it removes the group from
            // each platform's configuration in the same order.
            if (!CheckIfRolloutCredentials())
            {
                return new WebResponse<OperationResult>() { ErrorMsg = this.ApplicationContext.ResourceManager.GetLocalizedString(5719), errorCode = -1 };
            }
            WebResponse<OperationResult> response = RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType.WINDOWS);
            if (string.IsNullOrEmpty(response.ErrorMsg))
            {
                response = RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType.LINUX_32);
                if (string.IsNullOrEmpty(response.ErrorMsg))
                {
                    response = RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType.LINUX_64);
                    if (string.IsNullOrEmpty(response.ErrorMsg))
                    {
                        response = RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType.MAC);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Returns the name of the dynamic "All" device group for a platform, as given by
        /// DeviceGroup, or null for any unhandled enum value.
        /// </summary>
        public static string GetParentDynamicDeviceGroup(AgentRolloutType agentRolloutType)
        {
            switch (agentRolloutType)
            {
                case AgentRolloutType.WINDOWS:
                    return DeviceGroup.GetAllWindowsDeviceGroup();
                case AgentRolloutType.LINUX_32:
                    return DeviceGroup.GetAllLinux_32DeviceGroup();
                case AgentRolloutType.LINUX_64:
                    return DeviceGroup.GetAllLinux_64DeviceGroup();
                case AgentRolloutType.MAC:
                    return DeviceGroup.GetAllMacDeviceGroup();
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Attaches the platform's parent-level Track-It! device group to its rollout configuration
        /// and marks the rollout as waiting for reassignment. The call is idempotent: if the group
        /// is already assigned, it returns success without further changes.
        /// </summary>
        public WebResponse<OperationResult> AddAllDeviceGroupToRolloutConfigurations(AgentRolloutType rolloutType)
        {
            RolloutConfiguration rolloutConfiguration = new RolloutConfiguration(_discovery);
            DeviceGroup deviceGroup = new DeviceGroup(_discovery);
            RolloutServerConfigurationAssignmentAttr rolloutConfigurationAttr = rolloutConfiguration.GetRolloutConfiguration(rolloutType);
            // SetupRolloutConfigurations is expected to return the configuration; its id is read
            // right after without a null check.
            if (rolloutConfigurationAttr == null)
            {
                //Means this configuration is not yet loaded. We need to load this first
                rolloutConfigurationAttr = rolloutConfiguration.SetupRolloutConfigurations(rolloutType);
            }
            int rolloutConfigurationAssignmentId = rolloutConfigurationAttr.id;
            //Assign the Folder represent by discovery & Rollout type
            WebResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>> dynDeviceGroups = deviceGroup.GetParentLevelRolloutGroupsUnderTrackItFolder(rolloutType);
            if (string.IsNullOrEmpty(dynDeviceGroups.ErrorMsg))
            {
                var deviceGroupAndRolloutTypes = dynDeviceGroups.Result;
                if (deviceGroupAndRolloutTypes.Count > 0)
                {
                    // Only the first group of a non-empty list is used; any further entries are
                    // ignored.
                    var deviceGroupAndRolloutType = deviceGroupAndRolloutTypes.FirstOrDefault();

                    //Only if the device group is not already assigned to this rollout configuration then
                    //we need to add it to the rollout configurations
                    if (!rolloutConfiguration.CheckIfGroupAssignedToRollout(rolloutConfigurationAssignmentId, deviceGroupAndRolloutType.Value.name))
                    {
                        WebResponse<Result<OperationResult>> rolloutGroupResponse = rolloutConfiguration.AssignRolloutServerConfigGroup(rolloutConfigurationAssignmentId, deviceGroupAndRolloutType.Value.id);
                        if (string.IsNullOrEmpty(rolloutGroupResponse.ErrorMsg))
                        {
                            // After a successful assignment the configuration's status is set to
                            // reassign-waiting, and that status call's error code and message
                            // become the result.
                            RolloutStatus status = new RolloutStatus();
                            status.SetStatusOfRollout(RolloutStatusType._STATUS_REASSIGNWAITING_);
                            var setStatusResponse = rolloutConfiguration.SetRolloutStatus(rolloutConfigurationAttr.id, status);
                            return deviceGroup.GetResponse<OperationResult>(null,
                                                                            setStatusResponse.errorCode,
                                                                            setStatusResponse.ErrorMsg);
                        }
                        return deviceGroup.GetResponse<OperationResult>(null,
                                                                        rolloutGroupResponse.errorCode,
                                                                        rolloutGroupResponse.ErrorMsg);
                    }
                    // The group was already assigned, so success is returned with code 0 and no
                    // message.
                    return deviceGroup.GetResponse<OperationResult>(null, 0, null);
                }
                else
                {
                    // An empty group list with no error message is treated as a broken BCM
                    // configuration import and thrown instead of returned.
                    throw new InventoryException(InventoryErrorCode.IncorrectBCMConfigurationImport);
                }
            }
            return deviceGroup.GetResponse<OperationResult>(null,
                                                                            dynDeviceGroups.errorCode,
                                                                            dynDeviceGroups.ErrorMsg);
        }

        /// <summary>
        /// Mirror of the add method: it removes the parent-level group from the configuration only
        /// if it is assigned, then marks the rollout reassign-waiting.
        /// </summary>
        public WebResponse<OperationResult> RemoveAllDeviceGroupToRolloutConfigurations(AgentRolloutType rolloutType)
        {
            RolloutConfiguration rolloutConfiguration = new RolloutConfiguration(_discovery);
            DeviceGroup deviceGroup = new DeviceGroup(_discovery);
            RolloutServerConfigurationAssignmentAttr rolloutConfigurationAttr = rolloutConfiguration.GetRolloutConfiguration(rolloutType);
            if (rolloutConfigurationAttr == null)
            {
                //Means this configuration is not yet loaded. We need to load this first
                rolloutConfigurationAttr = rolloutConfiguration.SetupRolloutConfigurations(rolloutType);
                // A configuration that had to be set up here is not checked for groups; success is
                // returned at once.
                return deviceGroup.GetResponse<OperationResult>(null, 0, null);
            }
            int rolloutConfigurationAssignmentId = rolloutConfigurationAttr.id;
            WebResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>> dynDeviceGroups = deviceGroup.GetParentLevelRolloutGroupsUnderTrackItFolder(rolloutType);
            if (string.IsNullOrEmpty(dynDeviceGroups.ErrorMsg))
            {
                var deviceGroupAndRolloutTypes = dynDeviceGroups.Result;
                if (deviceGroupAndRolloutTypes.Count > 0)
                {
                    var deviceGroupAndRolloutType = deviceGroupAndRolloutTypes.FirstOrDefault();

                    //Only if the device group is assigned to this rollout configuration then
                    //we need to remove it from the rollout configurations
                    if (rolloutConfiguration.CheckIfGroupAssignedToRollout(rolloutConfigurationAssignmentId, deviceGroupAndRolloutType.Value.name))
                    {
                        WebResponse<Result<OperationResult>> rolloutGroupResponse = rolloutConfiguration.RemoveRolloutServerConfigGroup(rolloutConfigurationAssignmentId, deviceGroupAndRolloutType.Value.id);
                        if (string.IsNullOrEmpty(rolloutGroupResponse.ErrorMsg))
                        {
                            RolloutStatus status = new RolloutStatus();
                            status.SetStatusOfRollout(RolloutStatusType._STATUS_REASSIGNWAITING_);
                            
                            var setStatusResponse = rolloutConfiguration.SetRolloutStatus(rolloutConfigurationAttr.id, status);
                            return deviceGroup.GetResponse<OperationResult>(null,
                                                                            setStatusResponse.errorCode,
                                                                            setStatusResponse.ErrorMsg);

                        }
                        return deviceGroup.GetResponse<OperationResult>(null,
                                                                        rolloutGroupResponse.errorCode,
                                                                        rolloutGroupResponse.ErrorMsg);
                    }
                    return deviceGroup.GetResponse<OperationResult>(null, 0, null);
                }
                else
                {
                    throw new InventoryException(InventoryErrorCode.IncorrectBCMConfigurationImport);
                }

            }
            return deviceGroup.GetResponse<OperationResult>(null,
                                                                            dynDeviceGroups.errorCode,
                                                                            dynDeviceGroups.ErrorMsg);
        }
        /// <summary>
        /// Links one account credential to one platform's configuration, setting the configuration
        /// up first if it does not exist. The result comes straight from
        /// SetRolloutServerConfigAccountCredentials.
        /// </summary>
        public WebResponse<AccountCredentialDetails> SetAccountCredentialsToRollout(int accountCredentialId, AgentRolloutType rolloutType)
        {
            RolloutConfiguration rolloutConfiguration = new RolloutConfiguration(_discovery);
            RolloutServerConfigurationAssignmentAttr rolloutConfigurationAttr = rolloutConfiguration.GetRolloutConfiguration(rolloutType);
            if (rolloutConfigurationAttr == null)
            {
                //Means this configuration is not yet loaded. We need to load this first
                rolloutConfigurationAttr = rolloutConfiguration.SetupRolloutConfigurations(rolloutType);
            }
            int rolloutConfigurationAssignmentId = rolloutConfigurationAttr.id;
        
            return  rolloutConfiguration.SetRolloutServerConfigAccountCredentials(rolloutConfigurationAssignmentId, accountCredentialId);
        }
        /// <summary>
        /// Unlinks a credential from all four configurations in the same order as the assign
        /// wrapper, stopping at the first non-zero errorCode. The per-type overload logs its own
        /// start and exit, so each platform adds a nested pair of log lines.
        /// </summary>
        public WebResponse<Result<OperationResult>> DeleteAccountCredentialsFromRollout(AccountAttr account) {
            Log.Info("Starting DeleteAccountCredentialsFromRollout method of AgentRollout");
            try {
                WebResponse<Result<OperationResult>> result = null;
                result = DeleteAccountCredentialsFromRollout(account, AgentRolloutType.WINDOWS);
                if (result.errorCode != 0) {
                    Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.WINDOWS.ToString(), result.errorCode);
                    return result;
                }
                result = DeleteAccountCredentialsFromRollout(account, AgentRolloutType.LINUX_32);
                if (result.errorCode != 0) {
                    Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.LINUX_32.ToString(), result.errorCode);
                    return result;
                }
                result = DeleteAccountCredentialsFromRollout(account, AgentRolloutType.LINUX_64);
                if (result.errorCode != 0) {
                    Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.LINUX_64.ToString(), result.errorCode);
                    return result;
                }
                result = DeleteAccountCredentialsFromRollout(account, AgentRolloutType.MAC);
                if (result.errorCode != 0) {
                    Log.Error("Error when setting account credential to Rollout:{0}.{1}", AgentRolloutType.MAC.ToString(), result.errorCode);
                    return result;
                }
                return result;
            }
            catch (Exception exception) {
                Log.Error(exception, "Error occured when deleting account credentials from rollout.");
                throw;
            }
            finally {
                Log.Info("Exiting DeleteAccountCredentialsFromRollout method of AgentRollout");
            }
        }
        /// <summary>
        /// Removes the rollout account on one platform's configuration that refers to the given
        /// credential. Unlike the assign path, a missing configuration is not set up here.
        /// </summary>
        public WebResponse<Result<OperationResult>> DeleteAccountCredentialsFromRollout(AccountAttr account, AgentRolloutType rolloutType)
        {
            Log.Info("Starting DeleteAccountCredentialsFromRollout method of AgentRollout");
            try
            {
                RolloutConfiguration rolloutConfiguration = new RolloutConfiguration(_discovery);
                RolloutServerConfigurationAssignmentAttr rolloutConfigurationAttr = rolloutConfiguration.GetRolloutConfiguration(rolloutType);
                // With no configuration, an error response with code -1 and a fixed message is
                // returned instead of creating one.
                if (rolloutConfigurationAttr != null)
                {
                    int rolloutConfigurationAssignmentId = rolloutConfigurationAttr.id;

                    var rolloutAccountCredentialsResponse = rolloutConfiguration.GetRolloutServerConfigAccountCredentials(rolloutConfigurationAssignmentId);
                    if (rolloutAccountCredentialsResponse.Result.Values.RolloutAccount != null)
                    {
                        // Rollout accounts are matched on AssignId against the credential id but
                        // deleted by their own RolloutAccountID. Only the first match is removed.
                        var rolloutAccountCredentialToDelete = rolloutAccountCredentialsResponse.Result.Values.RolloutAccount.FirstOrDefault(x => x.AssignId == account.accountCredentialId);
                        if (rolloutAccountCredentialToDelete != null)
                        {
                            return  rolloutConfiguration.DeleteRolloutServerConfigAccountCredentials(rolloutConfigurationAssignmentId, rolloutAccountCredentialToDelete.RolloutAccountID);
                        }
                    }
                }
                else
                {
                    return new WebResponse<Result<OperationResult>>() { errorCode = -1, ErrorMsg = "Incorrect configuration settings. Please contact Track-It administrator." };
                }
                // Nothing to unlink when the configuration has no rollout accounts or none matches
                // this credential.
                return new WebResponse<Result<OperationResult>>();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error occured when deleting account credentials from rollout.");
                throw;
            }
            finally
            {
                Log.Info("Exiting DeleteAccountCredentialsFromRollout method of AgentRollout");
            }
        }
    }
}
