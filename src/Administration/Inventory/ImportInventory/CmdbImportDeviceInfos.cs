using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.ImportInventory
{

    /// <summary>
    ///		Represents the import asset device os info.
    /// </summary>
    public class CmdbImportDeviceOSInfo : ICMDBInfo
    {
        /// <summary>
        /// Gets or sets the inventory identifier.
        /// </summary>
        /// <value>The inventory identifier.</value>
        public string InventoryID { get; set; }
        /// <summary>
        /// Gets or sets the build number.
        /// </summary>
        /// <value>The build number.</value>
        public string BuildNumber { get; set; }
        /// <summary>
        /// Gets or sets the service pack.
        /// </summary>
        /// <value>The service pack.</value>
        public string ServicePack { get; set; }
        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        /// <value>The version number.</value>
        public string VersionNumber { get; set; }
        /// <summary>
        /// Gets or sets the name of the os.
        /// </summary>
        /// <value>The name of the os.</value>
        public string OSName { get; set; }
        /// <summary>
        /// Gets or sets the os language.
        /// </summary>
        /// <value>The os language.</value>
        public string OSLanguage { get; set; }
        /// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
		/// Gets or sets the device name.
		/// </summary>
		/// <value>The device name.</value>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>The last update.</value>
        public string LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the short description.
        /// </summary>
        /// <value>
        /// The short description.
        /// </value>
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }

    /// <summary>
    ///		Represents the import asset device cpuinfo.
    /// </summary>
    public class CmdbImportDeviceCPUInfo : ICMDBInfo
    {
        /// <summary>
        /// Gets or sets the name of the processor (Instance).
        /// </summary>
        /// <value>The name of the processor.</value>
        public string InstanceName { get; set; }
        /// <summary>
        /// Gets or sets the number of logical processors.
        /// </summary>
        /// <value>The number of logical processors.</value>
        public string NumberOfLogicalProcessors { get; set; }
        /// <summary>
        /// Same key as CmdbImportDeviceOSInfo.InventoryID. Processor values such as
        /// NumberOfLogicalProcessors and MaxClockSpeed are kept as strings, and this class does no
        /// parsing or range check on them.
        /// </summary>
        public string InventoryID { get; set; }
        /// <summary>
        /// Gets or sets the processor family.
        /// </summary>
        /// <value>The processor family.</value>
        public string ProcessorFamily { get; set; }
        /// <summary>
        /// Kept apart from InstanceName and ManufacturerName. None of these is filled from another
        /// here, so each has to be set on its own.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the name of the manufacturer.
        /// </summary>
        /// <value>The name of the manufacturer.</value>
        public string ManufacturerName { get; set; }
        /// <summary>
        /// Gets or sets the max clock speed.
        /// </summary>
        /// <value>The max clock speed.</value>
        public string MaxClockSpeed { get; set; }
        /// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
		/// Gets or sets the device name.
		/// </summary>
		/// <value>The device name.</value>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>The last update.</value>
        public string LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the short description.
        /// </summary>
        /// <value>
        /// The short description.
        /// </value>
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }

    /// <summary>
    ///		Represents the import VDB device.
    /// </summary>
    public class CmdbImportVDBDeviceInfo : ICMDBInfo
    {
        /// <summary>
        /// Gets or sets the last logged in user.
        /// </summary>
        /// <value>The last logged in user.</value>
        public string LastLoggedInUser { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [Newtonsoft.Json.JsonIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the short description.
        /// </summary>
        /// <value>The short description.</value>
        [Newtonsoft.Json.JsonIgnore]
        public string ShortDescription { get; set; }

        /// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
		/// Gets or sets the device name.
		/// </summary>
		/// <value>The device name.</value>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>The last update.</value>
        [Newtonsoft.Json.JsonProperty(PropertyName = "LastAudit")]
        public string LastUpdate { get; set; }
    }

    /// <summary>
    ///		Represents the import asset device network.
    /// </summary>
    public class CmdbImportDeviceNetWorkInfo : ICMDBInfo
    {
        /// <summary>
        /// Backing field for IPAddress. Because of the setter below it holds null, never an empty
        /// string. The other string properties of this class keep "" as given.
        /// </summary>
        private string _iPAddress;
        /// <summary>
        /// Gets or sets the network interface identifier.
        /// </summary>
        /// <value>The network interface identifier.</value>
        public string NetworkInterfaceID { get; set; }
        /// <summary>
        /// Gets or sets the mac address.
        /// </summary>
        /// <value>The mac address.</value>
        public string MACAddress { get; set; }
        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IPAddress
        {
            // May return null even after a caller assigned "", so readers must test for null
            // rather than for an empty string.
            get => _iPAddress;
            set => _iPAddress = value == string.Empty ? null : value;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
		/// Gets or sets the device name.
		/// </summary>
		/// <value>The device name.</value>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>The last update.</value>
        public string LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the short description.
        /// </summary>
        /// <value>
        /// The short description.
        /// </value>
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }

    /// <summary>
    ///		Represents the asset financial information
    /// </summary>
    public class AssetFinancialInfo
    {
        /// <summary>
        /// Gets or sets the vendor.
        /// </summary>
        /// <value>The vendor.</value>
        public string Vendor { get; set; }
        /// <summary>
        /// Gets or sets the PO number.
        /// </summary>
        /// <value>The PO number.</value>
        public string PONumber { get; set; }
        /// <summary>
        /// Gets or sets the warranty expiration date.
        /// </summary>
        /// <value>The warranty expiration date.</value>
        public string WarrantyExpirationDate { get; set; }
        /// <summary>
        /// Gets or sets the cost of support.
        /// </summary>
        /// <value>The cost of the support.</value>
        public string SupportCost { get; set; }
        /// <summary>
        /// Gets or sets the support provider.
        /// </summary>
        /// <value>The support provider.</value>
        public string SupportProvider { get; set; }
        /// <summary>
        /// Gets or sets the purchase date.
        /// </summary>
        /// <value>The purchase date.</value>
        public string PurchaseDate { get; set; }
        /// <summary>
        /// Gets or sets the cost of the purchase of asset.
        /// </summary>
        /// <value>The cost of the purchase of asset.</value>
        public string PurchaseCostofAsset { get; set; }
        /// <summary>
        /// Gets or sets the cost of the lease of asset.
        /// </summary>
        /// <value>The cost of the lease of asset.</value>
        public string LeaseCostofAsset { get; set; }
        /// <summary>
        /// Gets or sets the support expiration date.
        /// </summary>
        /// <value>The support expiration date.</value>
        public string SupportExpirationDate { get; set; }
    }

}
