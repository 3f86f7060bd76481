namespace TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory.Dto
{
    /// <summary>
    /// This is a class for audit sync infor item
    /// </summary>
    public class AuditSyncInfoItem
    {
        ///<summary>
        /// AssetID
        /// </summary>
        public string AssetID;
        ///<summary>
        /// maximumAuditStatusPoolAttempts
        /// </summary>
        public int maximumAuditStatusPoolAttempts;
    }
}
