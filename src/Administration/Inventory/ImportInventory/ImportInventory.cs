/*
 * Talks to a discovery service through the injected IDiscoveryBase to open device sessions, read
 * device, financial and CMDB records, and copy that service's device types into the local
 * asset-type table. Every remote call goes through SendWebRequest with a relative path, a verb and
 * an optional JSON body. ImportBCMAssetTypes drives the main path. GetBCMAssetTypes fetches the
 * device-type list and translates each name with one extra POST per name. GetAllAssetTypes reads
 * the stored types, and only names not already stored are persisted. The helper classes below are
 * the JSON shapes that are sent and received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAMDATALib;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Common.Logging;
using System.Net.Http;
using Tuple = System.Tuple;

namespace TrackIt.Core.BLL.Administration.Inventory.ImportInventory
{
    /// <summary>
    /// Body for the session request: Json.NET serializes it with default settings into an object
    /// whose credentials member holds user and password, keeping the lower-case property names as
    /// written.
    /// </summary>
    public class SessionCredential
    {
        public UserCredential credentials { get; set; }

        public class UserCredential
        {
            public string user { get; set; }
            public string password { get; set; }
        }
    }

    public class ImportInventory : Inventory
    {
        private readonly IDiscoveryBase _discovery;

        public ImportInventory(IDiscoveryBase discovery, ApplicationContext applicationContext) : base(applicationContext)
        {
            _discovery = discovery;
        }
        /// <summary>
        /// Opens a session on one device with a PUT; for deviceId 7 the path is "device/7/session".
        /// The reply's id lands in DeviceSessionResult.session.id, and the ?. operator yields null
        /// when no discovery object was given.
        /// </summary>
        public WebResponse<DeviceSessionResult> GetDeviceSession(int deviceId, SessionCredential credentials)
        {
            return _discovery?.SendWebRequest<DeviceSessionResult>(string.Format("device/{0}/session", deviceId), WebRequestType.PUT, Newtonsoft.Json.JsonConvert.SerializeObject(credentials));
        }

        /// <summary>
        /// Asks for CMDB rows of one view, sending the enum member's name rather than its number as
        /// the view. The caller picks the row type T, for example CmdbImportDeviceInfo.
        /// </summary>
        public WebResponse<Result<List<T>>> GetAssetInformation<T>(ImportViewType importViewType, List<KeyValuesPair> filters = null)
        {
            var CmdbDetail = new CmdbDetail()
            {
                outputFile = false,
                view = importViewType.ToString(),
                filters = filters,
            };           
            return GetCMDBData<T>(CmdbDetail);
        }

        /// <summary>
        /// Reads the DeviceType enumeration. The reply is deserialized with a
        /// DynamicChangePropertyName resolver given "group", "total" and "errorCode", while
        /// GetCMDBData gives the same resolver type "Value", "Count" and "ErrorCode".
        /// </summary>
        public WebResponse<Result<Group>> GetAssetTypes()
        {
            return _discovery?.SendWebRequest<Result<Group>>("enum/group?name=DeviceType",
                WebRequestType.GET, "",
              new JsonSerializerSettings() { ContractResolver = new DynamicChangePropertyName("group", "total", "errorCode") });
        }

        public string GetAssetTypeTranslatedName(string assetTypeName)
        {
            // The body is a one-element array, for example {"name":["Laptop"]} for "Laptop", and
            // the language query value is the description of the discovery object's APILanguage.
            // One POST is made per call, so translating a list costs one request per entry.
            string body = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                name = new[] { assetTypeName }
            });
            // The translation is read from the "keywords" object, keyed by the name that was sent;
            // a name the reply does not translate is kept as it is.
            JToken jt;
            ((JObject)(_discovery?.SendWebRequest<JObject>(
                string.Format("i18n/keywords?language={0}", _discovery.APILanguage.GetDescription()),
                WebRequestType.POST, body)
                .Result).GetValue("keywords")).TryGetValue(assetTypeName, out jt);

            // jt stays null when the reply's keywords object has no entry for the name, and ??
            // then returns the input unchanged; a found token is turned into text with ToString.
            return jt?.ToString() ?? assetTypeName;
        }

        /// <summary>
        /// The reply holds a list, and each entry is bound onto BCMAssetInfo through its _DB_ATTR_
        /// JSON names.
        /// </summary>
        public WebResponse<Result<List<BCMAssetInfo>>> GetBCMDeviceInfo(int deviceId)
        {
            return _discovery?.SendWebRequest<Result<List<BCMAssetInfo>>>(string.Format("device/{0}", deviceId), WebRequestType.GET);
        }

        public WebResponse<AssetFinancialInfo> GetBCMDeviceFinancialInfo(int deviceId)
        {
            return _discovery?.SendWebRequest<AssetFinancialInfo>(string.Format("device/{0}/financial", deviceId), WebRequestType.GET);
        }
        public void ImportBCMAssetTypes()
        {
            try
            {
                // These names are already translated, so the match below compares translated text
                // with the stored Type values.
                List<Member> bcmAssetTypes = GetBCMAssetTypes();
                var trackItAssetTypes = GetAllAssetTypes();
                // A service type is kept only if no stored Type equals its name, ignoring case
                // under the current culture; a stored "Laptop" blocks "LAPTOP". Survivors are
                // inserted in name order. The stored list is read once before the loop, so
                // duplicate names within the service list are not filtered against each other.
                foreach (var assetType in bcmAssetTypes.Where(s => !trackItAssetTypes.Any(x => x.Type.Equals(s.name, StringComparison.CurrentCultureIgnoreCase))).Select(s => s).OrderBy(x => x.name).ToList())
                {
                    // New rows belong to the caller's current group, and the service member's
                    // value becomes the description.
                    AssetType type = new AssetType()
                    {
                        Seq_Group = this.ApplicationContext.CurrentGroup.Sequence,
                        Type = assetType.name,
                        Description = assetType.value
                    };
                    DataAccess.PersistObject(type);
                }
            }
            catch(Exception ex)
            {
               // Only the message is logged; the bare throw then rethrows the same exception with
               // its stack trace kept.
               Log.Error($"An Error is occured while import BCM AssetTypes: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list when the reply carries no values, logging the service's error text
        /// if some came back. A reply with neither values nor error text also yields an empty list,
        /// with nothing logged.
        /// </summary>
        private List<Member> GetBCMAssetTypes()
        {
            List<Member> member = new List<Member>();
            var response = GetAssetTypes();
            if (response.Result?.Values != null)
            {
                // The service's member objects are reused, and the loop overwrites their name
                // fields in place with the translated text.
                member = response.Result.Values.members;

                foreach (var temp in member)
                {
                    temp.name = GetAssetTypeTranslatedName(temp.name);
                }
            }
            else if (!string.IsNullOrEmpty(response.ErrorMsg))
            {
                Log.Error($"Error occured while getting device type from BCM. Detail Error: {response.ErrorMsg}");
            }
            return member;
        }


        private IList<AssetType> GetAllAssetTypes()
        {
            // Reads every stored asset type, with no filter.
            return DataAccess.RetrieveObjects<AssetType>();

        }
        /// <summary>
        /// offset=0&amp;count=0 are fixed in the query for every call. The body is serialized with
        /// default settings, so a null filters list is sent as a JSON null. The settings object,
        /// carrying the resolver and NullValueHandling.Ignore, is handed to SendWebRequest
        /// separately from the body.
        /// </summary>
        private WebResponse<Result<List<T>>> GetCMDBData<T>(CmdbDetail objCMDBDetail)
        {                  
            return _discovery?.SendWebRequest<Result<List<T>>>(string.Format("cmdb/import?language={0}&offset=0&count=0",
              _discovery.APILanguage.GetDescription()),
                WebRequestType.POST, JsonConvert.SerializeObject(objCMDBDetail),
              new JsonSerializerSettings()
              {
                  ContractResolver = new DynamicChangePropertyName("Value", "Count", "ErrorCode"),
                  NullValueHandling = NullValueHandling.Ignore,
              });
        }

    }

    #region Helper Entities

    /// <summary>
    /// One CMDB filter: a key with the list of values sent for it in CmdbDetail.filters.
    /// </summary>
    public class KeyValuesPair
    {
        public string key { get; set; }
        public List<string> values { get; set; }

    }

    public class DeviceSessionResult
    {
        public SessionResult session { get; set; }

        public class SessionResult
        {
            public string id { get; set; }
        }

    }

    /// <summary>
    /// Each property is bound to its _DB_ATTR_ key by JsonProperty, so renaming a property does not
    /// change the JSON it reads.
    /// </summary>
    public class BCMAssetInfo
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_DEV_GUID_")]
        public string DeviceGUID { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_DISCOVEREDBY_")]
        public string DiscoveryBy { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_SCANTIME_")]
        public string DeviceScanTime { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_DEVICE_IPADDRESS_")]
        public string IpAddress { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_DEVICE_TOPOLOGYTYPE_")]
        public string TopologyType { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "_DB_ATTR_NAME_")]
        public string DeviceName { get; set; }

    }
    /// <summary>
    /// Request body for cmdb/import, sent with its lower-case property names as the JSON names.
    /// </summary>
    public class CmdbDetail
    {
        public bool outputFile { get; set; }
        public string view { get; set; }
        public List<KeyValuesPair> filters { get; set; }
    }

    /// <summary>
    /// Treats two records as equal when their DeviceID strings match by ordinal, case-sensitive
    /// comparison, so it can be passed to LINQ's Distinct or to a HashSet.
    /// </summary>
    public class CMDBDataComperer<T> : IEqualityComparer<T> where T : ICMDBInfo
    {
        public bool Equals(T x, T y)
        {
            return x.DeviceID == y.DeviceID;
        }

        public int GetHashCode(T obj)
        {
            // A null object hashes to 0. Otherwise the DeviceID text is parsed as an integer, so
            // "42" hashes to 42, and a null DeviceID also gives 0 through Convert.ToInt32.
            if (Object.ReferenceEquals(obj, null)) return 0;
            return Convert.ToInt32(obj.DeviceID);
        }
    }
    /// <summary>
    /// One device row from a CMDB import. Every field is a string as received, including flags such
    /// as IsVirtual and sizes such as PhysicalMemory.
    /// </summary>
    public class CmdbImportDeviceInfo : ICMDBInfo
    {
        public string OperatingSystemName { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceType { get; set; }

        public string TopologyType { get; set; }

        public string VirtualSystemType { get; set; }

        public string IsVirtual { get; set; }

        public string TokenID { get; set; }

        public string ManufacturerName { get; set; }

        public string ModelName { get; set; }

        public string Domain { get; set; }

        public string HostName { get; set; }

        public string PhysicalMemory { get; set; }

        public string AssetTag { get; set; }

        public string Location { get; set; }

        public string PrimaryUserLogin { get; set; }

        public string PrimaryUserDomain { get; set; }

        public string DeviceID { get; set; }

        public string DeviceName { get; set; }

        public string LastUpdate { get; set; }

        public string ShortDescription { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Json.NET skips this property in both directions, so it stays null after deserialization
        /// until code sets it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string AuditStatus { get; set; }

    }

    #endregion

}
