/*
 * Names of the import views the inventory import reads from.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.ImportInventory
{
    public enum ImportViewType
    {
        Atrium_CMDB_ComputerSystem,
        Atrium_CMDB_NetworkInterface,
        Atrium_CMDB_OperatingSystem,
        Atrium_CMDB_Processor,
        V_CMDB_Device
    }
}
