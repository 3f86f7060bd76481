/*
 * Maps inventory records onto numbered module fields. Each entity names its module through
 * ModuleSequence and ties every property to a field number with ModuleField. Numbers shared across
 * modules live in OBJECTSSEQUENCE, so assets, asset types and asset statuses all put the inactive
 * flag at field 3. The asset's numbers are gathered in AssetModuleField, while the smaller types
 * use literal numbers. TIAssetType and AssetType both map module 702, the first with the inactive
 * flag and the second without it.
 */
using System;

namespace TrackIt.Core.DAL.BOM.Inventory
{
    /// <summary>
    /// Field sequences that several inventory modules share: the record's sequence, the asset
    /// name and the inactive flag (the same in assets, asset types and asset statuses).
    /// </summary>
    public static class OBJECTSSEQUENCE
    {
        /// <summary>
        /// Changing one of these renumbers that field in every module that refers to it.
        /// </summary>
        public const int SEQ = 1;
        public const int Asset_Name = 2;
        public const int InActive = 3;
    }

    /// <summary>
    /// Field numbers of the asset module (701). The first three come from OBJECTSSEQUENCE, so they
    /// cannot drift from the shared numbers. Numbers 34 to 56 have no member here, and
    /// asset_audit_status is 57.
    /// </summary>
    public enum AssetModuleField
    {
        asset_sequence = OBJECTSSEQUENCE.SEQ,
        asset_name = OBJECTSSEQUENCE.Asset_Name,
        asset_inactive = OBJECTSSEQUENCE.InActive,
        asset_type = 4,
        asset_status_sequence = 5,
        asset_bcm_id = 6,
        asset_guid = 7,
        asset_topology = 8,
        asset_requestor = 9,
        asset_additional_info = 10,
        asset_os_version = 11,
        asset_os_build = 12,
        asset_os_service_pack = 13,
        asset_ip_address = 14,
        asset_mac_address = 15,
        asset_cpu_model = 16,
        asset_domain = 17,
        asset_company_tag = 18,
        asset_serial_number = 19,
        asset_manufacturer = 20,
        asset_discovered_by = 21,
        asset_discovery_date = 22,
        asset_audit_date = 23,
        asset_purchase_date = 24,
        asset_po_number = 25,
        asset_purchase_cost = 26,
        asset_lease_cost = 27,
        asset_vendor = 28,
        asset_support_vendor = 29,
        asset_support_cost = 30,
        asset_support_expiry = 31,
        asset_warranty_expiry = 32,
        asset_group = 33,
        asset_audit_status = 57
    }

    /// <summary>
    /// An asset (module 701). AssetId is the client-management server's device id (field 6);
    /// AssetStatus the audit status text (field 57); Status the sequence of its asset status.
    /// </summary>
    [Serializable]
    public class Asset : BOMObject
    {
        public static int ModuleSequence => 701;

        [ModuleField((int)AssetModuleField.asset_name)]
        public string AssetName { get; set; }

        [ModuleField((int)AssetModuleField.asset_inactive)]
        public bool InActive { get; set; }

        [ModuleField((int)AssetModuleField.asset_type)]
        public string AssetType { get; set; }

        /// <summary>
        /// Holds a status's sequence as a number, while the status text read from the device is
        /// AssetStatus at field 57.
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_status_sequence)]
        public int Status { get; set; }

        [ModuleField((int)AssetModuleField.asset_bcm_id)]
        public string AssetId { get; set; }

        [ModuleField((int)AssetModuleField.asset_guid)]
        public string GUID { get; set; }

        /// <summary>
        /// The device topology without its prefix: CLIENT, MASTER, UNCONNECTED, RETIRED, UNKNOWN...
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_topology)]
        public string ASSET_TOPOLOGY { get; set; }

        /// <summary>
        /// Nullable, so an asset can have no requestor. Group, by contrast, is a plain int and
        /// defaults to 0.
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_requestor)]
        public int? Requestor { get; set; }

        [ModuleField((int)AssetModuleField.asset_additional_info)]
        public string AdditionalInfo { get; set; }

        [ModuleField((int)AssetModuleField.asset_os_version)]
        public string OSVersion { get; set; }

        [ModuleField((int)AssetModuleField.asset_os_build)]
        public string OSVersionBuild { get; set; }

        [ModuleField((int)AssetModuleField.asset_os_service_pack)]
        public string OSServicePack { get; set; }

        [ModuleField((int)AssetModuleField.asset_ip_address)]
        public string IPAddress { get; set; }

        [ModuleField((int)AssetModuleField.asset_mac_address)]
        public string MACAddress { get; set; }

        [ModuleField((int)AssetModuleField.asset_cpu_model)]
        public string CPUModel { get; set; }

        [ModuleField((int)AssetModuleField.asset_domain)]
        public string Domain { get; set; }

        [ModuleField((int)AssetModuleField.asset_company_tag)]
        public string CompanyAssetTag { get; set; }

        [ModuleField((int)AssetModuleField.asset_serial_number)]
        public string SerialNumber { get; set; }

        [ModuleField((int)AssetModuleField.asset_manufacturer)]
        public string ComputerManufacturer { get; set; }

        [ModuleField((int)AssetModuleField.asset_discovered_by)]
        public string DiscoveredBy { get; set; }

        /// <summary>
        /// Null means the date is not set. The same holds for the other nullable dates below.
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_discovery_date)]
        public DateTime? DiscoveryDate { get; set; }

        [ModuleField((int)AssetModuleField.asset_audit_date)]
        public DateTime? AuditDate { get; set; }

        [ModuleField((int)AssetModuleField.asset_purchase_date)]
        public DateTime? Pur_Date { get; set; }

        [ModuleField((int)AssetModuleField.asset_po_number)]
        public string PO_Num { get; set; }

        /// <summary>
        /// Purchase, lease and support costs are kept as text, so nothing here checks that they
        /// hold a number.
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_purchase_cost)]
        public string Pur_Cost { get; set; }

        [ModuleField((int)AssetModuleField.asset_lease_cost)]
        public string Lease_Cost { get; set; }

        /// <summary>
        /// Vendor and Main_Vendor (fields 28 and 29) are nullable numbers. Either may be left
        /// without a vendor.
        /// </summary>
        [ModuleField((int)AssetModuleField.asset_vendor)]
        public int? Vendor { get; set; }

        [ModuleField((int)AssetModuleField.asset_support_vendor)]
        public int? Main_Vendor { get; set; }

        [ModuleField((int)AssetModuleField.asset_support_cost)]
        public string Main_Cost { get; set; }

        [ModuleField((int)AssetModuleField.asset_support_expiry)]
        public DateTime? Main_Exp_Date { get; set; }

        [ModuleField((int)AssetModuleField.asset_warranty_expiry)]
        public DateTime? Warr_Exp_Date { get; set; }

        [ModuleField((int)AssetModuleField.asset_group)]
        public int Group { get; set; }

        [ModuleField((int)AssetModuleField.asset_audit_status)]
        public string AssetStatus { get; set; }

        /// <summary>
        /// A copy of the asset under a new name, not saved yet (Id 0) and with no lock.
        /// </summary>
        public Asset Clone(string newName)
        {
            // Only Id and AssetName are set here. Every other field keeps whatever Clone<Asset>
            // gave it, so the device identifiers come across too.
            var copy = this.Clone<Asset>();
            copy.Id = 0;
            copy.AssetName = newName;
            return copy;
        }
    }

    /// <summary>
    /// An asset type as the asset-type list shows it (module 702).
    /// </summary>
    [Serializable]
    public class TIAssetType : BOMObject
    {
        /// <summary>
        /// This is the same module number as AssetType below: the two classes map module 702 with
        /// different property sets.
        /// </summary>
        public static int ModuleSequence => 702;

        /// <summary>
        /// Field 2 holds the type name here, while in assets field 2 is the asset name.
        /// </summary>
        [ModuleField(2)]
        public string Type { get; set; }

        [ModuleField(OBJECTSSEQUENCE.InActive)]
        public bool InActive { get; set; }

        [ModuleField(4)]
        public string Description { get; set; }

        [ModuleField(5)]
        public int Seq_Group { get; set; }
    }

    /// <summary>
    /// An asset type as the device import adds it (module 702, as TIAssetType).
    /// </summary>
    [Serializable]
    public class AssetType : BOMObject
    {
        /// <summary>
        /// Shares 702 with TIAssetType but maps no field 3, so this class carries no inactive flag.
        /// </summary>
        public static int ModuleSequence => 702;

        [ModuleField(2)]
        public string Type { get; set; }

        [ModuleField(4)]
        public string Description { get; set; }

        [ModuleField(5)]
        public int Seq_Group { get; set; }
    }

    /// <summary>
    /// An asset status (module 703).
    /// </summary>
    [Serializable]
    public class AssetStatus : BOMObject
    {
        public static int ModuleSequence => 703;

        /// <summary>
        /// Field 2 is the status text. Asset.Status refers to a status by number, not by this text.
        /// </summary>
        [ModuleField(2)]
        public string Status { get; set; }

        [ModuleField(OBJECTSSEQUENCE.InActive)]
        public bool InActive { get; set; }
    }
}
