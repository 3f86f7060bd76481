/*
 * Holds a device group's id, name and notes, with lowercase property names.
 */
namespace TrackIt.Core.BLL.Administration.Inventory
{
    public class DeviceGroupAttr
    {
        public int id { get; set; }

        public string name { get; set; }

        public string notes { get; set; }

    }
}
