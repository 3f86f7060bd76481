/*
 * Fetches the instances listed under "device/{id}/object/123/insts" for one device through
 * IDiscoveryBase, or returns null when no discovery client was given, and reads them into
 * SoftwareObject's Object array plus an ErrorCode.
 */
using Newtonsoft.Json;
using System;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AuditInventory
{
    public class InventorySoftwareSummary
    {
        IDiscoveryBase objDiscoveryBase = null;
        internal InventorySoftwareSummary(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }
        internal WebResponse<SoftwareObject> GetInventorySoftwareSummary(int dorvimexAssetId)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<SoftwareObject>(string.Format("device/{0}/object/123/insts", dorvimexAssetId), WebRequestType.GET, "");
            }
            return null;
        }
        public class SoftwareObject
        {
            public Object[] Object { get; set; }
            public int ErrorCode { get; set; }
        }

        /// <summary>
        /// This nested class hides System.Object by name inside InventorySoftwareSummary, so
        /// "Object" here means this entry type while the keyword object is still System.Object;
        /// dates and counts are kept as strings, and spaced keys are mapped with JsonProperty.
        /// </summary>
        public class Object
        {
            public int ObjectId { get; set; }

            public string ObjectName { get; set; }

            public string Name { get; set; }

            public string Version { get; set; }

            [JsonProperty(PropertyName = "Software Manufacturer")]
            public string SoftwareManufacturer { get; set; }

            public string Type { get; set; }

            [JsonProperty(PropertyName = "Installation Date")]
            public string InstallationDate { get; set; }

            [JsonProperty(PropertyName = "Installation Directory")]
            public string InstallationDirectory { get; set; }

            public string FileCount { get; set; }
        }
    }
}
