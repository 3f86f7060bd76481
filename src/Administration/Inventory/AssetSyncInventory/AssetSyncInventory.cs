/*
 * Pulls device records from a discovery service through IDiscoveryBase and ImportInventory and
 * writes one Asset row per device, creating it or updating the stored one. Sync runs a delta:
 * GetFilteredDeviceInfos fetches the computer system, CPU, OS and network views, keeps the devices
 * updated since the stored cut-off and de-duplicates the side lists. SaveDeviceInformation then
 * joins each device to its side rows by DeviceID and hands them to
 * PopulateImportedAssetInformtion, which builds and persists the Asset. SyncAuditedAssets is
 * polled with a caller-owned tracking list: it decides which pending audits finished or timed out
 * and saves their status through the same path. Settings are an XML-serialized
 * AssetSyncConfiguration kept in a system property, and the vendor list is loaded once per
 * instance and reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.DataProcessing;
using NAMMETADATALib;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory.Dto;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.BOM.Vendor;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Common.Logging;
using TrackIt.Executables.ServiceManagement.Core;


namespace TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory
{
    public class AssetSyncInventory : Component
    {
        /// <summary>
        /// Name of the system property holding the XML form of AssetSyncConfiguration;
        /// GetSyncConfiguration reads it and SaveSyncConfiguration writes it.
        /// </summary>
        public const string InventorySyncConfigSectionName = "InventorySyncConfig";
        /// <summary>
        /// Name of a system setting that GetFilteredDeviceInfos parses as a whole number of days
        /// and adds to the last sync date; a negative value moves the cut-off earlier and widens
        /// the delta.
        /// </summary>
        public const string InventoryLastSyncFrom = "InventoryLastSyncFrom";

        /// <summary>
        /// Discovery client handed to every ImportInventory and DeviceGroup this class creates; it
        /// stays null when the ApplicationContext-only constructor is used.
        /// </summary>
        private readonly IDiscoveryBase _discovery;

        /// <summary>
        /// Backing cache for Vendors; CreateVendorIfNotExist appends newly created vendors so later
        /// devices in the same run match them without another query.
        /// </summary>
        private IList<Vendor> _vendors;

        private IList<Vendor> Vendors => _vendors ?? (_vendors = GetVendors());

        /// <summary>
        /// Leaves _discovery null; GetSyncConfiguration, SaveSyncConfiguration and IsSyncConfigured
        /// do not use it.
        /// </summary>
        public AssetSyncInventory(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public AssetSyncInventory(IDiscoveryBase discovery, ApplicationContext applicationContext) : base(applicationContext)
        {
            _discovery = discovery;
        }

        /// <summary>
        /// Delta sync. It fetches all devices, keeps those updated since LastSyncedOn, saves them,
        /// then stamps the counts and, when every device was saved, the time the sync started as
        /// the new LastSyncedOn. Exceptions are logged and rethrown.
        /// </summary>
        public void Sync(AssetSyncConfiguration assetSyncConfiguration)
        {
            try
            {
                Log.Info("Asset management sync process started...");
                // Taken before any fetch and later stored as the new LastSyncedOn, so devices
                // updated while this run is in progress fall after the next cut-off and are picked
                // up again.
                var syncStartedOn = DateTime.UtcNow;
                // An empty LastSyncedOn gives DateTime.MinValue, which
                // GetDifferenceDeviceInformation treats as "keep every device", so the first run
                // is a full sync.
                var lastSyncDateTime = GetLastSyncDateTime(assetSyncConfiguration.LastSyncedOn);

                Log.Info($"Get delta of devices using last Sync Date ({lastSyncDateTime}) which is saved in Track-It! Database...");
                var deviceInfos = GetFilteredDeviceInfos(lastSyncDateTime);

                Log.Info("Get difference of devices which is inserted or updated after Last Sync...");
                var results = SaveDeviceInformation(assetSyncConfiguration, deviceInfos);
                // SaveDeviceInformation stops at the first device that throws and reports
                // ErrorCode 1 without assigning the counts, so the counts copied below come from
                // SyncResult as constructed.
                assetSyncConfiguration.ErrorCode = results.ErrorCode;

                assetSyncConfiguration.InsertedRecords = results.InsertedRecords;

                Log.Info($"Asset management sync found {assetSyncConfiguration.InsertedRecords} new asset(s).");

                assetSyncConfiguration.UpdatedRecords = results.UpdatedRecords;

                Log.Info($"Asset management sync updated {assetSyncConfiguration.UpdatedRecords} asset(s) since last sync.");

                assetSyncConfiguration.LastSyncResult = results.Success;
                // Stored as milliseconds since 1970-01-01 UTC, as text. For example, 1970-01-02
                // 00:00 UTC is stored as "86400000". A device that could not be saved keeps the
                // previous value, so the next delta sync picks it up again.
                if (results.Success)
                {
                    assetSyncConfiguration.LastSyncedOn =
                        Convert.ToInt64((syncStartedOn - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
                }
                Log.Info("Asset management sync process finished.");
            }
            catch (AggregateException ex)
            {
                // Each inner exception's message goes on its own CRLF-separated line of a single
                // log entry; the bare throw keeps the original stack trace.
                var message = string.Join("\r\n", ex.InnerExceptions.Select(exception => exception.Message));
                Log.Error($"Error occured while Execute Inventory Sync: {message}");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured while Execute Inventory Sync.");
                throw;
            }
        }

        /// <summary>
        /// With refreshSysProp true (the default) system properties are refreshed through
        /// RefreshChanges before the InventorySyncConfig value is read; with false the value
        /// already loaded in the metadata is used.
        /// </summary>
        public AssetSyncConfiguration GetSyncConfiguration(bool refreshSysProp = true)
        {
            if (refreshSysProp)
            {
                RefreshChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
            }

            var syncConfig = GetSysProp(InventorySyncConfigSectionName);

            return GetSyncConfiguration(syncConfig);
        }

        /// <summary>
        /// A null or empty string yields a new default AssetSyncConfiguration; text that is not
        /// valid XML for the type makes XmlSerializer.Deserialize throw InvalidOperationException.
        /// </summary>
        public AssetSyncConfiguration GetSyncConfiguration(string syncConfig)
        {
            var result = new AssetSyncConfiguration();
            if (!string.IsNullOrEmpty(syncConfig))
            {
                var xSer = new System.Xml.Serialization.XmlSerializer(typeof(AssetSyncConfiguration));
                using (var reader = new System.IO.StringReader(syncConfig))
                {
                    result = (AssetSyncConfiguration)xSer.Deserialize(reader);
                }
            }
            // Covers XML that deserializes to null, so the method returns a non-null configuration
            // on every path that does not throw.
            return result ?? new AssetSyncConfiguration();
        }

        /// <summary>
        /// Returns false and writes nothing when serialization produces null or empty text;
        /// otherwise the property is set first and then pushed through SyncChanges, so the pushed
        /// change carries the new XML.
        /// </summary>
        public bool SaveSyncConfiguration(AssetSyncConfiguration assetSyncConfig)
        {
            bool result = false;
            string xml = SerializeHelper.GetXmlFromObject(assetSyncConfig);
            if (!string.IsNullOrEmpty(xml))
            {
                ((IMSysProps) ApplicationContext.MetaData.SysProps).set_SysProp(InventorySyncConfigSectionName, xml);
                SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reads without refreshing system properties and looks only at EnableScheduleSync.
        /// </summary>
        public bool IsSyncConfigured()
        {
            var assetSyncConfig = GetSyncConfiguration(false);

            return assetSyncConfig.EnableScheduleSync;
        }

        /// <summary>
        /// Polled repeatedly; auditInProgressAssetList belongs to the caller and carries per-asset
        /// countdowns between calls. An asset whose device LastUpdate is later than its AuditDate
        /// is done (status string 6718). One still waiting when its countdown runs out gets status
        /// string 6717 and, on non-client/master devices, is removed from auto-install rollout
        /// groups. Example with maximumAuditStatusPoolAttempts 3: call one adds the row and counts
        /// it down to 2, call two takes it to 1, and call three marks the asset failed. Errors are
        /// logged and not rethrown, leaving any list changes already made in place.
        /// </summary>
        public void SyncAuditedAssets(IList<AuditSyncInfoItem> auditInProgressAssetList, int maximumAuditStatusPoolAttempts)
        {

            try
            {
                var startedAuditAssets = GetAuditInitiatedAssets();

                if (startedAuditAssets.Count > 0)
                {
                    var groupDiscovery = new DeviceGroup(_discovery);
                    // Loaded at most once per call, and only when a non-client/master asset times
                    // out; it stays null if the fetch reports an error, and then no group removal
                    // happens.
                    List<KeyValuePair<AgentRolloutType, DeviceGroupAttr>> autoInstallDeviceGroups = null;
                    var cMDBImportDeviceInfos = new List<KeyValuesPair>();
                    var updatedAssetList = new List<CmdbImportDeviceInfo>();
                    // One filter carrying every pending AssetId under key "deviceId", so
                    // GetDeviceInfos fetches all four views for just these devices.
                    var deviceIDFilter = new KeyValuesPair
                    {
                        key = "deviceId",
                        values = startedAuditAssets.Select(s => s.AssetId).ToList(),
                    };
                    cMDBImportDeviceInfos.Add(deviceIDFilter);

                    var deviceInfos = GetDeviceInfos(cMDBImportDeviceInfos);

                    Log.Info("Start Comparing Last Audit Date Information with BCM Last Updated Date");
                    foreach (var deviceInfo in deviceInfos.DeviceInformations)
                    {
                        var removeFromDeviceGroup = false;
                        // PopulateImportedAssetInformtion stores DeviceID as AssetId, which is
                        // what links a device back to its asset here.
                        var asset = startedAuditAssets.FirstOrDefault(s => s.AssetId.Equals(deviceInfo.DeviceID));
                        var lastAuditDate = asset.AuditDate;


                        // TopologyType is compared with the enum member names as text, e.g.
                        // "_DB_DEVTYPE_CLIENT_"; IndexOf gives -1 when it is neither client nor
                        // master.
                        if (new[] { $"{DeviceTopologyTypes._DB_DEVTYPE_CLIENT_}", $"{DeviceTopologyTypes._DB_DEVTYPE_MASTER_}" }.IndexOf(deviceInfo.TopologyType) !=
                            -1)
                        {

                            // ASSET_TOPOLOGY holds the text between "_DB_DEVTYPE_" and the last
                            // "_" of the device's topology, so this matches a stored
                            // "_DB_DEVTYPE_UNCONNECTED_".
                            if (asset.ASSET_TOPOLOGY.Equals("UNCONNECTED")) {
                                deviceInfo.AuditStatus = ApplicationContext.ResourceManager.GetLocalizedString(6719);
                                updatedAssetList.Add(deviceInfo);
                            }

                            if (!string.IsNullOrEmpty(deviceInfo.LastUpdate))
                            {
                                if (lastAuditDate != null)
                                {
                                    // PopulateImportedAssetInformtion stores AuditDate in local
                                    // time, so it is turned to UTC here; DateTime.CompareTo
                                    // compares ticks only and ignores Kind.
                                    lastAuditDate = lastAuditDate.Value.ToUniversalTime();
                                    var bcmLastUpdate = DateTime.Parse(deviceInfo.LastUpdate);
                                    // Only a strictly later LastUpdate completes the audit; an
                                    // equal time leaves the asset pending.
                                    if (bcmLastUpdate.CompareTo(lastAuditDate) > 0)
                                    {
                                        deviceInfo.AuditStatus = ApplicationContext.ResourceManager.GetLocalizedString(6718);
                                        updatedAssetList.Add(deviceInfo);
                                        removeFromDeviceGroup = true;
                                    }

                                }
                                else
                                {
                                    // With no AuditDate stored, any non-empty LastUpdate counts as
                                    // a completed audit.
                                    deviceInfo.AuditStatus = ApplicationContext.ResourceManager.GetLocalizedString(6718);
                                    updatedAssetList.Add(deviceInfo);
                                    removeFromDeviceGroup = true;
                                }
                            }


                        }

                        // A row exists from the second poll of an asset onward, because the first
                        // poll adds it in the else branch below.
                        var auditRow = auditInProgressAssetList.FirstOrDefault(x => x.AssetID.Equals(asset.AssetId));
                        if (auditRow != null)
                        {
                            if (removeFromDeviceGroup)
                            {
                                auditInProgressAssetList.Remove(auditRow);                              
                            }

                            else
                            {
                                // The counter was already reduced at the end of each earlier call,
                                // so this fires on the call where it stands at 1, i.e. the call
                                // numbered by the starting value.
                                if (auditRow.maximumAuditStatusPoolAttempts - 1 == 0)
                                {
                                    // Rollout-group removal applies only to devices whose topology
                                    // is neither client nor master.
                                    if (new[] { $"{DeviceTopologyTypes._DB_DEVTYPE_CLIENT_}", $"{DeviceTopologyTypes._DB_DEVTYPE_MASTER_}" }.IndexOf(deviceInfo.TopologyType) ==
                                        -1)
                                    {                                      

                                        if (autoInstallDeviceGroups == null)
                                        {
                                            var webResponse = groupDiscovery.GetAllAutoInstallRolloutGroup();
                                            if (string.IsNullOrEmpty(webResponse.ErrorMsg))
                                                autoInstallDeviceGroups = webResponse.Result;
                                            else
                                                Log.Error("Error while fetching rollout groups in AssetSync: {0}", webResponse.ErrorMsg );
                                        }

                                        // Every rollout type returned for the device's OS name is
                                        // looked up among the auto-install groups.
                                        foreach (var assetRolloutType in AgentRollout.AgentRollout.GetRolloutType(deviceInfo.OperatingSystemName))
                                        {
                                            // When no group has that type, or the groups were not
                                            // loaded, the default pair comes back and the check
                                            // below skips removal.
                                            var rolloutGroup = autoInstallDeviceGroups?.FirstOrDefault(x => x.Key == assetRolloutType) ?? default(KeyValuePair<AgentRolloutType, DeviceGroupAttr>);

                                            if (!rolloutGroup.Equals(new KeyValuePair<AgentRolloutType, DeviceGroupAttr>()))
                                            {
                                                var filter = rolloutGroup.Value;
                                                int assetId;
                                                // A non-numeric AssetId is logged and skips only
                                                // this rollout type; the asset is still marked
                                                // failed below.
                                                if (!int.TryParse(asset.AssetId, out assetId))
                                                {
                                                    Log.Error($"Asset with AssetId : {asset.AssetId} is not a valid assetId.");
                                                    continue;
                                                }

                                                // A removal error is logged and does not stop the
                                                // failure status from being set.
                                                var result = groupDiscovery.RemoveAssetFromDeviceGroup(filter.id, assetId);
                                                if (!string.IsNullOrEmpty(result.ErrorMsg))
                                                    Log.Error($"Error while removing Asset with Id:{assetId} from rollout Group:{filter.id}.BCM returned following error: {result.ErrorMsg}");
                                            }
                                        }
                                    }

                                    deviceInfo.AuditStatus = ApplicationContext.ResourceManager.GetLocalizedString(6717);
                                    updatedAssetList.Add(deviceInfo);

                                    auditInProgressAssetList.Remove(auditRow);
                                    Log.Info($"Asset with id:{asset.AssetId} exceeds maximum waiting time for Audit. Setting audit status to fail.");
                                }
                            }
                        }
                        else
                        {
                            if (!removeFromDeviceGroup)
                            {
                                // First sighting: the row starts at the full attempt count and is
                                // counted down once by the loop below in this same call.
                                auditInProgressAssetList.Add(new AuditSyncInfoItem
                                {
                                    AssetID = asset.AssetId,
                                    maximumAuditStatusPoolAttempts = maximumAuditStatusPoolAttempts
                                });
                            }
                        }
                    }


                    // Walks backward so Remove does not shift rows not yet visited; every
                    // remaining row, including ones for assets absent from this call's results,
                    // loses one attempt, and rows reaching 0 are dropped with no status change.
                    for (int i = (auditInProgressAssetList.Count - 1); i >= 0; i--)
                    {
                        var record = auditInProgressAssetList[i];
                        record.maximumAuditStatusPoolAttempts--;

                        if (record.maximumAuditStatusPoolAttempts == 0)
                        {
                            auditInProgressAssetList.Remove(record);

                        }
                    }


                    Log.Info("Stop Comparing Last Audit Date Information with BCM Last Updated Date");

                    Log.Info("{0} of Assets will be synced after audit", updatedAssetList.Count);

                    // Only devices whose status was set are saved; the CPU, OS and network lists
                    // stay as fetched for the DeviceID join.
                    deviceInfos.DeviceInformations = updatedAssetList;

                    // updateAuditStatus true makes PopulateImportedAssetInformtion copy each
                    // deviceInfo.AuditStatus into AssetStatus, replacing the status it sets for
                    // client and master devices.
                    SaveDeviceInformation(GetSyncConfiguration(), deviceInfos, true);
                }
                else
                {
                    // With no asset awaiting audit, any leftover tracking rows are dropped.
                    auditInProgressAssetList.Clear();
                }
            }

            catch (Exception ex)
            {
                Log.Error(ex, "An Error is occured while importing asset information: " + ex.Message);
            }
        }

        private IList<Asset> GetAuditInitiatedAssets()
        {
            try
            {
                return GetAssetsWithAuditStatusInitiatedOrInprogress();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds an OR predicate on the audit-status field for the texts of strings 6716 and 6719;
        /// the field name comes from GetModuleField and each value passes through GetSafeString
        /// before being placed in the filter.
        /// </summary>
        private IList<Asset> GetAssetsWithAuditStatusInitiatedOrInprogress()
        {
            var AUDIT_INPROGRESS = ApplicationContext.ResourceManager.GetLocalizedString(6716);

            var AUDIT_SUBMITTED = ApplicationContext.ResourceManager.GetLocalizedString(6719);

            var _field = GetModuleField<Asset>((int)AssetModuleField.asset_audit_status);
            var filterValue1 = string.Format("\"{0}\" = {1}", _field.name, AUDIT_INPROGRESS.GetSafeString());
            var filterValue2 = string.Format("\"{0}\" = {1}", _field.name, AUDIT_SUBMITTED.GetSafeString());
            string orFilterPred = string.Format(ORFilterFormat, filterValue1, filterValue2);
            return DataAccess.RetrieveObjects<Asset>(orFilterPred);
        }

        private DeviceInfoCollection GetFilteredDeviceInfos(DateTime lastSyncDate)
        {
            DeviceInfoCollection deviceInfos;
            try
            {
                Log.Info("Get devices information...");
                deviceInfos = GetDeviceInfos();

                var lastSyncFrom = Executables.ServiceManagement.Core.ServiceManager.GetSystemSettingNamSysProperty(ApplicationContext.MetaData, InventoryLastSyncFrom)?.Value;
                // MinValue is left as is so a first run stays full, which also avoids AddDays
                // going below DateTime.MinValue; int.Parse throws on a non-integer setting and
                // ends the sync. Example: with a setting of "-2" the cut-off moves two days before
                // the stored sync time.
                var filterLastSyncDate = string.IsNullOrEmpty(lastSyncFrom) || lastSyncDate == DateTime.MinValue ? lastSyncDate : lastSyncDate.AddDays(int.Parse(lastSyncFrom));

                Log.Info($"{deviceInfos?.DeviceInformations?.Count ?? 0} devices found.");

                if (deviceInfos != null)
                {
                    if (deviceInfos.DeviceInformations != null)
                    {
                        Log.Info($"Get new devices information (last sync date from: {filterLastSyncDate})...");
                        // Master devices are kept here (includeMasterScannerDetial true).
                        deviceInfos.DeviceInformations =
                            GetDifferenceDeviceInformation(deviceInfos.DeviceInformations, filterLastSyncDate, true);
                        Log.Info($"{deviceInfos.DeviceInformations.Count} new devices found.");
                    }
                    if (deviceInfos.DeviceOSInformations != null)
                    {
                        // Enumerable.Distinct keeps the first of each set of rows that
                        // CMDBDataComperer treats as equal, so sorting by InventoryID descending
                        // first keeps the row with the highest InventoryID.
                        deviceInfos.DeviceOSInformations =
                            deviceInfos.DeviceOSInformations.OrderByDescending(s => s.InventoryID).Distinct(new CMDBDataComperer<CmdbImportDeviceOSInfo>()).ToList();
                    }
                    if (deviceInfos.DeviceCPUInformations != null)
                    {
                        deviceInfos.DeviceCPUInformations =
                            deviceInfos.DeviceCPUInformations.OrderByDescending(s => s.InventoryID).Distinct(new CMDBDataComperer<CmdbImportDeviceCPUInfo>()).ToList();
                    }
                    if (deviceInfos.DeviceNetworkInformations != null)
                    {
                        // Ascending sort, so the first kept row for each duplicate set is the one
                        // with the lowest NetworkInterfaceID.
                        deviceInfos.DeviceNetworkInformations =
                            deviceInfos.DeviceNetworkInformations.OrderBy(s => s.NetworkInterfaceID)
                                .Distinct(new CMDBDataComperer<CmdbImportDeviceNetWorkInfo>()).ToList();
                    }

                    if (deviceInfos.VDBDeviceInfo != null)
                    {
                        deviceInfos.VDBDeviceInfo =
                            deviceInfos.VDBDeviceInfo.OrderBy(s => s.DeviceID)
                                .Distinct(new CMDBDataComperer<CmdbImportVDBDeviceInfo>())
                                .ToList();
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error($"An Error is occured while get filtered device info collection: {ex.Message}");
                throw;
            }

            return deviceInfos;

        }

        /// <summary>
        /// Unless includeMasterScannerDetial is set, master devices are dropped first by a
        /// case-insensitive name match. Devices with no LastUpdate are always kept. Others are kept
        /// when DateTime.Parse(LastUpdate) is at or after the cut-off, e.g. with a 10:00 cut-off
        /// 10:00 is kept and 09:59 dropped. A cut-off of MinValue keeps every device. An
        /// unparseable LastUpdate throws, and the exception is logged and rethrown.
        /// </summary>
        private static List<CmdbImportDeviceInfo> GetDifferenceDeviceInformation(List<CmdbImportDeviceInfo> deviceInfoList,
            DateTime lastSyncDate, bool includeMasterScannerDetial = false)
        {
            var filteredDeviceInfoList = new List<CmdbImportDeviceInfo>();

            try
            {
                if (!includeMasterScannerDetial)
                {
                    deviceInfoList = deviceInfoList.Where(s => !s.TopologyType.Equals(DeviceTopologyTypes._DB_DEVTYPE_MASTER_.ToString(), StringComparison.CurrentCultureIgnoreCase)).ToList();
                }

                if (lastSyncDate > DateTime.MinValue)
                {
                    foreach (var deviceInfo in deviceInfoList)
                    {
                        if (!string.IsNullOrEmpty(deviceInfo.LastUpdate))
                        {
                            if (DateTime.Parse(deviceInfo.LastUpdate).CompareTo(lastSyncDate) >= 0)
                            {
                                filteredDeviceInfoList.Add(deviceInfo);
                            }
                        }
                        else
                        {
                            filteredDeviceInfoList.Add(deviceInfo);
                        }
                    }
                }
                else
                {
                    filteredDeviceInfoList.AddRange(deviceInfoList);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"An Error is occured while get difference of asset information: {ex.Message}");
                throw;
            }

            return filteredDeviceInfoList;
        }

        /// <summary>
        /// Makes four separate requests with the same filters; a list is null when its request
        /// returns no Result.
        /// </summary>
        private DeviceInfoCollection GetDeviceInfos(List<KeyValuesPair> filters=null)
        {
            var deviceInfos = new DeviceInfoCollection();
            try
            {
                Log.Info($"Get '{nameof(CmdbImportDeviceInfo)}' type devices...");
                deviceInfos.DeviceInformations = GetDeviceInformation<CmdbImportDeviceInfo>(ImportViewType.Atrium_CMDB_ComputerSystem,filters);

                Log.Info($"Get '{nameof(CmdbImportDeviceCPUInfo)}' type devices...");
                deviceInfos.DeviceCPUInformations = GetDeviceInformation<CmdbImportDeviceCPUInfo>(ImportViewType.Atrium_CMDB_Processor, filters);

                Log.Info($"Get '{nameof(CmdbImportDeviceOSInfo)}' type devices...");
                deviceInfos.DeviceOSInformations = GetDeviceInformation<CmdbImportDeviceOSInfo>(ImportViewType.Atrium_CMDB_OperatingSystem, filters);

                Log.Info($"Get '{nameof(CmdbImportDeviceNetWorkInfo)}' type devices...");
                deviceInfos.DeviceNetworkInformations = GetDeviceInformation<CmdbImportDeviceNetWorkInfo>(ImportViewType.Atrium_CMDB_NetworkInterface, filters);
            }
            catch (Exception ex)
            {
                Log.Error($"An Error is occured while get devices information: {ex.Message}");
                throw;
            }

            return deviceInfos;
        }

        /// <summary>
        /// Each device takes the first CPU, OS and network row with its DeviceID. In the delta path
        /// the lists are already sorted, so that is the highest-InventoryID CPU and OS row and the
        /// lowest-NetworkInterfaceID network row. In the audit path the fetched order decides. The
        /// counts split saved assets by IsNew.
        /// </summary>
        private SyncResult SaveDeviceInformation(AssetSyncConfiguration assetSyncConfiguration, DeviceInfoCollection deviceInfos, bool updateAuditStatus = false)
        {
            var result = new SyncResult();

            try
            {

                var newAssetCount = 0;
                var existingAssetCount = 0;

                if (deviceInfos.DeviceInformations != null)
                {
                    foreach (var deviceInfo in deviceInfos.DeviceInformations)
                    {
                        var deviceCPUInfo = deviceInfos.DeviceCPUInformations?.FirstOrDefault(s => s.DeviceID.Equals(deviceInfo.DeviceID));
                        var deviceOSInfo = deviceInfos.DeviceOSInformations?.FirstOrDefault(s => s.DeviceID.Equals(deviceInfo.DeviceID));
                        var deviceNetworkInfo = deviceInfos.DeviceNetworkInformations?.FirstOrDefault(s => s.DeviceID.Equals(deviceInfo.DeviceID));


                        var asset = PopulateImportedAssetInformtion(assetSyncConfiguration, deviceInfo, deviceCPUInfo,deviceNetworkInfo, deviceOSInfo, updateAuditStatus);
                        if (asset != null)
                        {
                            if (asset.IsNew)
                                newAssetCount++;
                            else
                            {
                                existingAssetCount++;
                            }
                        }
                    }
                }


                result.Success = true;
                result.ErrorCode = 0;
                result.InsertedRecords = newAssetCount;
                result.UpdatedRecords = existingAssetCount;
            }
            catch (Exception ex)
            {
                // The first failing device ends the loop; assets persisted before it stay saved,
                // and Sync keeps the old LastSyncedOn.
                result.Success = false;
                result.ErrorCode = 1;
                Log.Error(ex,$"An Error is occured while importing asset information: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Matches the stored asset by the asset_bcm_id field equal to DeviceID, or starts a new
        /// one, fills it from the device and its side rows, persists it and returns the object that
        /// was passed to PersistAsset. Any exception is logged and rethrown, which ends the whole
        /// SaveDeviceInformation batch.
        /// </summary>
        private Asset PopulateImportedAssetInformtion(AssetSyncConfiguration assetSyncConfiguration,CmdbImportDeviceInfo deviceInfo, CmdbImportDeviceCPUInfo deviceCpuInfo,
           CmdbImportDeviceNetWorkInfo deviceNetworkInfo, CmdbImportDeviceOSInfo deviceOsInfo, bool updateAuditStatus =false)
        {
            Asset dbAsset;
            try
            {
                dbAsset = GetAsset(deviceInfo.DeviceID) ?? new Asset();


                // The owner is set only when SetAssetOwner parses to
                // SetAssetOwnerOnSyncOptions.SetAssetOwner and the device has a primary login; the
                // user is found by "domain\login", and an inactive user (InActive not 0) leaves
                // Requestor unchanged.
                if (!string.IsNullOrEmpty(assetSyncConfiguration.SetAssetOwner) && int.TryParse(assetSyncConfiguration.SetAssetOwner, out var setAssetOwn)
                    && setAssetOwn == (int)SetAssetOwnerOnSyncOptions.SetAssetOwner && !string.IsNullOrEmpty(deviceInfo.PrimaryUserLogin))
                {
                    using (var administration = new Administration(ApplicationContext))
                    {
                        var user = administration.GetUserByWinUserId(deviceInfo.PrimaryUserDomain + "\\" + deviceInfo.PrimaryUserLogin);
                        if (user != null)
                        {
                            if (user.InActive == 0)
                            {
                                dbAsset.Requestor = user.Sequence;
                                Log.Info($"Setting Requestor with sequence: {user.Sequence} as owner of the asset");
                            }
                            else
                            {
                                Log.Info($"User with sequence: {user.Sequence} is inactive");
                            }
                        }
                        else
                        {
                            Log.Info($"No Requestor found with winuser login id: {deviceInfo.PrimaryUserDomain + "\\" + deviceInfo.PrimaryUserLogin }");
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(deviceInfo.PrimaryUserLogin))
                        Log.Info("Primary login of asset is null or empty");
                }

                // Reset on every save and replaced only when the device lookup below returns a
                // device, so a failed lookup overwrites a previously stored topology with
                // "UNKNOWN".
                dbAsset.ASSET_TOPOLOGY = "UNKNOWN";

                if (!deviceInfo.TopologyType.Equals(DeviceTopologyTypes._DB_DEVTYPE_UNKNOWN_.ToString()))
                {
                    using (var importController = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
                    {
                        // Convert.ToInt32 throws on a non-numeric DeviceID, which ends the batch.
                        var assetResult = importController.GetBCMDeviceInfo(Convert.ToInt32(deviceInfo.DeviceID));

                        var bcmAsset = assetResult?.Result?.Values?.FirstOrDefault();
                        if (bcmAsset != null)
                        {
                            dbAsset.GUID = bcmAsset.DeviceGUID;
                            // The greedy group takes everything between "_DB_DEVTYPE_" and the
                            // last underscore, e.g. "_DB_DEVTYPE_CLIENT_" gives "CLIENT"; with no
                            // match Groups[1].Value is an empty string.
                            dbAsset.ASSET_TOPOLOGY = System.Text.RegularExpressions.Regex.Match(bcmAsset.TopologyType, "_DB_DEVTYPE_(.*)_").Groups[1].Value;
                            if (!string.IsNullOrEmpty(bcmAsset.DeviceScanTime))
                            {
                                dbAsset.DiscoveryDate = DateTime.Parse(bcmAsset.DeviceScanTime).ToLocalTime();
                            }
                            dbAsset.DiscoveredBy = bcmAsset.DiscoveryBy;
                        }
                    }
                }

                // Runs for every device, including unknown topology; an empty date or vendor field
                // sets the stored value to null, while the cost fields and PONumber are copied as
                // given.
                using (var importController = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
                {
                    var financialInfo = importController.GetBCMDeviceFinancialInfo(Convert.ToInt32(deviceInfo.DeviceID));
                    if (financialInfo?.Result != null)
                    {
                        var item = financialInfo.Result;
                        dbAsset.Pur_Date = !string.IsNullOrEmpty(item.PurchaseDate) ? DateTime.Parse(item.PurchaseDate).ToLocalTime() : (DateTime?)null;
                        dbAsset.PO_Num = item.PONumber;
                        dbAsset.Pur_Cost = item.PurchaseCostofAsset;
                        dbAsset.Vendor = !string.IsNullOrEmpty(item.Vendor) ? CreateVendorIfNotExist(item.Vendor) : (int?)null;
                        dbAsset.Lease_Cost = item.LeaseCostofAsset;
                        dbAsset.Main_Exp_Date = !string.IsNullOrEmpty(item.SupportExpirationDate) ? DateTime.Parse(item.SupportExpirationDate).ToLocalTime() : (DateTime?)null;
                        dbAsset.Main_Vendor = !string.IsNullOrEmpty(item.SupportProvider) ? CreateVendorIfNotExist(item.SupportProvider) : (int?)null;
                        dbAsset.Main_Cost = item.SupportCost;
                        dbAsset.Warr_Exp_Date = !string.IsNullOrEmpty(item.WarrantyExpirationDate) ? DateTime.Parse(item.WarrantyExpirationDate).ToLocalTime() : (DateTime?)null;
                    }
                }

                // These device fields overwrite stored values only when non-empty, so a blank
                // device value leaves the stored one as it was.
                if (!string.IsNullOrEmpty(deviceInfo.DeviceID))
                {
                    dbAsset.AssetId = deviceInfo.DeviceID;
                }

                if (!string.IsNullOrEmpty(deviceInfo.DeviceName))
                {
                    dbAsset.AssetName = deviceInfo.DeviceName;
                }

                if (!string.IsNullOrEmpty(deviceInfo.DeviceType))
                {
                    dbAsset.AssetType = deviceInfo.DeviceType;
                }

                if (!string.IsNullOrEmpty(deviceInfo.Domain))
                {
                    dbAsset.Domain = deviceInfo.Domain;
                }


                if (!string.IsNullOrEmpty(deviceInfo.AssetTag))
                {
                    dbAsset.CompanyAssetTag = deviceInfo.AssetTag;
                }

                if (!string.IsNullOrEmpty(deviceInfo.SerialNumber))
                {
                    dbAsset.SerialNumber = deviceInfo.SerialNumber;
                }

                if (!string.IsNullOrEmpty(deviceInfo.ManufacturerName))
                {
                    dbAsset.ComputerManufacturer = deviceInfo.ManufacturerName;
                }

                // AssetStatus set here is replaced further down when updateAuditStatus is true.
                if (deviceInfo.TopologyType.Equals(DeviceTopologyTypes._DB_DEVTYPE_CLIENT_.ToString()) ||
                    deviceInfo.TopologyType.Equals(DeviceTopologyTypes._DB_DEVTYPE_MASTER_.ToString()))
                {
                    // For client and master devices, LastUpdate must be empty (the stored date is
                    // kept) or a date DateTime.Parse can read. A bad value throws and ends the batch
                    // with ErrorCode 1.
                    dbAsset.AuditDate = !string.IsNullOrEmpty(deviceInfo.LastUpdate) ? DateTime.Parse(deviceInfo.LastUpdate).ToLocalTime() : dbAsset.AuditDate;
                    dbAsset.AssetStatus = ApplicationContext.ResourceManager.GetLocalizedString(6718);
                }

                // Unlike the device fields above, an existing network, CPU or OS row overwrites
                // its asset fields even with null or empty values.
                if (deviceNetworkInfo != null)
                {
                    dbAsset.IPAddress = deviceNetworkInfo.IPAddress;

                    dbAsset.MACAddress = deviceNetworkInfo.MACAddress;
                }
                
                if (deviceCpuInfo != null)
                {
                    dbAsset.CPUModel = deviceCpuInfo.Name;
                }
                
                if (deviceOsInfo != null)
                {
                    // OSName "X" with VersionNumber "1.2" gives "X 1.2"; without an OSName the
                    // stored OSVersion is kept even if VersionNumber is set.
                    if (!string.IsNullOrEmpty(deviceOsInfo.OSName))
                    {
                        dbAsset.OSVersion = deviceOsInfo.OSName;

                        if (!string.IsNullOrEmpty(deviceOsInfo.VersionNumber))
                        {
                            dbAsset.OSVersion = dbAsset.OSVersion + " " + deviceOsInfo.VersionNumber;
                        }
                    }
                    dbAsset.OSVersionBuild = deviceOsInfo.BuildNumber;

                    dbAsset.OSServicePack = deviceOsInfo.ServicePack;
                }

                if (updateAuditStatus)
                {
                    dbAsset.AssetStatus = deviceInfo.AuditStatus;
                }

                // Set on every save, so an existing asset takes the current group's sequence.
                dbAsset.Group = ApplicationContext.CurrentGroup.Sequence;


                if (dbAsset!=null)
                {
                    // Id 0 means the asset has not been stored yet.
                    Log.Info(dbAsset.Id == 0
                        ? $"New Asset found : {dbAsset.AssetName} with BCM Asset ID: {dbAsset.AssetId} "
                        : $"Updating Asset : {dbAsset.AssetName} with Asset ID: {dbAsset.Id} ");

                    PersistAsset(dbAsset);
                }
            }
            catch (Exception)
            {
                Log.Error("Error Occured While Populating Device Information to BOM Object");
                throw;
            }

            return dbAsset;
        }

        /// <summary>
        /// Returns null when the response carries no Result; callers check for null before using
        /// the list.
        /// </summary>
        private List<T> GetDeviceInformation<T>(ImportViewType importType, List<KeyValuesPair> filters=null)
        {
            using (var importCmdb = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
            {
                var assetResult = importCmdb.GetAssetInformation<T>(importType, filters);
                return assetResult.Result?.Values;
            }
        }

        /// <summary>
        /// Reads the millisecond text written by Sync; an empty value gives DateTime.MinValue and a
        /// non-numeric one makes Convert.ToInt64 throw.
        /// </summary>
        private static DateTime GetLastSyncDateTime(string miliseconds)
        {
            var dateTime = DateTime.MinValue;

            if (!string.IsNullOrEmpty(miliseconds))
            {
                dateTime = DataAccess.ConvertLongValueToDateTime(Convert.ToInt64(miliseconds)).ToUniversalTime();
            }

            return dateTime;
        }

        /// <summary>
        /// Matches the asset_bcm_id field against the id after GetSafeString; a null result makes
        /// the caller create a new Asset.
        /// </summary>
        private Asset GetAsset(string bcmAssetId)
        {
            var field = GetModuleField<Asset>((int)AssetModuleField.asset_bcm_id);
            var filterValue = $"\"{field.name}\" = {bcmAssetId.GetSafeString()}";
            return DataAccess.RetrieveObject<Asset>(filterValue);
        }

        /// <summary>
        /// Names are cut to 60 characters before an exact, case-sensitive match against the cached
        /// list, so a 75-character name is stored and matched by its first 60. An unmatched name
        /// creates a vendor in the current group and adds it to the cache.
        /// </summary>
        private int CreateVendorIfNotExist(string vendor)
        {
            var vendors = Vendors;
            if (vendor.Length > 60)
                vendor = vendor.Substring(0, 60);
            var dbVendor = vendors.FirstOrDefault(s => s.CompanyName.Equals(vendor));
            if (dbVendor != null)
                return dbVendor.Sequence;
            var newVendor = new Vendor
            {
                Seq_Group = ApplicationContext.CurrentGroup.Sequence,
                CompanyName = vendor,
            };

            var createdVendor = DataAccess.PersistObject(newVendor);

            vendors.Add(createdVendor);

            return createdVendor.Sequence;
        }


        private IList<Vendor> GetVendors() => DataAccess.RetrieveObjects<Vendor>();

        private Asset PersistAsset(Asset asset, NAMDATALib.MData vParams = null, NAMDATALib.MData vOptions = null) => DataAccess.PersistObject(asset, vParams, vOptions);
    }
}
