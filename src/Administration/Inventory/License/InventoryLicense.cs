/*
 * Reads license counts from the discovery service with one GET on "licenses" and turns two of the
 * returned features into display rows. GetBCMLicenseInfo returns the raw reply, mapped through
 * LicenseFeatures and LicenseFeatureAttribute. ReturnBCMLicenseInfo reads the Inventory and
 * RemoteControl entries from that reply and converts their counts to strings.
 */
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using System.Collections.Generic;
using TrackIt.Core.Configuration;

namespace TrackIt.Core.BLL.Administration.Inventory.License
{
    public class LicenseFeatureAttribute
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_NAME_")]
        public string LicenseFeature { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_LICENSE_COUNT_")]
        public int TotalLicenses { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_LICENSE_STATUS_")]
        public string LicenseStatus { get; set; }
        /// <summary>
        /// The remaining and used counts come from keys spelled "Licences…", unlike the _DB_ATTR_
        /// keys above, and that spelling must match the reply exactly.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "LicencesCount")]
        public int RemainingLicenses { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "LicencesUsedCount")]
        public int UsedLicenses { get; set; }
    }

    public class LicenseFeatures
    {
        /// <summary>
        /// Property names differ from the JSON keys: Discovery reads the _INVENTORY_ key, and
        /// Inventory reads the _DEVICECOUNT_ key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_LICENSEFEATURE_INVENTORY_")]
        public LicenseFeatureAttribute Discovery { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_LICENSEFEATURE_REMOTECONTROL_")]
        public LicenseFeatureAttribute RemoteControl { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_LICENSEFEATURE_DEVICECOUNT_")]
        public LicenseFeatureAttribute Inventory { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_LICENSEFEATURE_TOPOLOGY_")]
        public LicenseFeatureAttribute Topology { get; set; }
    }

    public class BCMLicenseInfo
    {
        /// <summary>
        /// One display row, with the counts held as text.
        /// </summary>
        public string featureName { get; set; }
        public string totalLicense { get; set; }
        public string licenseInUse { get; set; }
    }

    public class InventoryLicense : Inventory
    {
        private IDiscoveryBase _discoveryBase;

        public InventoryLicense(IDiscoveryBase discoveryBase, ApplicationContext applicationContext) : base(applicationContext)
        {
            _discoveryBase = discoveryBase; 
        }

        public List<BCMLicenseInfo> ReturnBCMLicenseInfo()
        {
            var temp = GetBCMLicenseInfo();

            List<BCMLicenseInfo> licenses = new List<BCMLicenseInfo>();


            BCMLicenseInfo devicestat = new BCMLicenseInfo();

            devicestat.featureName = "Inventory";
            // The "Inventory" row takes its numbers from the Inventory property, which is the
            // device-count feature; a total of 100 becomes "100". Discovery and Topology are not
            // copied into any row.
            devicestat.totalLicense = temp.Result.Values.Inventory.TotalLicenses.ToString();
            devicestat.licenseInUse = temp.Result.Values.Inventory.UsedLicenses.ToString();
            licenses.Add(devicestat);

            BCMLicenseInfo topologyInfo = new BCMLicenseInfo();

            // topologyInfo holds the remote-control counts, which become the second row.
            topologyInfo.featureName = "Remote Control";
            topologyInfo.totalLicense = temp.Result.Values.RemoteControl.TotalLicenses.ToString();
            topologyInfo.licenseInUse = temp.Result.Values.RemoteControl.UsedLicenses.ToString();

            licenses.Add(topologyInfo);

            return licenses;
        }

        public WebResponse<Result<LicenseFeatures>> GetBCMLicenseInfo()
        {
            // The ?. operator yields null when no discovery object was given.
            return _discoveryBase?.SendWebRequest<Result<LicenseFeatures>>("licenses", WebRequestType.GET);
        }

    }
}
