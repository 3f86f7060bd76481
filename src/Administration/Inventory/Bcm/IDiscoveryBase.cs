/*
 * Discovery API contract: exposes configuration and language, and sends typed web requests given a
 * URL, a verb, a JSON body, serializer settings and optional custom headers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TrackIt.Core.DAL.BOM.Inventory;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    public interface IDiscoveryBase
    {
        WebAPIConfiguration APIConfiguration { get; }
        
        Language APILanguage { get; }

        WebResponse<T> SendWebRequest<T>(string url, WebRequestType type = WebRequestType.GET, string paramAsJson = "",
                                                    JsonSerializerSettings jsonSettings = null, bool requiredCustomHeader = false, Dictionary<string, string> customHeaderValue = null);
    }
}
