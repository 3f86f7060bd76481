/*
 * Data shapes exchanged with the discovery service for scans, scanners and devices, written and
 * read by Newtonsoft.Json. ScanResult wraps the reply to the scan PUT, whose scan.id CreateNewScan
 * reads. ScanAssignment carries the status and assignmentId that schedule saving posts against.
 * DeviceAttributes is the body of UpdateAssetAttribute, with each property mapped to an attribute
 * key. ScannerConfiguration gathers a scan's ids, target list members, protocols and schedule in
 * one object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class ScanAttrs : IAttrs
    {
        public string name { get; set; }
        public string notes { get; set; }
    }

    public class PutScanResult : IValuesResult
    {
        public int id { get; set; }
        public int scheduleId { get; set; }
    }

    public class ScanResult
    {
        public PutScanResult scan { get; set; }
    }

    public class ScanAssignment
    {
        public int scannerId { get; set; }
        public string scannerName { get; set; }
        public int assignmentId { get; set; }
        public int scheduleId { get; set; }
        public string status { get; set; }

        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime lastStatusUpdate { get; set; }
        public int errorCode { get; set; }
    }
    public class ScannerConfiguration
    {
        public int ScanId { get; set; }
        public int ConfigurationId { get; set; }
        public int TargetListId { get; set; }
        public List<TargetListMember> TargetLists { get; set; }
        public List<ScanConfigurationProtocol> ConfiguredProtocols { get; set; }
        public DiscoverySchedule DiscoverySchedule { get; set; }
    }
    public class BCMScanner
    {
        public int ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string IPAddress { get; set; }
        public string OperatingSystemName { get; set; }
        public string ObjectSmallIcon { get; set; }
        public string ObjectLargeIcon { get; set; }
        public string FAMLocation { get; set; }

        public string status { get; set; }
        public string color { get; set; }

        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? lastStatusUpdate {
            get { return _lastUpdatedDateTime; }
            set
            {
                // The Unix epoch is treated as no update and stored as null. DateTime equality
                // compares ticks only, so an epoch value matches whatever its Kind.
                if (value == new DateTime(1970, 1, 1))
                    _lastUpdatedDateTime = default(DateTime?);
                else
                    _lastUpdatedDateTime = value;
            }
        }

        /// <summary>
        /// Starts as null, so a scanner whose JSON has no lastStatusUpdate reads as never updated.
        /// </summary>
        private DateTime? _lastUpdatedDateTime = default(DateTime?);
        public string Activation { get; set; }
        public string Schedule { get; set; }
    }

    public class DeviceData
    {
        public int ErrorCode { get; set; }
        public int ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string AccessToken { get; set; }
    }

    public class DeviceAttributes
    {
        /// <summary>
        /// Nullable so that, with NullValueHandling.Ignore in UpdateAssetAttribute, an unset error
        /// code is left out of the body.
        /// </summary>
        public int? ErrorCode { get; set; }

        /// <summary>
        /// JsonIgnore keeps AssetID out of the JSON body; UpdateAssetAttribute puts it in the
        /// request path instead.
        /// </summary>
        [JsonProperty(Required = Required.Default), JsonIgnore]
        public int? AssetID { get; set; }

        /// <summary>
        /// Each JsonProperty name is the key written in place of the property name, so renaming a
        /// C# property does not change the body.
        /// </summary>
        [JsonProperty(PropertyName = "_DB_ATTR_NAME_")]
        public string DeviceName { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEV_TYPE_")]
        public string AssetType { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEVICE_IPADDRESS_")]
        public string IpAddress { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEVICE_MACADDRESS_")]
        public string MacAddress { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEV_DOMAINNAME_")]
        public string DomainName { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEV_OSNAME_")]
        public string OperatingSystem { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEV_NETWORKNAME_")]
        public string NetworkName { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEVICE_HOSTID_")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEV_RETIREDBY_")]
        public string RetiredBy { get; set; }

        [JsonProperty(PropertyName = "_DB_ATTR_DEVICE_TOPOLOGYTYPE_")]
        public string DeviceTopologyType { get; set; }
    }
}
