/*
 * Contract for results identified by an integer id.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{
    public interface IValuesResult
    {
        int id { get; set; }
    }
}
