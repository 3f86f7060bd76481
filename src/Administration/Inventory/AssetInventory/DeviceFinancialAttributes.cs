using Newtonsoft.Json;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetInventory
{
    /// <summary>
    /// DeviceFinancialAttributes.
    /// </summary>
    public class DeviceFinancialAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFinancialAttributes" /> class.
        /// </summary>
        public DeviceFinancialAttributes()
        {

        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public int? ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>
        /// The asset identifier.
        /// </value>
        [JsonProperty(Required = Required.Default)]
        [JsonIgnore]
        public int? AssetID { get; set; }

        /// <summary>
        /// Gets or sets the lifecycle status.
        /// </summary>
        /// <value>
        /// The lifecycle status.
        /// </value>
        [JsonProperty(PropertyName = "LifeCycleStatus")]
        public string LifeCycleStatus { get; set; }
    }
}
