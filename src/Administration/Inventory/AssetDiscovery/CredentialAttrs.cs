/*
 * One login/password or community entry in a protocol's credentials list, plus two local flags.
 */
using Newtonsoft.Json;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class CredentialAttrs
    {   
        public string community { get; set; }
        public string login { get; set; }
        public string password { get; set; }
        /// <summary>
        /// JsonIgnore keeps isAdded and isDeleted out of the JSON. The constructor starts both as
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool isAdded { get; set; }
        [JsonIgnore]
        public bool isDeleted { get; set; }

        public CredentialAttrs()
        {
            isAdded = false;
            isDeleted = false;
        }
    }
}
