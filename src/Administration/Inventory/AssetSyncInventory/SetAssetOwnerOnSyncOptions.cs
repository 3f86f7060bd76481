/*
 * Whether an inventory sync sets the asset owner; DoNotSetAssetOwner is 0.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory
{
    #region Constants
    internal enum SetAssetOwnerOnSyncOptions
    {
        DoNotSetAssetOwner,
        SetAssetOwner
    }
    #endregion
}
