/*
 * Reads, creates and assigns asset-discovery scan configurations and their protocols through the
 * IDiscoveryBase given to the constructor. The low-level methods each send one request and return
 * null if there is no IDiscoveryBase. The two bool methods combine them.
 * GetAssignedScanConfigurationId reads the configuration already tied to a scan.
 * CreateNewScanConfiguration makes a configuration and then assigns it to the scan, so the
 * assignment can only follow a successful create. Both report the id through an out parameter and
 * return false only when the API returned an error message.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    internal class ScanConfiguration
    {
        IDiscoveryBase objDiscoveryBase = null;
        internal ScanConfiguration(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }

        internal WebResponse<Result<ScanConfigurationAssign>> GetAssignedScanConfiguration(int scanId)
        {
            if (objDiscoveryBase != null)
            {
                // The resolver gets the names "configuration", "total" and "errorCode" for reading
                // this response into Result.
                return objDiscoveryBase.SendWebRequest<Result<ScanConfigurationAssign>>(
                     string.Format("discovery/scan/{0}/configuration", scanId), WebRequestType.GET, "", new JsonSerializerSettings
                     {
                         ContractResolver = new DynamicChangePropertyName("configuration", "total", "errorCode")
                     });
            }

            return null;
        }

        internal WebResponse<ConfigurationResult> CreateScanConfiguration(IAttrs objScanConfigurationAttrs)
        {
            if (objDiscoveryBase != null)
                return objDiscoveryBase.SendWebRequest<ConfigurationResult>(
                    "discovery/scan/configuration", WebRequestType.PUT, JsonConvert.SerializeObject(objScanConfigurationAttrs));

            return null;
        }

        /// <summary>
        /// Both ids go in the path and the body is empty.
        /// </summary>
        internal WebResponse<OperationResult> AssignScanConfigurationToScan(int scanId, int configurationId)
        {
            if (objDiscoveryBase != null)
                return objDiscoveryBase.SendWebRequest<OperationResult>(
                     string.Format("discovery/scan/{0}/configuration/{1}", scanId, configurationId), WebRequestType.PUT, "");

            return null;
        }
        internal WebResponse<Result<List<ScanConfigurationProtocol>>> GetScanConfigurationProtocols(int configurationId)
        {
            if (objDiscoveryBase != null)
                return objDiscoveryBase.SendWebRequest<Result<List<ScanConfigurationProtocol>>>(
                     string.Format("discovery/scan/configuration/{0}/protocols", configurationId), WebRequestType.GET, "");

            return null;
        }

        /// <summary>
        /// The caller supplies the serializer settings, so it decides how protocolAttrs is written.
        /// The ids choose the configuration and the protocol assignment to overwrite.
        /// </summary>
        internal WebResponse<OperationResult> SaveConfigurationProtocol(int configurationId, int assignmentId, ProtocolAttrs protocolAttrs, JsonSerializerSettings jsonSettings)
        {
            if (objDiscoveryBase != null)
                return objDiscoveryBase.SendWebRequest<OperationResult>(
                     string.Format("discovery/scan/configuration/{0}/protocol/{1}", configurationId, assignmentId),
                     WebRequestType.PUT, JsonConvert.SerializeObject(protocolAttrs, jsonSettings));

            return null;
        }
        /// <summary>
        /// Returns true with configurationId 0 when the result holds no values and ErrorMsg is
        /// empty. An example is a scan with nothing assigned and no error. Callers must check the
        /// id as well as the bool.
        /// </summary>
        internal bool GetAssignedScanConfigurationId(int scanId, out int configurationId)
        {
            bool hasData = true;
            configurationId = 0;
            var response = GetAssignedScanConfiguration(scanId);
            // This reads response without a null check, so it relies on objDiscoveryBase having
            // been set.
            if (response.Result != null && response.Result.Values != null)
            {
                configurationId = response.Result.Values.Id;
            }
            else if (!string.IsNullOrEmpty(response.ErrorMsg))
            {
                hasData = false;
                Log.Error("An Error occured while get assigned scan configuration, Error From WebAPI: {0}", response.ErrorMsg);
            }

            return hasData;
        }

        internal bool CreateNewScanConfiguration(int scanId, out int configurationId)
        {
            bool hasData = true;
            configurationId = 0;
            // Ties the name to the scan. For scanId 7 it becomes "Track-It! Asset Discovery Scan
            // Configuration_7".
            IAttrs objScanConfigurationAttrs = new ScanConfigurationAttrs
            {
                name = "Track-It! Asset Discovery Scan Configuration_" + scanId,
                notes = "Asset Discovery Scan Configuration Created from Track-It! Application"
            };

            var response = CreateScanConfiguration(objScanConfigurationAttrs);
            if (response.Result != null)
            {
                configurationId = response.Result.configuration.id;
                // The assignment's OperationResult is discarded. A failed assignment still returns
                // true with the new id.
                AssignScanConfigurationToScan(scanId, configurationId);
            }
            else if (!string.IsNullOrEmpty(response.ErrorMsg))
            {
                hasData = false;
                Log.Error("An Error occured while create scan configuration, Error From WebAPI: {0}", response.ErrorMsg);
            }

            return hasData;
        }
    }
}
