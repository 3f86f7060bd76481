/*
 * Contract for objects exposing read-write name and notes strings.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    public interface IAttrs
    {
        string name { get; set; }
        string notes { get; set; }
    }
}
