/*
 * Body for saving a scan protocol: its activation flag and credential list.
 */
using System.Collections.Generic;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class ProtocolAttrs
    {
        public bool activated { get; set; }
        public List<CredentialAttrs> credentials { get; set; }
    }
}
