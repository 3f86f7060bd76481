/*
 * Finds agent-rollout device groups in a three-level hierarchy and adds devices to them or removes
 * devices from them through the discovery object held by DeviceGroup. Lookups start at
 * GetTrackItOfferGroup, which finds the root group named "Track-It!". GetSubGroups then lists that
 * group's children to find an OS-wide "All ..." group, and a second GetSubGroups call finds the
 * "Audited ..." group beneath it. Each step returns a WebResponse in which a non-empty ErrorMsg
 * marks failure; a service error is passed upward with its own code, while a missing group becomes
 * code -1 with a fixed configuration message. Exceptions raised during lookups or assignment are
 * logged and rethrown.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using System;
using System.Linq;

namespace TrackIt.Core.BLL.Administration.Inventory
{
    /// <summary>
    /// Wraps group lookups and device membership changes over one discovery object; apart from the
    /// static name getters, every method goes through the discovery object, directly or through
    /// another method of this class.
    /// </summary>
    public class DeviceGroup
    {
        #region Member Variables

        /// <summary>
        /// Set only by the constructor; when it is null, the internal API methods return null
        /// instead of a response.
        /// </summary>
        readonly IDiscoveryBase objDiscoveryBase;

        #region Device Group Name

        /// <summary>
        /// Third-level group names that the search methods look for under each "All ..." group, and
        /// the root group name; every comparison against them ignores case under the current
        /// culture.
        /// </summary>
        const string AUDITED_WINDOWS_DEVICE_GROUP = "Audited Windows Devices";
        const string NON_AUDITED_WINDOWS_DEVICE_GROUP = "Non-audited Windows Devices";
        const string AUDITED_LINUX_32_DEVICE_GROUP = "Audited Linux 32-bit Devices";
        const string NON_AUDITED_LINUX_32_DEVICE_GROUP = "Non-audited Linux 32-bit Devices";
        const string AUDITED_LINUX_64_DEVICE_GROUP = "Audited Linux 64-bit Devices";
        const string NON_AUDITED_LINUX_64_DEVICE_GROUP = "Non-audited Linux 64-bit Devices";
        const string AUDITED_MAC_DEVICE_GROUP = "Audited macOS Devices";
        const string NON_AUDITED_MAC_DEVICE_GROUP = "Non-audited macOS Devices";
        const string TRACKIT_OFFER_GROUP = "Track-It!";

        /// <summary>
        /// Second-level group names expected directly under the "Track-It!" group, one per
        /// AgentRolloutType value handled by the switches below.
        /// </summary>
        const string ALL_Windows_DEVICE_GROUP = "All Windows Devices";
        const string ALL_LINUX_32_DEVICE_GROUP = "All Linux 32-Bit Devices";
        const string ALL_LINUX_64_DEVICE_GROUP = "All Linux 64-Bit Devices";
        const string ALL_MAC_DEVICE_GROUP = "All Mac Devices";

        #endregion

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// No null check is made here; a null discovery object only shows up later, as null
        /// responses from the API methods.
        /// </summary>
        public DeviceGroup(IDiscoveryBase discovery)
        {
            objDiscoveryBase = discovery;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The static getters expose the group name constants so callers can use the same names
        /// without an instance.
        /// </summary>
        public static string GetAllWindowsDeviceGroup()
        {
            return ALL_Windows_DEVICE_GROUP;
        }

        public static string GetAllLinux_32DeviceGroup()
        {
            return ALL_LINUX_32_DEVICE_GROUP;
        }

        public static string GetAllLinux_64DeviceGroup()
        {
            return ALL_LINUX_64_DEVICE_GROUP;
        }

        public static string GetAllMacDeviceGroup()
        {
            return ALL_MAC_DEVICE_GROUP;
        }


        public static string GetAuditedWindowsDeviceGroup()
        {
            return AUDITED_WINDOWS_DEVICE_GROUP;
        }

        public static string GetNonAuditedWindowsDeviceGroup()
        {
            return NON_AUDITED_WINDOWS_DEVICE_GROUP;
        }

        public static string GetAuditedLinux_32DeviceGroup()
        {
            return AUDITED_LINUX_32_DEVICE_GROUP;
        }

        public static string GetNonAuditedLinux_32DeviceGroup()
        {
            return NON_AUDITED_LINUX_32_DEVICE_GROUP;
        }

        public static string GetAuditedLinux_64DeviceGroup()
        {
            return AUDITED_LINUX_64_DEVICE_GROUP;
        }

        public static string GetNonAuditedLinux_64DeviceGroup()
        {
            return NON_AUDITED_LINUX_64_DEVICE_GROUP;
        }

        public static string GetAuditedMACDeviceGroup()
        {
            return AUDITED_MAC_DEVICE_GROUP;
        }

        public static string GetNonAuditedMACDeviceGroup()
        {
            return NON_AUDITED_MAC_DEVICE_GROUP;
        }

        /// <summary>
        /// Callers judge success by an empty ErrorMsg, not by errorCode, so a success response
        /// keeps the defaults of code 0 and a null message.
        /// </summary>
        public WebResponse<T> GetResponse<T>(T Result, int errorCode = 0, string errormsg = null)
        {
            return new WebResponse<T> { Result = Result, errorCode = errorCode, ErrorMsg = errormsg };
        }

        /// <summary>
        /// Resolves the audited group for the given OS with GetOSSpecificAutoInstallRolloutGroup,
        /// then adds the device to it with a PUT; each call repeats the full three-level lookup.
        /// </summary>
        public WebResponse<Result<OperationResult>> AssignAssetToInstallRolloutDeviceGroup(int deviceId, AgentRolloutType agentRolloutType)
        {
            try
            {
                WebResponse<DeviceGroupAttr> deviceGroup = GetOSSpecificAutoInstallRolloutGroup(agentRolloutType);
                // Only a lookup with an empty ErrorMsg yields a usable group id; otherwise Result
                // is null and must not be read.
                if (string.IsNullOrEmpty(deviceGroup.ErrorMsg))
                {
                    // The group id goes first and the device id second, matching the parameter
                    // order of AddAssetToDeviceGroup.
                    return AddAssetToDeviceGroup(deviceGroup.Result.id, deviceId);
                }
                else
                {
                    // Forwards the lookup's code and message unchanged, so a missing group reaches
                    // the caller as -1 with the configuration message.
                    return GetResponse<Result<OperationResult>>(null, deviceGroup.errorCode, deviceGroup.ErrorMsg);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while assigning asset to auto install rollout group.");
                throw;
            }
        }

        /// <summary>
        /// Skips the lookup when the caller already holds the rollout group, for example a value
        /// taken from GetAllAutoInstallRolloutGroup; a null rolloutGroup throws, and the exception
        /// is logged and rethrown.
        /// </summary>
        public WebResponse<Result<OperationResult>> AssignAssetToInstallRolloutDeviceGroup(int deviceId, DeviceGroupAttr rolloutGroup)
        {
            try
            {
                return AddAssetToDeviceGroup(rolloutGroup.id, deviceId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while assigning asset to auto install rollout group.");
                throw;
            }
        }

        /// <summary>
        /// Returns the "All ..." groups found directly under "Track-It!", each paired with its OS
        /// type; with rolloutType set, the list holds exactly one pair, otherwise one pair per
        /// matching group that was found.
        /// </summary>
        public WebResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>> GetParentLevelRolloutGroupsUnderTrackItFolder(AgentRolloutType? rolloutType = null)
        {
            try
            {
                // Stays empty when the child listing has no Values, and the method still returns
                // it as a success.
                List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>> resultList = new List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>();

                WebResponse<DeviceGroupAttr> trackItGroup = GetTrackItOfferGroup();
                if (string.IsNullOrEmpty(trackItGroup.ErrorMsg))
                {
                    // rolloutGroups is read before its null test below, so a null listing raises
                    // an exception that goes to the catch block instead of becoming an error
                    // response.
                    WebResponse<Result<List<DeviceGroupAttr>>> rolloutGroups = GetSubGroups(trackItGroup.Result.id);
                    if (string.IsNullOrEmpty(rolloutGroups.ErrorMsg))
                    {
                        if (rolloutGroups != null && rolloutGroups.Result != null)
                        {
                            List<DeviceGroupAttr> rolloutGroupList = rolloutGroups.Result.Values;
                            if (rolloutGroupList != null)
                            {
                                // Keeps only children whose names match one of the four "All ..."
                                // names; any other child under "Track-It!" is ignored here.
                                IEnumerable<DeviceGroupAttr> groups = rolloutGroupList.Where(x => x.name.Equals(ALL_Windows_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase) ||
                                    x.name.Equals(ALL_LINUX_32_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase) ||
                                    x.name.Equals(ALL_LINUX_64_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase) ||
                                    x.name.Equals(ALL_MAC_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase));

                                // With a type given, the pair is added even when no group matches:
                                // for example, if only "All Windows Devices" exists and MAC is
                                // asked for, the result holds (MAC, null).
                                if (rolloutType.HasValue)
                                {
                                    string rolloutGroupName = "";
                                    switch (rolloutType)
                                    {
                                        case AgentRolloutType.WINDOWS:
                                            rolloutGroupName = ALL_Windows_DEVICE_GROUP;
                                            break;
                                        case AgentRolloutType.LINUX_32:
                                            rolloutGroupName = ALL_LINUX_32_DEVICE_GROUP;
                                            break;
                                        case AgentRolloutType.LINUX_64:
                                            rolloutGroupName = ALL_LINUX_64_DEVICE_GROUP;
                                            break;
                                        case AgentRolloutType.MAC:
                                            rolloutGroupName = ALL_MAC_DEVICE_GROUP;
                                            break;
                                    }
                                    // If several children share the name, only the first one in
                                    // listing order is used.
                                    DeviceGroupAttr result = groups.FirstOrDefault(x => x.name.Equals(rolloutGroupName, StringComparison.CurrentCultureIgnoreCase));
                                    resultList.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(rolloutType.Value, result));
                                }
                                else
                                {
                                    // Pairs appear in listing order, which the request asks to be
                                    // sorted by name ascending, not in enum order.
                                    foreach (DeviceGroupAttr rolloutGroup in groups)
                                    {
                                        if (rolloutGroup != null)
                                        {
                                            if (rolloutGroup.name.Equals(ALL_LINUX_32_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                resultList.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.LINUX_32, rolloutGroup));
                                            }
                                            else if (rolloutGroup.name.Equals(ALL_LINUX_64_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                resultList.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.LINUX_64, rolloutGroup));
                                            }
                                            else if (rolloutGroup.name.Equals(ALL_Windows_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                resultList.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.WINDOWS, rolloutGroup));
                                            }
                                            else if (rolloutGroup.name.Equals(ALL_MAC_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                resultList.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.MAC, rolloutGroup));
                                            }
                                        }
                                    }
                                }
                            }
                            // Reached whenever the listing has a Result, even if no "All ..."
                            // group matched, so an empty list is a success.
                            return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(resultList);
                        }
                        else
                        {
                            Log.Error(string.Format("No groups exist in  group {0}", TRACKIT_OFFER_GROUP));
                            // Code -1 marks a configuration problem detected here, as opposed to
                            // codes forwarded from the service.
                            return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                        }
                    }
                    else
                    {
                        return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, rolloutGroups.errorCode, rolloutGroups.ErrorMsg);
                    }
                }
                else
                {
                    return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, trackItGroup.errorCode, trackItGroup.ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while fetching groups within Track-It! Offer device group.");
                throw;
            }
        }

        /// <summary>
        /// Collects one audited group per child of "Track-It!", failing the whole call with -1 as
        /// soon as any child has no subgroups or no audited subgroup.
        /// </summary>
        public WebResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>> GetAllAutoInstallRolloutGroup()
        {
            try
            {
                List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>> rolloutGroupKeyValuePair = new List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>();

                WebResponse<DeviceGroupAttr> trackItGroup = GetTrackItOfferGroup();
                if (string.IsNullOrEmpty(trackItGroup.ErrorMsg))
                {
                    WebResponse<Result<List<DeviceGroupAttr>>> rolloutGroups = GetSubGroups(trackItGroup.Result.id);
                    if (string.IsNullOrEmpty(rolloutGroups.ErrorMsg))
                    {
                        if (rolloutGroups != null && rolloutGroups.Result != null)
                        {
                            List<DeviceGroupAttr> rolloutGroupList = rolloutGroups.Result.Values;
                            if (rolloutGroupList != null)
                            {
                                if (string.IsNullOrEmpty(trackItGroup.ErrorMsg))
                                {
                                    // Every child is scanned, not only the four "All ..." groups,
                                    // so any extra child without an audited subgroup causes the -1
                                    // failure.
                                    foreach (var rolloutGroup in rolloutGroupList)
                                    {
                                        // This makes one more request per child: with four
                                        // children, the call makes six requests in all, counting
                                        // the root and "Track-It!" listings.
                                        WebResponse<Result<List<DeviceGroupAttr>>> rolloutChildeLevelGroups = GetSubGroups(rolloutGroup.id);
                                        if (string.IsNullOrEmpty(rolloutChildeLevelGroups.ErrorMsg))
                                        {
                                            if (rolloutChildeLevelGroups != null && rolloutChildeLevelGroups.Result != null && rolloutChildeLevelGroups.Result.Values != null && rolloutChildeLevelGroups.Result.Values.Count > 0)
                                            {
                                                // The first audited subgroup of any OS is taken, not
                                                // necessarily the one matching the parent's name: if
                                                // "All Windows Devices" held only "Audited macOS
                                                // Devices", the pair added would be (MAC, that
                                                // group).
                                                DeviceGroupAttr subGroup = rolloutChildeLevelGroups.Result.Values.FirstOrDefault(x => x.name.Equals(AUDITED_WINDOWS_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase) || x.name.Equals(AUDITED_LINUX_32_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase)
                                                       ||
                                                       x.name.Equals(AUDITED_LINUX_64_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase)
                                                       ||
                                                       x.name.Equals(AUDITED_MAC_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase));
                                                // The type comes from the audited subgroup's own
                                                // name, so two children holding same-named audited
                                                // groups give two pairs with the same type.
                                                if (subGroup != null)
                                                {
                                                    if (subGroup.name.Equals(AUDITED_LINUX_32_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        rolloutGroupKeyValuePair.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.LINUX_32, subGroup));
                                                    }
                                                    else if (subGroup.name.Equals(AUDITED_LINUX_64_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        rolloutGroupKeyValuePair.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.LINUX_64, subGroup));
                                                    }
                                                    else if (subGroup.name.Equals(AUDITED_WINDOWS_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        rolloutGroupKeyValuePair.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.WINDOWS, subGroup));
                                                    }
                                                    else if (subGroup.name.Equals(AUDITED_MAC_DEVICE_GROUP, StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        rolloutGroupKeyValuePair.Add(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>(AgentRolloutType.MAC, subGroup));
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error(string.Format("Group rollout group found in {0}.", rolloutGroup.name));
                                                    // Returning here discards any pairs already
                                                    // collected for earlier children.
                                                    return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                                                }
                                            }
                                            else
                                            {
                                                Log.Error(string.Format("No groups exist in  group {0}.", rolloutGroup.name));
                                                // A child with an empty or missing subgroup listing
                                                // also fails the whole call rather than being
                                                // skipped.
                                                return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                                            }
                                        }
                                        else
                                        {
                                            // A service error on any child listing is returned
                                            // with its own code, ending the scan.
                                            return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, rolloutChildeLevelGroups.errorCode, rolloutChildeLevelGroups.ErrorMsg);
                                        }
                                    }
                                }
                                else
                                {
                                    return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, trackItGroup.errorCode, trackItGroup.ErrorMsg);
                                }
                            }
                        }
                        else
                        {
                            Log.Error(string.Format("No groups exist in  group {0}", TRACKIT_OFFER_GROUP));
                            return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                        }
                    }
                    else
                    {
                        return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, rolloutGroups.errorCode, rolloutGroups.ErrorMsg);
                    }
                }
                else
                {
                    return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(null, trackItGroup.errorCode, trackItGroup.ErrorMsg);
                }
                
                // Reached after every child yielded a pair, or when the child listing had no
                // Values, in which case the list is empty and still counts as success.
                return GetResponse<List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>>>(rolloutGroupKeyValuePair);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while fetching groups within Track-It! Offer device group.");
                throw;
            }
        }

        /// <summary>
        /// Walks "Track-It!", then the "All ..." group for the type, then its "Audited ..." child;
        /// for example LINUX_64 looks for "All Linux 64-Bit Devices" and then "Audited Linux 64-bit
        /// Devices", and the differing capital B causes no mismatch because case is ignored.
        /// </summary>
        public WebResponse<DeviceGroupAttr> GetOSSpecificAutoInstallRolloutGroup(AgentRolloutType agentRolloutType)
        {
            try
            {
                string parentGroupName = null;
                string groupName = null;
                // A type not listed here leaves both names null; String.Equals with a null value
                // returns false, so the parent lookup finds nothing and the method returns -1.
                switch (agentRolloutType)
                {
                    case AgentRolloutType.WINDOWS:
                        parentGroupName = ALL_Windows_DEVICE_GROUP;
                        groupName = AUDITED_WINDOWS_DEVICE_GROUP;
                        break;
                    case AgentRolloutType.LINUX_32:
                        parentGroupName = ALL_LINUX_32_DEVICE_GROUP;
                        groupName = AUDITED_LINUX_32_DEVICE_GROUP;
                        break;
                    case AgentRolloutType.MAC:
                        parentGroupName = ALL_MAC_DEVICE_GROUP;
                        groupName = AUDITED_MAC_DEVICE_GROUP;
                        break;
                    case AgentRolloutType.LINUX_64:
                        parentGroupName = ALL_LINUX_64_DEVICE_GROUP;
                        groupName = AUDITED_LINUX_64_DEVICE_GROUP;
                        break;
                }

                WebResponse<DeviceGroupAttr> trackItGroup = GetTrackItOfferGroup();
                if (string.IsNullOrEmpty(trackItGroup.ErrorMsg))
                {
                    WebResponse<Result<List<DeviceGroupAttr>>> rolloutGroups = GetSubGroups(trackItGroup.Result.id);
                    if (string.IsNullOrEmpty(rolloutGroups.ErrorMsg))
                    {
                        if (rolloutGroups != null && rolloutGroups.Result != null && rolloutGroups.Result.Values != null)
                        {
                            // Only the first child with a matching name is used; its id drives the
                            // next listing.
                            DeviceGroupAttr parentGroup = rolloutGroups.Result.Values.FirstOrDefault(x => x.name.Equals(parentGroupName, StringComparison.CurrentCultureIgnoreCase));
                            if (parentGroup != null)
                            {
                                if (string.IsNullOrEmpty(trackItGroup.ErrorMsg))
                                {
                                    // This is the third request of the walk, after the root
                                    // listing and the "Track-It!" listing.
                                    WebResponse<Result<List<DeviceGroupAttr>>> rolloutChildeLevelGroups = GetSubGroups(parentGroup.id);
                                    if (string.IsNullOrEmpty(rolloutChildeLevelGroups.ErrorMsg))
                                    {
                                        if (rolloutChildeLevelGroups != null && rolloutChildeLevelGroups.Result != null && rolloutChildeLevelGroups.Result.Values != null && rolloutChildeLevelGroups.Result.Values.Count > 0)
                                        {
                                            // A match is required under this parent only; an
                                            // audited group with the same name elsewhere in the
                                            // tree is not considered.
                                            DeviceGroupAttr result = rolloutChildeLevelGroups.Result.Values.FirstOrDefault(x => x.name.Equals(groupName, StringComparison.CurrentCultureIgnoreCase));
                                            if (result != null)
                                            {
                                                return GetResponse<DeviceGroupAttr>(result);
                                            }
                                            else
                                            {
                                                Log.Error(string.Format("Group {0} not found.", groupName));
                                                // Each missing level is logged with its group name
                                                // and returned with the same -1 message, so callers
                                                // cannot tell from the response which level was
                                                // absent.
                                                return GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                                            }
                                        }
                                        else
                                        {
                                            Log.Error(string.Format("No groups exist in  group {0}.", parentGroup));
                                            return GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                                        }
                                    }
                                    else
                                    {
                                        return GetResponse<DeviceGroupAttr>(null, rolloutChildeLevelGroups.errorCode, rolloutChildeLevelGroups.ErrorMsg);
                                    }
                                }
                                else
                                {
                                    return GetResponse<DeviceGroupAttr>(null, trackItGroup.errorCode, trackItGroup.ErrorMsg);
                                }

                            }
                            else
                            {
                                Log.Error(string.Format("Group {0} not found.", parentGroupName));
                                return GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                            }
                        }
                        else
                        {
                            Log.Error(string.Format("No groups exist in  group {0}", TRACKIT_OFFER_GROUP));
                            return GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");

                        }
                    }
                    else
                    {
                        return GetResponse<DeviceGroupAttr>(null, rolloutGroups.errorCode, rolloutGroups.ErrorMsg);
                    }
                }
                else
                {
                    return GetResponse<DeviceGroupAttr>(null, trackItGroup.errorCode, trackItGroup.ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while fetching groups within Track-It! Offer device group.");
                throw;
            }
        }

        /// <summary>
        /// Returns the root listing's error when it carries one, and code -1 when the listing is
        /// missing, has no groups, or has none named "Track-It!". Search is limited to what
        /// GetRootLevelGroups returns.
        /// </summary>
        public WebResponse<DeviceGroupAttr> GetTrackItOfferGroup()
        {
            try
            {
                WebResponse<Result<List<DeviceGroupAttr>>> rootGroups = GetRootLevelGroups();
                WebResponse<DeviceGroupAttr> resultObj = null;
                // A present listing with an empty ErrorMsg but no Values or zero groups falls
                // through to the final branch, not to the error-forwarding one.
                if (rootGroups != null && string.IsNullOrEmpty(rootGroups.ErrorMsg) && rootGroups.Result != null && rootGroups.Result.Values != null && rootGroups.Result.Values.Count > 0)
                {
                    // Only the first root group named "Track-It!", ignoring case, is returned;
                    // later duplicates are never seen by any lookup.
                    DeviceGroupAttr result = rootGroups.Result.Values.FirstOrDefault(x => x.name.Equals(TRACKIT_OFFER_GROUP, StringComparison.CurrentCultureIgnoreCase));

                    if (result == null)
                    {
                        Log.Error("No Track-It group found in device groups.");
                        resultObj = GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                    }
                    else
                    {
                        resultObj = GetResponse<DeviceGroupAttr>(result);
                    }
                }
                else if (rootGroups != null && !string.IsNullOrEmpty(rootGroups.ErrorMsg))
                {
                    resultObj = GetResponse<DeviceGroupAttr>(null, rootGroups.errorCode, rootGroups.ErrorMsg);
                }
                else
                {
                    // Covers both a null listing, which happens when there is no discovery object,
                    // and an empty one.
                    Log.Error("No device groups found.");
                    resultObj = GetResponse<DeviceGroupAttr>(null, -1, "Incorrect configuration settings. Visit Track-It help page to know more about how to import essential configuration settings.");
                }
                return resultObj;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while fetching Track-It! Offer group.");
                throw;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds the device to the group with a PUT and an empty body; returns null when there is no
        /// discovery object, so callers that read the result must allow for null.
        /// </summary>
        internal WebResponse<Result<OperationResult>> AddAssetToDeviceGroup(int group, int asset)
        {
            if (objDiscoveryBase != null)
            {
                // The group id fills the first path segment and the asset id the second, for
                // example group 12 and asset 345 give "group/subgroup/12/device/345".
                string uri = string.Format(@"group/subgroup/{0}/device/{1}", group, asset);
                return objDiscoveryBase.SendWebRequest<Result<OperationResult>>(uri,
                    WebRequestType.PUT, "");
            }
            return null;
        }

        /// <summary>
        /// Uses the same path as AddAssetToDeviceGroup with DELETE, and its response type is
        /// OperationResult without the Result wrapper.
        /// </summary>
        internal WebResponse<OperationResult> RemoveAssetFromDeviceGroup(int group, int asset)
        {
            if (objDiscoveryBase != null)
            {
                string uri = string.Format(@"group/subgroup/{0}/device/{1}", group, asset);
                return objDiscoveryBase.SendWebRequest<OperationResult>(uri, WebRequestType.DELETE, "");
            }

            return null;
        }

        #region Device Group APIs

        /// <summary>
        /// Lists top-level groups only; the query asks for full details, no hierarchy, sorting by
        /// name ascending and at most 100 groups, so a "Track-It!" group beyond that count would
        /// not be found.
        /// </summary>
        internal WebResponse<Result<List<DeviceGroupAttr>>> GetRootLevelGroups()
        {
            if (objDiscoveryBase != null)
            {
                // The custom contract resolver is built with the names groups, total and errorCode
                // and is used for deserializing this listing into Result.
                return objDiscoveryBase.SendWebRequest<Result<List<DeviceGroupAttr>>>(string.Format(@"group/subgroups?brief=false&sort=name&asc=true&hierarchy=false&count=100"), WebRequestType.GET, "", new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("groups", "total", "errorCode") });
            }

            return null;
        }

        /// <summary>
        /// Lists the direct children of one group with the same query options as
        /// GetRootLevelGroups, including the limit of 100, so each level of every lookup sees at
        /// most 100 groups.
        /// </summary>
        internal WebResponse<Result<List<DeviceGroupAttr>>> GetSubGroups(int groupId)
        {
            if (objDiscoveryBase != null)
            {
                // The group id is inserted into the path before the query string; the same
                // resolver as for the root listing shapes deserialization.
                return objDiscoveryBase.SendWebRequest<Result<List<DeviceGroupAttr>>>(string.Format(@"group/subgroup/{0}/subgroups?brief=false&sort=name&asc=true&hierarchy=false&count=100", groupId), WebRequestType.GET, "", new JsonSerializerSettings { ContractResolver = new DynamicChangePropertyName("groups", "total", "errorCode") });
            }

            return null;
        }

        #endregion

        #endregion
    }
}
