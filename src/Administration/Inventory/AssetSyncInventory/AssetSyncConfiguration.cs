using System;
using System.Linq;
using TrackIt.Core.Utilities.Common;
using System.Xml.Serialization;
using TrackIt.Core.Utilities;
using Newtonsoft.Json;
using TrackIt.Executables.ServiceManagement.Core.Common.Helpers;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory
{
    /// <summary>
    /// this is a configuration class for the asset sync inventory to keep track of reconciliation details in reconciliation sync config
    /// </summary>
    [Serializable()]
    [XmlRootAttribute("SyncConfiguration")]
    public class AssetSyncConfiguration
    {
        /// <summary>
        /// last synced on time
        /// </summary>
        public string LastSyncedOn { get; set; }

        /// <summary>
        /// last synced on date
        /// </summary>
        [XmlIgnore]
        public string LastSyncedOnDate { get; set; }

        /// <summary>
        /// Count of new records inserted
        /// </summary>
        public int InsertedRecords { get; set; }

        /// <summary>
        /// Count of existing records updated
        /// </summary>
        public int UpdatedRecords { get; set; }

        /// <summary>
        /// Status of the reconciliation
        /// </summary>
        public bool LastSyncResult { get; set; }

        /// <summary>
        ///  Is the last sync process running
        /// </summary>
        public bool IsSyncProcessRunning { get; set; }

        /// <summary>
        /// Current schedule start from
        /// </summary>
        public String ScheduleStartFrom { get; set; }

        /// <summary>
        /// Schedule time of day
        /// </summary>
        public string TimeOfDay { get; set; }

        /// <summary>
        /// Whether to enable schedule sync or not
        /// </summary>
        public bool EnableScheduleSync { get; set; }

        /// <summary>
        /// Last schedule executed time
        /// </summary>
        public string LastScheduleExecuted { get; set; }

        /// <summary>
        /// Mapped result from engine to win
        /// </summary>
        [XmlIgnore]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Enable/disable in asset management
        /// </summary>
        [XmlIgnore]
        public bool InventoryConfigured { get; set; }

        /// <summary>
        /// Asset Owner if not found in mapping
        /// </summary>
        public string SetAssetOwner { get; set; }

        /// <summary>
        /// Get-only, so XmlSerializer leaves it out of the saved configuration and it is rebuilt
        /// from EnableScheduleSync and TimeOfDay on every read.
        /// </summary>
        public  string CronExpression
        {
            get
            {
                // Both conditions are needed for a daily schedule, so turning the schedule off
                // keeps the stored TimeOfDay for when it is turned back on.
                if (EnableScheduleSync && !string.IsNullOrEmpty(TimeOfDay))
                {
                    // Only hours and minutes reach the schedule, so seconds are dropped; for
                    // example, a parsed time of 14:30:45 gives Daily(14, 30).
                    var parsedTime = Common.DateUtility.FromShortTimeString(TimeOfDay).TimeOfDay;
                    return Cron.Daily(parsedTime.Hours, parsedTime.Minutes);
                }
                // An empty or null TimeOfDay gives no schedule even when sync is enabled.
                return Cron.Never();
            }
        }
    }
}
