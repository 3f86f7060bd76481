/*
 * Two plain data holders: one carries an outcome as a success flag, an integer error code and
 * counts of inserted and updated records; the other bundles lists of imported device records, one
 * list per kind.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TrackIt.Core.BLL.Administration.Inventory.ImportInventory;
using TrackIt.Core.DAL;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetSyncInventory
{
    internal class SyncResult
    {
        internal bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// An int that starts at 0 and is set apart from Success; nothing here keeps the two
        /// consistent.
        /// </summary>
        internal int ErrorCode
        {
            get;
            set;
        }

        internal int InsertedRecords
        {
            get;
            set;
        }

        internal int UpdatedRecords
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Every list is null until a caller assigns it; nothing here creates them.
    /// </summary>
    internal class DeviceInfoCollection
    {
        internal List<CmdbImportDeviceInfo> DeviceInformations
        {
            get;
            set;
        }

        internal List<CmdbImportDeviceOSInfo> DeviceOSInformations
        {
            get;
            set;
        }

        internal List<CmdbImportDeviceCPUInfo> DeviceCPUInformations
        {
            get;
            set;
        }

        internal List<CmdbImportDeviceNetWorkInfo> DeviceNetworkInformations
        {
            get;
            set;
        }

        internal List<CmdbImportVDBDeviceInfo> VDBDeviceInfo
        {
            get;
            set;
        }
    }
}
