/*
 * Wraps the discovery client's SendWebRequest in device calls: listing scanners page by page,
 * creating a device by name, updating its attributes and looking one up by name. Every method
 * builds a relative path and, where needed, a JSON body, and hands both to the IDiscoveryBase
 * given to the constructor. Responses come back as WebResponse objects for the caller to inspect.
 * Most methods return null when that client is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    internal class AssetScanner
    {
        private readonly IDiscoveryBase _discovery;

        internal AssetScanner(IDiscoveryBase discovery)
        {
            _discovery = discovery;
        }

        /// <summary>
        /// Pages through the matches with offset and count, 100 per call by default, so a caller
        /// that wants every scanner must advance offset itself.
        /// </summary>
        internal WebResponse<Result<List<BCMScanner>>> GetBCMScanners(int offset = 0, int count = 100)
        {
            return _discovery?.SendWebRequest<Result<List<BCMScanner>>>($"devices?source=role&query=riscanner&offset={offset}&count={count}",
                WebRequestType.GET);
        }

        internal WebResponse<DeviceData> CreateAssetInBCM(string deviceName)
        {
            // The anonymous object serializes to one name field, so the PUT body is a JSON object
            // holding only the device name.
            var body = new
            {
                name = deviceName
            };

            return _discovery?.SendWebRequest<DeviceData>("device", WebRequestType.PUT, JsonConvert.SerializeObject(body));
        }

        internal WebResponse<DeviceData> UpdateAssetAttribute(DeviceAttributes deviceAttributes)
        {
            // AssetID is marked JsonIgnore, so it travels only in the path. Null properties are
            // dropped, so only the attributes that were set go into the body.
            return _discovery.SendWebRequest<DeviceData>($"device/{deviceAttributes.AssetID}", WebRequestType.PUT,
                JsonConvert.SerializeObject(deviceAttributes, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }));
        }

        /// <summary>
        /// count=1 limits the search to a single match. The query is escaped whole, so a name
        /// that starts with two hex digits is not read as an escape.
        /// </summary>
        public WebResponse<JObject> GetAssetByName(string name)
        {
            return _discovery?.SendWebRequest<JObject>($"devices?source=index&query={System.Uri.EscapeDataString("name:%" + name)}&count=1", WebRequestType.GET);
        }
    }
}
