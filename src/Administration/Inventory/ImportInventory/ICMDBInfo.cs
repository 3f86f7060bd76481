/*
 * Device summary contract; every field, including LastUpdate, is a string.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.ImportInventory
{
    public interface ICMDBInfo
    {
        string DeviceID { get; set; }
        string DeviceName { get; set; }
        string LastUpdate { get; set; }
        string ShortDescription { get; set; }
        string Description { get; set; }
    }
}
