using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AuditInventory
{
    /// <summary>
    /// AuditAssets
    /// </summary>
    public class AuditAssets
    {
        private IDiscoveryBase objDiscoveryBase;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditAssets"/> class.
        /// </summary>
        /// <param name="discoveryBase">The discovery base.</param>
        internal AuditAssets(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }

        /// <summary>
        /// Requests an audit of the device
        /// </summary>
        /// <returns></returns>
        internal WebResponse<OperationResult> AuditAsset(int dorvimexAssetId)
        {
            // Returns null, not a WebResponse, when no IDiscoveryBase was given. For example, id
            // 17 posts an empty body to "device/17/audit".
            return objDiscoveryBase?.SendWebRequest<OperationResult>($"device/{dorvimexAssetId}/audit", WebRequestType.POST, "");
        }

    }
}
