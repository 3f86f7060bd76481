namespace TrackIt.Core.BLL.Administration.Inventory.ImportInventory
{
    /// <summary>
    /// Each Device has attributes, which show next information about Device - are Device Type, Operating system and etc..
    /// Topology_Type comes also from collection of Device attributes, but it is used more than any other attribute 
    /// (it is used almost everywhere for filtering), because it contains next info - is this Device client station (Network Equipment, Desktop),
    /// scanned, relay (Proxy), printer, or it measn that Device was retired at all
    /// </summary>
    public enum DeviceTopologyTypes
        {
                /// <summary>
                /// Implicit values run from MASTER 0 to MOBILE 8 in declaration order. Inserting or
                /// reordering a member shifts every value after it.
                /// </summary>
                _DB_DEVTYPE_MASTER_,
                _DB_DEVTYPE_RELAY_,
                _DB_DEVTYPE_CLIENT_,
                _DB_DEVTYPE_UNKNOWN_,
                _DB_DEVTYPE_UNCONNECTED_,
                _DB_DEVTYPE_SCANNED_,
                _DB_DEVTYPE_ADMRELAY_,
                _DB_DEVTYPE_RETIRED_,
                _DB_DEVTYPE_MOBILE_
        }
}
