/*
 * The five asset life-cycle status strings; they contain spaces and capitals, so compare verbatim.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AssetInventory
{
    public static class LifeCycleStatus
    {
        public const string OnOrder = "On Order";
        public const string Received = "Received";
        public const string InStock = "In Stock";
        public const string Deployed = "Deployed";
        public const string Retired = "Retired";
    }
}
