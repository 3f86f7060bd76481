/*
 * Fetches one device's hardware inventory summary from the discovery service and defines the JSON
 * shapes the response is read into. GetInventoryHardwareSummary sends a GET for
 * "device/{id}/inventory/hardware/summary" through IDiscoveryBase.SendWebRequest, or returns null
 * when no discovery client was given. HardwareObject is the response root: one array per hardware
 * category, whose spaced JSON keys are mapped with JsonProperty, plus a Device block, a
 * KeywordTranslation block and an ErrorCode.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AuditInventory
{
    public class InventoryHardwareSummary
    {
        /// <summary>
        /// Set only by the constructor; when it is null the fetch method returns null without
        /// sending anything.
        /// </summary>
        IDiscoveryBase objDiscoveryBase = null;
		internal InventoryHardwareSummary(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }
        /// <summary>
        /// The id is formatted straight into the path, e.g. 42 gives
        /// "device/42/inventory/hardware/summary".
        /// </summary>
        internal WebResponse<HardwareObject> GetInventoryHardwareSummary(int dorvimexAssetId)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<HardwareObject>(string.Format("device/{0}/inventory/hardware/summary", dorvimexAssetId), WebRequestType.GET, "");
            }
            return null;
        }
        /// <summary>
        /// Categories are arrays because a device can report several instances, e.g. several disks
        /// or monitors; keys without JsonProperty match their property names, and Json.NET ignores
        /// JSON keys that have no matching property.
        /// </summary>
        public class HardwareObject
        {
            /// <summary>
            /// The element type is BIO while the JSON key is "BIOS", taken from the property name.
            /// </summary>
            public BIO[] BIOS { get; set; }

            
            [JsonProperty(PropertyName = "Cache Memory")]
            public CacheMemory[] CacheMemory { get; set; }

            public CDROMDrive[] CDROMDrive { get; set; }

            
            [JsonProperty(PropertyName = "Computer System")]
            public ComputerSystem[] ComputerSystem { get; set; }

            
            [JsonProperty(PropertyName = "Computer System Product")]
            public ComputerSystemProduct[] ComputerSystemProduct { get; set; }
            [JsonProperty(PropertyName = "Desktop Monitor")]
            public DesktopMonitor[] DesktopMonitor { get; set; }
            [JsonProperty(PropertyName = "Disk Drive")]
            public DiskDrive[] DiskDrive { get; set; }

            [JsonProperty(PropertyName = "Disk Partition")]
            public DiskPartition[] DiskPartition { get; set; }

            public Keyboard[] Keyboard { get; set; }

            [JsonProperty(PropertyName = "Logical Disk")]
            public LogicalDisk[] LogicalDisk { get; set; }

            
            [JsonProperty(PropertyName = "Motherboard Device")]
            public MotherboardDevice[] MotherboardDevice { get; set; }

            [JsonProperty(PropertyName = "Network Adapter Configuration")]
            public NetworkAdapterConfiguration[] NetworkAdapterConfiguration { get; set; }

            
            [JsonProperty(PropertyName = "Operating System")]
            public OperatingSystem[] OperatingSystem { get; set; }
            [JsonProperty(PropertyName = "Parallel Port")]
            public ParallelPort[] ParallelPort { get; set; }

            [JsonProperty(PropertyName = "Physical Memory")]
            public PhysicalMemory[] PhysicalMemory { get; set; }
            [JsonProperty(PropertyName = "Pointing Device")]
            public PointingDevice[] PointingDevice { get; set; }
            public Processor[] Processor { get; set; }

            [JsonProperty(PropertyName = "Video Controller")]
            public VideoController[] VideoController { get; set; }

            /// <summary>
            /// A single object rather than an array, holding device-level attributes.
            /// </summary>
            public Device Device { get; set; }

            /// <summary>
            /// Filled from the JSON key matching the property name; its type is the
            /// Keywordtranslation class below.
            /// </summary>
            public Keywordtranslation KeywordTranslation { get; set; }
            public int ErrorCode { get; set; }
        }

        /// <summary>
        /// LastUpdate is typed DateTime? here, whereas Keywordtranslation.LastUpdate is a string
        /// read from "Last Update"; AssetAdmin and AssetUser here have no JsonProperty, so they
        /// match unspaced keys.
        /// </summary>
        public class Device
        {
            public string DeviceIPAddress { get; set; }

            public string MacAddress { get; set; }

            public string SerialNumber { get; set; }

            public string MostUsedUser { get; set; }

            public string Type { get; set; }

            public string DeviceName { get; set; }

            public DateTime? LastUpdate { get; set; }

            public string OperatingSystemName { get; set; }

            public string TopologyType { get; set; }

            public string DomainName { get; set; }

            /// <summary>
            /// Names with leading and trailing underscores match JSON keys of exactly that form.
            /// </summary>
            public string _DB_ATTR_VIMVENDOR_ { get; set; }

            public string _DB_ATTR_HYPERVISORVENDOR_ { get; set; }

            public string Domain { get; set; }

            public string Model { get; set; }

            public string AssetAdmin { get; set; }

            public string AssetUser { get; set; }
        }

        /// <summary>
        /// Every member is a string. There is one for each category, each category field and each
        /// Device field, plus NetworkAdapter and Device. Spaced keys use the same JsonProperty
        /// names as HardwareObject, plus "Last Update", "Operating System Name", "Asset Admin" and
        /// "Asset User".
        /// </summary>
        public class Keywordtranslation
        {
            public string Description { get; set; }

            public string InstalledSize { get; set; }

            public string Drive { get; set; }

            public string Domain { get; set; }

            public string Name { get; set; }

            public string ScreenHeight { get; set; }

            public string ScreenWidth { get; set; }

            public string Size { get; set; }

            public string PrimaryBusType { get; set; }

            public string IPAddress { get; set; }

            public string MACAddress { get; set; }

            public string Caption { get; set; }

            public string CSDVersion { get; set; }

            public string BankLabel { get; set; }

            public string Capacity { get; set; }

            public string CurrentClockSpeed { get; set; }

            public string AdapterRAM { get; set; }

            public string BIOS { get; set; }

            [JsonProperty(PropertyName = "Cache Memory")]
            public string CacheMemory { get; set; }

            public string CDROMDrive { get; set; }

            [JsonProperty(PropertyName = "Computer System")]
            public string ComputerSystem { get; set; }

            [JsonProperty(PropertyName = "Computer System Product")]
            public string ComputerSystemProduct { get; set; }

            [JsonProperty(PropertyName = "Desktop Monitor")]
            public string DesktopMonitor { get; set; }

            [JsonProperty(PropertyName = "Disk Drive")]
            public string DiskDrive { get; set; }

            [JsonProperty(PropertyName = "Disk Partition")]
            public string DiskPartition { get; set; }

            public string Keyboard { get; set; }

            [JsonProperty(PropertyName = "Logical Disk")]
            public string LogicalDisk { get; set; }

            [JsonProperty(PropertyName = "Motherboard Device")]
            public string MotherboardDevice { get; set; }

            [JsonProperty(PropertyName = "Network Adapter Configuration")]
            public string NetworkAdapterConfiguration { get; set; }

            [JsonProperty(PropertyName = "Operating System")]
            public string OperatingSystem { get; set; }

            [JsonProperty(PropertyName = "Parallel Port")]
            public string ParallelPort { get; set; }

            [JsonProperty(PropertyName = "Physical Memory")]
            public string PhysicalMemory { get; set; }

            [JsonProperty(PropertyName = "Pointing Device")]
            public string PointingDevice { get; set; }

            public string Processor { get; set; }

            [JsonProperty(PropertyName = "Video Controller")]
            public string VideoController { get; set; }

            public string NetworkAdapter { get; set; }

            public string DeviceIPAddress { get; set; }

            public string MacAddress { get; set; }

            public string SerialNumber { get; set; }

            public string MostUsedUser { get; set; }

            public string Type { get; set; }

            public string DeviceName { get; set; }

            [JsonProperty(PropertyName = "Last Update")]
            public string LastUpdate { get; set; }

            public string Model { get; set; }

            [JsonProperty(PropertyName = "Operating System Name")]
            public string OperatingSystemName { get; set; }

            public string TopologyType { get; set; }

            public string Device { get; set; }

            public string DomainName { get; set; }

            public string _DB_ATTR_VIMVENDOR_ { get; set; }

            public string _DB_ATTR_HYPERVISORVENDOR_ { get; set; }

            [JsonProperty(PropertyName = "Asset Admin")]
            public string AssetAdmin { get; set; }

            [JsonProperty(PropertyName = "Asset User")]
            public string AssetUser { get; set; }
        }

        /// <summary>
        /// Each category class lists only the fields read from that category; other keys in an
        /// instance are ignored under Json.NET's default settings.
        /// </summary>
        public class BIO
        {
            public string Description { get; set; }
        }

        public class CacheMemory
        {
            public string InstalledSize { get; set; }
        }

        public class CDROMDrive
        {
            public string Drive { get; set; }
        }

        public class ComputerSystem
        {
            public string Domain { get; set; }

            public string Name { get; set; }
        }

        public class ComputerSystemProduct
        {
            public string Name { get; set; }
        }

        public class DesktopMonitor
        {
            public string Name { get; set; }

            public string ScreenHeight { get; set; }

            public string ScreenWidth { get; set; }
        }

        /// <summary>
        /// Sizes are kept as the text the service sends; nothing here converts units.
        /// </summary>
        public class DiskDrive
        {
            public string Name { get; set; }

            public string Size { get; set; }
        }

        public class DiskPartition
        {
            public string Name { get; set; }

            public string Size { get; set; }
        }

        public class Keyboard
        {
            public string Name { get; set; }
        }

        public class LogicalDisk
        {
            public string Description { get; set; }

            public string Name { get; set; }

            public string Size { get; set; }
        }

        public class MotherboardDevice
        {
            public string PrimaryBusType { get; set; }
        }

        /// <summary>
        /// IPAddress and MACAddress are single strings per adapter entry.
        /// </summary>
        public class NetworkAdapterConfiguration
        {
            public string Description { get; set; }

            public string IPAddress { get; set; }

            public string MACAddress { get; set; }
        }

        /// <summary>
        /// Caption and CSDVersion are strings, with CSDVersion next to the caption in each
        /// instance.
        /// </summary>
        public class OperatingSystem
        {
            public string Caption { get; set; }

            public string CSDVersion { get; set; }
        }

        public class ParallelPort
        {
            public string Description { get; set; }
        }

        public class PhysicalMemory
        {
            public string BankLabel { get; set; }

            public string Capacity { get; set; }
        }

        public class PointingDevice
        {
            public string Description { get; set; }
        }

        public class Processor
        {
            public string CurrentClockSpeed { get; set; }

            public string Description { get; set; }
        }

        public class VideoController
        {
            public string AdapterRAM { get; set; }

            public string Description { get; set; }
        }

        /// <summary>
        /// A flat row of one Attribute name and up to five instance values, all strings; nothing in
        /// this file fills it.
        /// </summary>
        public class SummaryResult
        {
            public string Attribute { get; set; }

            public string Instance1 { get; set; }

            public string Instance2 { get; set; }

            public string Instance3 { get; set; }

            public string Instance4 { get; set; }

            public string Instance5 { get; set; }

        }

    }
}
