/*
 * Manages discovery scans on a scanner: it lists the scans assigned to a scanner, reads one scan's
 * assignment and creates a new scan. Each request goes through the IDiscoveryBase held from the
 * constructor, and the request methods return null when it is missing. GetAssignedScan and
 * CreateNewScan sit on top of the raw calls and reduce their responses to a single scan id and a
 * success flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    internal class AssignedScan
    {
        private IDiscoveryBase objDiscoveryBase;
        internal AssignedScan(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }
        /// <summary>
        /// Asks for sorting by updateDate ascending and returns count scans starting at offset. The
        /// resolver built from "scans", "total" and "errorCode" is passed in for deserializing this
        /// reply.
        /// </summary>
        internal WebResponse<Result<List<AttrsResult>>> GetAssignedScans(int scannerId, int offset = 0, int count = 100)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<Result<List<AttrsResult>>>($"discovery/device/{scannerId}/scans?brief=false&sort=updateDate&asc=true&offset={offset}&count={count}", WebRequestType.GET, "",
                    new JsonSerializerSettings()
                    {
                        ContractResolver = new DynamicChangePropertyName("scans", "total", "errorCode")
                    });
            }
            return null;
        }
        internal WebResponse<ScanAssignment> GetScanAssignmentInfo(int scanId)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<ScanAssignment>($"discovery/scan/{scanId}/assignment", WebRequestType.GET);
            }
            return null;
        }

        /// <summary>
        /// Picks the smallest scan id among the first 100 assigned scans, not the most recently
        /// updated one: for ids 42, 7 and 19 it returns 7. It returns 0 on a null response, a null
        /// result or an empty list, because FirstOrDefault on no ints gives 0. Scans beyond the
        /// first page are never considered.
        /// </summary>
        internal int GetAssignedScan(int scannerId)
        {
            int scanId = 0;
            WebResponse<Result<List<AttrsResult>>> response = GetAssignedScans(scannerId, 0, 100);
            if (response != null && response.Result != null && response.Result.Values != null)
            {
                scanId = response.Result.Values.Select(s => s.id).OrderBy(s => s).FirstOrDefault();
            }
            return scanId;
        }

        internal WebResponse<ScanResult> CreateDiscoveryScan(int scannerId, IAttrs objScanAttrs)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<ScanResult>($"discovery/device/{scannerId}/scan", WebRequestType.PUT, JsonConvert.SerializeObject(objScanAttrs));
            }
            return null;
        }

        /// <summary>
        /// Returns false without a discovery base. Returns true with scanId 0 when the response has
        /// neither a result nor an error message, so callers should also check scanId.
        /// </summary>
        internal bool CreateNewScan(int scannerId, out int scanId)
        {
            bool success = true;
            scanId = 0;
            // The name carries the local time down to ten-thousandths of a second, so names from
            // separate calls differ unless both calls fall in the same tick of that size.
            ScanAttrs objScanAttrs = new ScanAttrs()
            {
                name = "Track-It! Asset Discovery Scan_" + DateTime.Now.ToString("yyyyMMddHHmmssffff"),
                notes = "Asset Discovery Scan Created from Track-It! Application"
            };
            WebResponse<ScanResult> response = CreateDiscoveryScan(scannerId, objScanAttrs);
            // A non-null result counts as success whatever ErrorMsg holds, and scanId is taken
            // from its scan.
            if (response?.Result != null)
            {
                scanId = response.Result.scan.id;
            }
            else if (response == null || !string.IsNullOrEmpty(response.ErrorMsg))
            {
                success = false;
                Log.Error("An Error occured while create asset discovery scan, Error From WebAPI: {0}", response?.ErrorMsg);
            }
            return success;
        }
    }
}
