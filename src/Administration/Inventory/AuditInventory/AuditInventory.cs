/*
 * Submits audit requests for inventory assets and turns their hardware and security summaries into
 * attribute rows for display. AuditNow reads the remaining agent license count once. For each
 * asset id it then compares the device record fetched from BCM with the local asset. Undiscovered
 * or retired devices are rejected, devices outside the CLIENT and MASTER topologies are placed
 * into rollout device groups while licenses last, and assets whose local topology is CLIENT or
 * MASTER are sent for audit and given a localized status. The summary methods each resolve the
 * asset, call a summary service with its numeric AssetId and flatten the result's properties by
 * reflection. Every public method logs and rethrows any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

using MGCResManager;
using TrackIt.Core.BLL.Administration.Inventory.AgentRollout;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.BLL.Administration.Inventory.License;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common.Logging;
using Asset = TrackIt.Core.DAL.BOM.Inventory.Asset;

namespace TrackIt.Core.BLL.Administration.Inventory.AuditInventory
{
    public class AuditInventory : Inventory
    {
        /// <summary>
        /// Resource ids passed to ResourceManager.GetLocalizedString to fetch the status and error
        /// texts used below; each value is a key into the resource store, so changing one changes
        /// which text is shown.
        /// </summary>
        private const int ResourceIdAssetNotDiscovered = 383;
        private const int ResourceIdNoRolloutCredentials = 5719;
        private const int ResourceIdAgentLicenseExceeds = 5720;
        private const int ResourceIdAssetLinkRolloutError = 5721;
        private const int ResourceIdAssetUnsuitableOs = 5722;
        private const int ResourceIdAssetPartialAudit = 5723;
        private const int ResourceIdRequestRollout = 6716;
        private const int ResourceIdUnableToAudit = 6717;
        private const int ResourceIdRequestSubmitted = 6719;

        /// <summary>
        /// Discovery connection handed to every helper this class builds (audit, license, import,
        /// rollout, device group and summary objects); it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly IDiscoveryBase _discovery;
        /// <summary>
        /// applicationContext is passed to the base constructor; the ApplicationContext member used
        /// throughout supplies the resource manager and is handed to the license, import and
        /// rollout helpers.
        /// </summary>
        public AuditInventory(IDiscoveryBase discovery, ApplicationContext applicationContext) : base(applicationContext)
        {
            _discovery = discovery;
        }
        /// <summary>
        /// Audits the given assets, linking assets without an agent to an agent rollout
        /// </summary>
        /// <param name="recordId">The ids of the assets to be audited</param>
        /// <param name="errorMsg">The error message when not every asset could be audited, otherwise null</param>
        public bool AuditNow(IList<int> recordId, out string errorMsg)
        {
            try
            {
                // One audit helper serves every asset in the batch.
                AuditAssets objAudit = new AuditAssets(_discovery);
                // Becomes true once any asset fails a BCM or rollout check and is never reset, so
                // one failure makes the whole call return false and sets errorMsg.
                bool linkRolloutToUncontrolledAgent = false;
                int totalAssetToBeAudited = recordId.Count;
                int availableAgentLicense = 0;
                // Decided from the count of ids passed in, not the count that turn out to exist,
                // so one id whose asset is gone still counts as a single-record audit.
                bool isSingleRecordAudit = totalAssetToBeAudited == 1;
                //This error msg is sent if there is a single record sent for audit
                //this occurs when user selected to audit from audit history
                string singleRecordErrorMsg = string.Empty;
                // License info is read once before the loop; availableAgentLicense stays 0 when
                // the result or its Inventory section is null, which makes every rollout below
                // fail the license check.
                using (var inventoryLicense = new InventoryLicense(_discovery, ApplicationContext))
                {
                    var licenseBCMInfo = inventoryLicense.GetBCMLicenseInfo();
                    if(licenseBCMInfo.Result != null && licenseBCMInfo.Result.Values.Inventory != null)
                    {
                        // With 10 total and 7 used licenses, at most 3 rollouts can be started in
                        // this call.
                        availableAgentLicense = licenseBCMInfo.Result.Values.Inventory.TotalLicenses - licenseBCMInfo.Result.Values.Inventory.UsedLicenses;
                    }
                }
                foreach (var assetId in recordId)
                {
                    // Reset for each asset; it decides whether an UNCONNECTED asset is marked as a
                    // requested rollout or as unable to audit.
                    bool isValidLinkToRolloutCredentials = true;
                    var assetInfoObject = GetAsset(assetId);
                    // An id whose asset no longer exists is skipped.
                    if (assetInfoObject == null)
                    {
                        continue;
                    }
                    Log.Info($"Starting audit process for Asset with BCM id:{assetInfoObject.AssetId}");
                    // A fresh import helper per asset is used only to fetch the BCM device record
                    // and is disposed when the block ends.
                    using (ImportInventory.ImportInventory objImportInventory = new ImportInventory.ImportInventory(_discovery, ApplicationContext))
                    {
                        // int.Parse throws FormatException if AssetId is not numeric, which ends
                        // the whole batch through the catch below.
                        var deviceInfo = objImportInventory.GetBCMDeviceInfo(int.Parse(assetInfoObject.AssetId));
                        if(deviceInfo.Result == null && !string.IsNullOrEmpty(deviceInfo.ErrorMsg))
                        {
                            Log.Error($"Error while making BCM API call to fetch Asset with id: {assetInfoObject.AssetId}, Error Code:{deviceInfo.errorCode}, Error Msg{deviceInfo.ErrorMsg}");
                        }
                        // Only the first device in the result is considered; a failed call with a
                        // null Result is only logged above and leaves bcmAssetInfoObj null.
                        var bcmAssetInfoObj = deviceInfo.Result?.Values.FirstOrDefault();
                        //the asset may have been removed from BCM at a later stage
                        if(bcmAssetInfoObj == null)
                        {
                            // A missing BCM record is only logged: no flag is set, and the asset
                            // still goes on to the local topology step below.
                            Log.Error($"No Asset found in BCM Asset with id: {assetInfoObject.AssetId}");
                        }
                        else
                        {
                            // An empty DeviceGUID means BCM has not discovered the device.
                            if (string.IsNullOrEmpty(bcmAssetInfoObj.DeviceGUID))
                            {
                                isValidLinkToRolloutCredentials = false;
                                linkRolloutToUncontrolledAgent = true;

                                Log.Error($"Asset with BCM Asset Id: {assetInfoObject.AssetId} is not discovered.Hence cannot audit.");
                                singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAssetNotDiscovered);
                                // continue skips the status update at the end of the loop, so this
                                // asset keeps whatever audit status it already had.
                                continue;
                            }
                            // TopologyType is compared with the enum member's name turned into a
                            // string.
                            if (bcmAssetInfoObj.TopologyType.Equals($"{DeviceTopologyTypes._DB_DEVTYPE_RETIRED_}"))
                            {
                                isValidLinkToRolloutCredentials = false;
                                linkRolloutToUncontrolledAgent = true;

                                Log.Error($"Asset with BCM Asset Id: {assetInfoObject.AssetId} is retired.Hence cannot audit.");
                                // Retired devices reuse the not-discovered message and are
                                // likewise skipped without a status change.
                                singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAssetNotDiscovered);
                                continue;
                            }
                            // Only CLIENT and MASTER devices count as already carrying an agent;
                            // any other topology goes to an agent rollout before it can be
                            // audited.
                            var deviceTypesRequiringAudit = new string[] { $"{DeviceTopologyTypes._DB_DEVTYPE_CLIENT_}", $"{DeviceTopologyTypes._DB_DEVTYPE_MASTER_}" };
                            if (!deviceTypesRequiringAudit.Contains(bcmAssetInfoObj.TopologyType))
                            {
                                // The post-decrement compares the old count and then subtracts
                                // one, even when refused. With 2 licenses left, the first two
                                // rollouts see 2 and 1 and proceed. The third sees 0 and is
                                // refused.
                                Log.Info($"Asset with BCM id:{assetInfoObject.AssetId} has topology not in CLIENT or MASTER. Hence initiating rollout.");
                                //If no agent license is left, report an error
                                if (availableAgentLicense-- <= 0)
                                {
                                    Log.Error($"Agent Licence exceeded.Agent will not be installed on BCM id:{assetInfoObject.AssetId}");
                                    singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAgentLicenseExceeds);
                                    linkRolloutToUncontrolledAgent = true;
                                    isValidLinkToRolloutCredentials = false;
                                }
                                else
                                {
                                    // The rollout object is used here only to check for rollout
                                    // credentials.
                                    using (AgentRollout.AgentRollout rollout = new AgentRollout.AgentRollout(_discovery, ApplicationContext))
                                    {

                                        // GetRolloutType maps the local OSVersion to the rollout
                                        // types that apply; an empty list sends the asset to the
                                        // unsuitable-OS branch below.
                                        var rolloutTypes = TrackIt.Core.BLL.Administration.Inventory.AgentRollout.AgentRollout.GetRolloutType(assetInfoObject.OSVersion);
                                        if(rolloutTypes.Count > 0)
                                        {
                                            DeviceGroup groupUtil = new DeviceGroup(_discovery);
                                            // The asset is assigned to one install rollout device
                                            // group per type; a failure on one type marks the
                                            // asset, but the remaining types are still tried.
                                            foreach(var rolloutType in rolloutTypes)
                                            {
                                                var result = groupUtil.AssignAssetToInstallRolloutDeviceGroup(int.Parse(assetInfoObject.AssetId), rolloutType);
                                                if (result == null || (result != null && !string.IsNullOrEmpty(result.ErrorMsg)))
                                                {
                                                    isValidLinkToRolloutCredentials = false;
                                                    linkRolloutToUncontrolledAgent = true;
                                                    singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAssetLinkRolloutError);
                                                    Log.Error($"Errors in assigning asset with BCM Id:{assetInfoObject.AssetId} to rollout group: Error Msg:{result?.ErrorMsg}");
                                                }
                                            }
                                            // Credentials are checked after the group assignment,
                                            // so the asset is already in the rollout groups even
                                            // when this check fails.
                                            if (!rollout.CheckIfRolloutCredentials())
                                            {
                                                singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdNoRolloutCredentials);

                                                Log.Error($"No accounts linked to rollout configuration found when rolling out agent rollout on Asset with BCM Asset Id: {assetInfoObject.AssetId}.");
                                                isValidLinkToRolloutCredentials = false;
                                                linkRolloutToUncontrolledAgent = true;

                                            }
                                        }
                                        else
                                        {
                                            singleRecordErrorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAssetUnsuitableOs);
                                            Log.Error($"Device: {assetInfoObject.AssetId} does not support audit.No suitable OS found to link to rollout configuration");
                                            isValidLinkToRolloutCredentials = false;
                                            linkRolloutToUncontrolledAgent = true;

                                        }
                                    }
                                }
                            }
                        }
                    }



                    // This step uses the local ASSET_TOPOLOGY, not the BCM TopologyType, so it
                    // also runs when the BCM record was missing and after the rollout branch
                    // above.
                    if (assetInfoObject != null)
                    {
                        //Only make api to audit asset if the asset id is of type master or client 
                        if (assetInfoObject.ASSET_TOPOLOGY == "CLIENT" || assetInfoObject.ASSET_TOPOLOGY == "MASTER")
                        {
                            // The audit request is sent even when the rollout checks above failed,
                            // as long as the local topology is CLIENT or MASTER.
                            var webResponse = objAudit.AuditAsset(int.Parse(assetInfoObject.AssetId));
                            totalAssetToBeAudited--;                          
                            // Error text in the response marks the asset as unable to audit but
                            // does not set linkRolloutToUncontrolledAgent, so the method can still
                            // return true.
                            if (!string.IsNullOrEmpty(webResponse.ErrorMsg))
                            {
                                SetAuditStatus(assetInfoObject, ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdUnableToAudit));
                                Log.Error($"An error occured while auditing the asset with Id: {assetId}, Error from WebAPI {webResponse.ErrorMsg}");
                            }
                            else
                            {
                                SetAuditStatus(assetInfoObject, ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdRequestSubmitted));
                            }
                        }
                        else if (assetInfoObject.ASSET_TOPOLOGY == "UNCONNECTED")
                        {
                            // UNCONNECTED assets are not audited. isValidLinkToRolloutCredentials
                            // also stays true when the BCM record was missing or was CLIENT or
                            // MASTER. Assets with any other local topology get no status change.
                            if (isValidLinkToRolloutCredentials)
                            {
                                SetAuditStatus(assetInfoObject, ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdRequestRollout));
                            }
                            else
                            {
                                SetAuditStatus(assetInfoObject, ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdUnableToAudit));
                            }
                        }
                    }
                }
                // In a batch, any failure gives the generic partial-audit message; a single-id
                // call gives the message of its own failure instead.
                if (linkRolloutToUncontrolledAgent)
                {
                    if (isSingleRecordAudit)
                    {
                        // singleRecordErrorMsg holds the text of the last failure recorded, since
                        // each failing check overwrites it.
                        errorMsg = singleRecordErrorMsg;
                    }
                    else
                    {
                        errorMsg = ApplicationContext.ResourceManager.GetLocalizedString(ResourceIdAssetPartialAudit);
                    }
                }
                else
                {
                    errorMsg = null;
                }
                // true means no asset failed a BCM or rollout check; audit API errors and missing
                // assets do not affect it.
                return !linkRolloutToUncontrolledAgent;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"An error occured while Auditing the Asset.");
                // throw; rethrows the original exception with its stack trace after logging.
                throw;
            }

        }

        /// <summary>
        /// Returns the raw software summary response for the asset, or null when no asset is found
        /// for deviceId; unlike the other two summaries, no rows are built.
        /// </summary>
        public object GetInventorySoftwareHistory(int deviceId)
        {
            try
            {
                InventorySoftwareSummary objInventorySoftwareSummary = new InventorySoftwareSummary(_discovery);
                Asset assetInfoObject = GetAsset(deviceId);
                WebResponse<InventorySoftwareSummary.SoftwareObject> webResponse = null;
                if (assetInfoObject != null)
                {
                    webResponse = objInventorySoftwareSummary.GetInventorySoftwareSummary(int.Parse(assetInfoObject.AssetId));
                }
                return webResponse;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"An error occured while fetching Inventory Software Summary. For AssetId : {deviceId}");
                throw;
            }
        }

        /// <summary>
        /// Flattens the hardware summary into SummaryResult rows of one Attribute and up to five
        /// instance values. Returns an empty list when no asset is found and null when the service
        /// returns no Result.
        /// </summary>
        public object GetInventoryHardwareSummary(int deviceId)
        {
            try
            {
                InventoryHardwareSummary objInventorySummary = new InventoryHardwareSummary(_discovery);
                Asset assetInfoObject = GetAsset(deviceId);
                WebResponse<InventoryHardwareSummary.HardwareObject> webResponse = null;
                InventoryHardwareSummary.SummaryResult objrow = new InventoryHardwareSummary.SummaryResult();
                List<InventoryHardwareSummary.SummaryResult> codePostRow = new List<InventoryHardwareSummary.SummaryResult>();
                object obValue = new object();
                if (assetInfoObject != null)
                {
                    webResponse = objInventorySummary.GetInventoryHardwareSummary(int.Parse(assetInfoObject.AssetId));

                    if (webResponse.Result != null)
                    {
                        InventoryHardwareSummary.HardwareObject objResultResultant = webResponse.Result;

                        // Push all keywordTranslation into a collection
                        NameValueCollection collKeywordTranslation = new NameValueCollection();
                        // First pass: the KeywordTranslation property's own properties become a
                        // lookup from property name (spaces removed) to display text, which the
                        // second pass uses to label rows.
                        foreach (PropertyInfo property in objResultResultant.GetType().GetProperties())
                        {
                            if (property.GetValue(objResultResultant, null) != null && property.Name == "KeywordTranslation")
                            {
                                var propertyValue = property.GetValue(objResultResultant, null);
                                foreach (PropertyInfo keyword in propertyValue.GetType().GetProperties())
                                {
                                    // Each translation value must be a string or null for the
                                    // cast; NameValueCollection.Add keeps a repeated key by
                                    // joining its values with commas.
                                    collKeywordTranslation.Add(keyword.Name.Replace(" ", ""), (string)keyword.GetValue(propertyValue, null));
                                }
                            }
                        }

                        // Enter Resultant values in array
                        foreach (PropertyInfo property in objResultResultant.GetType().GetProperties())
                        {
                            // Second pass: every other non-null property except Device becomes one
                            // or more rows, in the order GetProperties returns them.
                            if (property.GetValue(objResultResultant, null) != null && property.Name != "KeywordTranslation" && property.Name != "Device")
                            {
                                object value = property.GetValue(objResultResultant, null);
                                string data = "";
                                if (value is ICollection<object>)
                                {
                                    // A collection value is read as an object array. The child
                                    // properties come from element 0, so every element must share
                                    // that type; an empty array (a section with nothing in it)
                                    // gives no rows. Each child property becomes one row.
                                    foreach (PropertyInfo Child in (value as object[]).FirstOrDefault()?.GetType().GetProperties() ?? new PropertyInfo[0])
                                    {
                                        objrow = new InventoryHardwareSummary.SummaryResult();
                                        // The label is the translated section name (or its raw
                                        // name) plus the translated child name. For example, a
                                        // section translated to "Disk" and a child translated to
                                        // "Capacity" give "Disk Capacity". With no translation for
                                        // the child, the null concatenates as empty and leaves a
                                        // trailing space.
                                        objrow.Attribute = ((collKeywordTranslation[property.Name] != null ? collKeywordTranslation[property.Name] : property.Name) + " " + collKeywordTranslation[Child.Name]);
                                        // Elements are read from last to first, element i filling
                                        // Instance(i+1). With three elements, Instance3, Instance2
                                        // and Instance1 are set and Instance4 and Instance5 stay
                                        // unset. Elements past the fifth are read but match no
                                        // case, so they are dropped.
                                        for (var i = (value as object[]).GetLength(0) - 1; i >= 0; i--)
                                        {
                                            // Each child value must be a string or null, or the
                                            // cast throws.
                                            data = (string)Child.GetValue((value as object[])[i], null);

                                            switch (i)
                                            {
                                                case 0:
                                                    objrow.Instance1 = data;
                                                    break;

                                                case 1:
                                                    objrow.Instance2 = data;
                                                    break;

                                                case 2:
                                                    objrow.Instance3 = data;
                                                    break;

                                                case 3:
                                                    objrow.Instance4 = data;
                                                    break;

                                                case 4:
                                                    objrow.Instance5 = data;
                                                    break;
                                            }
                                        }

                                        codePostRow.Add(objrow);
                                    }
                                }
                                else
                                {
                                    // A non-array value gives one row per property, with its value
                                    // in Instance1 only and the label being just the translated
                                    // (or raw) property name.
                                    foreach (PropertyInfo keyword in value.GetType().GetProperties())
                                    {
                                        objrow = new InventoryHardwareSummary.SummaryResult();
                                        objrow.Attribute = collKeywordTranslation[keyword.Name] != null ? collKeywordTranslation[keyword.Name] : keyword.Name;

                                        obValue = keyword.GetValue(value, null);
                                        // DateTime values use the "g" general short date and time
                                        // format of the current culture; any other non-string
                                        // value fails the cast below.
                                        if (obValue != null && obValue.GetType().ToString() == "System.DateTime")
                                        {
                                            data = ((DateTime)obValue).ToString("g");
                                        }
                                        else
                                        {
                                            data = (string)obValue;
                                        }
                                        objrow.Instance1 = data;
                                        codePostRow.Add(objrow);
                                    }
                                }
                            }
                        }
                        return codePostRow;
                    }
                    else
                    {
                        // A response with no Result yields null rather than an empty list.
                        codePostRow = null;
                    }
                }

                return codePostRow;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"An error occured while fetching Inventory Hardware Summary. For AssetId : {deviceId}");
                throw;
            }

        }

        /// <summary>
        /// Flattens the security summary into SummaryInstance rows with up to four instance values,
        /// adding a blank row for a property named emptyRow. Returns an empty list when the asset
        /// or its Result is missing.
        /// </summary>
        public object GetInventorySecurityHistory(int deviceId)
        {
            try
            {
                InventorySecuritySummary objInventorySummary = new InventorySecuritySummary(_discovery);
                Asset assetInfoObject = GetAsset(deviceId);
                WebResponse<InventorySecuritySummary.SecurityObject> webResponse = null;
                InventorySecuritySummary.SummaryInstance objrow = new InventorySecuritySummary.SummaryInstance();
                List<InventorySecuritySummary.SummaryInstance> codePostRow = new List<InventorySecuritySummary.SummaryInstance>();
                if (assetInfoObject != null)
                {
                    webResponse = objInventorySummary.GetInventorySecuritySummary(int.Parse(assetInfoObject.AssetId));
                    if (webResponse?.Result != null)
                    {
                        ResManager resManager = new ResManager();
                        var objResult = webResponse.Result;
                        // keyAttributes starts empty and nothing here adds to it, so each label
                        // lookup yields null and the raw property names are used.
                        NameValueCollection keyAttributes = new NameValueCollection();
                        object value = new object();
                        foreach (PropertyInfo property in objResult.GetType().GetProperties())
                        {
                            // Unlike the hardware method, the Device property is not excluded and
                            // KeywordTranslation is skipped, not read.
                            if (property.GetValue(objResult, null) != null && property.Name != "KeywordTranslation")
                            {
                                object roleInfo = property.GetValue(objResult, null);
                                string data = "";
                                if (roleInfo is ICollection<object>)
                                {
                                    // An empty array (a section with nothing in it) gives no rows.
                                    foreach (PropertyInfo propertyInfo in (roleInfo as object[]).FirstOrDefault()?.GetType().GetProperties() ?? new PropertyInfo[0])
                                    {
                                        objrow = new InventorySecuritySummary.SummaryInstance();
                                        objrow.Attribute = ((keyAttributes[property.Name] != null ? keyAttributes[property.Name] : property.Name) + " " + (keyAttributes[propertyInfo.Name] != null ? keyAttributes[propertyInfo.Name] : propertyInfo.Name));

                                        // Elements are read in order, element i filling
                                        // Instance(i+1); only the first four are kept and later
                                        // ones match no case. Each value must be a string or null
                                        // for the cast.
                                        for (var i = 0; i < (roleInfo as object[]).GetLength(0); i++)
                                        {
                                            data = (string)propertyInfo.GetValue((roleInfo as object[])[i], null);

                                            switch (i)
                                            {
                                                case 0:
                                                    objrow.Instance1 = data;
                                                    break;

                                                case 1:
                                                    objrow.Instance2 = data;
                                                    break;

                                                case 2:
                                                    objrow.Instance3 = data;
                                                    break;

                                                case 3:
                                                    objrow.Instance4 = data;
                                                    break;
                                            }
                                        }
                                        codePostRow.Add(objrow);
                                    }
                                }
                                else
                                {
                                    // A non-array value gives one row per property, labelled with
                                    // the raw property name and holding its value in Instance1;
                                    // the value must be a string or null.
                                    foreach (PropertyInfo keyword in roleInfo.GetType().GetProperties())
                                    {
                                        objrow = new InventorySecuritySummary.SummaryInstance();
                                        objrow.Attribute = keyword.Name;
                                        value = keyword.GetValue(roleInfo, null);
                                        objrow.Instance1 = (string)value;
                                        codePostRow.Add(objrow);
                                    }
                                }
                            }
                            // Checked for every property, even when its value is null, so a
                            // property named emptyRow always adds a blank separator row after any
                            // rows its own value produced.
                            if (property.Name == "emptyRow")
                            {
                                objrow = new InventorySecuritySummary.SummaryInstance();
                                objrow.Attribute = string.Empty;
                                objrow.Instance1 = string.Empty;
                                objrow.Instance2 = string.Empty;
                                objrow.Instance3 = string.Empty;
                                objrow.Instance4 = string.Empty;

                                codePostRow.Add(objrow);
                            }
                        }
                    }
                }
                return codePostRow;
            }
            catch (Exception ex)
            {
                // Logs with the requested deviceId and rethrows the original exception.
                Log.Error(ex, $"An error occured while fetching Inventory Security Summary. For AssetId : {deviceId}");
                throw;
            }
        }
    }
}
