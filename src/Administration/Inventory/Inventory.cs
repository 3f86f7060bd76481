/*
 * Data-layer helpers for assets, asset types and asset statuses. Field names are resolved through
 * GetModuleField, and all reads and writes go through DataAccess. Filters are built as text of the
 * form "<field>" = <value>, with the field name looked up per object type. PersistAsset,
 * SaveAssetType and UpdateAssetStatus use the inherited DataAccess. SetAuditStatus and SetRetired
 * open their own DataAccess for a single update and wrap any failure in an InventoryException
 * carrying the asset Id. ImportInventory and InventoryLicense derive from this class to add remote
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using NAMDATALib;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.Inventory;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using System.ServiceModel;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using Newtonsoft.Json;
using System.Linq.Expressions;
using TrackIt.Core.Utilities.Common.Logging;
using Newtonsoft.Json.Linq;

namespace TrackIt.Core.BLL.Administration.Inventory
{
    public class Inventory : Component
    {
        public Inventory(ApplicationContext applicationContext) : base(applicationContext) { }

        /// <summary>
        /// Gets the specified Asset object from the database
        /// </summary>
        /// <param name="id">The Asset id</param>
        /// <returns>The specified Asset object from the database</returns>
        public Asset GetAsset(int id)
        {
            // If the field resolved for SEQ is named F and id is 42, the filter reads "F" = 42.
            string fldName = GetModuleField<Asset>(OBJECTSSEQUENCE.SEQ).name;
            string filter = string.Format(@"""{0}"" = {1}", fldName, id);
            return DataAccess.RetrieveObject<Asset>(filter);
        }

        public Asset GetAssetByName(string assetName)
        {
            string fldName = GetModuleField<Asset>(OBJECTSSEQUENCE.Asset_Name).name;
            // The name passes through GetSafeString before it is placed in the filter, unlike the
            // numeric id in GetAsset.
            string filter = string.Format(@"""{0}"" = {1}", fldName, assetName.GetSafeString());
            return DataAccess.RetrieveObject<Asset>(filter);
        }

        /// <summary>
        /// Persists a Asset object into the database
        /// </summary>
        /// <param name="incident">The Asset object to be persisted</param>
        /// <param name="vParams">MData object containing parameters</param>
        /// <param name="vOptions">MData object containing options</param>
        /// <param name="mergeDataObject">If not null, the object will be saved / merged with MergeDataObject</param>
        /// <param name="unlockIncident">If true, the incident will be unlocked explicitly after persistance</param>
        /// <returns>The persisted Asset object</returns>
        public Asset PersistAsset(Asset incident, MData vParams = null, MData vOptions = null, DataObject mergeDataObject = null, bool unlockIncident = false)
        {
            var persistedIncident = DataAccess.PersistObject(incident, vParams, vOptions, mergeDataObject);

            // When PersistObject returns null, no lock handling runs and null is returned.
            if (persistedIncident != null)
            {
                //unlock the incident if unlocking was specifically requested
                if (unlockIncident)
                    DataAccess.UnlockObject(persistedIncident);
                    //otherwise override the "locked" state information to preserve the lock information from the "incident" start state
                else
                {
                    persistedIncident.WasLocked = incident.WasLocked;
                    persistedIncident.WasAlreadyLockedBySelf = incident.WasAlreadyLockedBySelf;
                    persistedIncident.LockedBy = incident.LockedBy;
                }
            }

            return persistedIncident;
        }
        public void SetAuditStatus(Asset assetObj, string auditStatus)
        {
            try
            {
                // Sets AssetStatus and writes the asset with UpdateObject on a DataAccess that is
                // disposed when the using block ends.
                assetObj.AssetStatus = auditStatus;
                using (var dataAccess = new TrackIt.Core.DAL.DataAccess.DataAccess(base.ApplicationContext))
                {
                    dataAccess.UpdateObject(assetObj);
                }
            }
            catch (Exception exc)
            {
                // The asset Id is the format parameter for the {0} placeholder in this code's
                // default message, and the caught exception is passed along as the wrapped
                // exception.
                throw new InventoryException(exc, InventoryErrorCode.AuditStatusFailToUpdate, assetObj.Id);
            }
        }

        public Asset SetRetired(Asset assetObj)
        {
            try
            {

                // Retiring marks the asset inactive, clears the requestor and GUID, sets the
                // topology and rewrites AdditionalInfo, all saved in one UpdateObject call.
                assetObj.InActive = true;
                assetObj.Requestor =null;
                // The capture takes the text between "_DB_DEVTYPE_" and the closing underscore of
                // the enum name, so _DB_DEVTYPE_RETIRED_ yields "RETIRED".
                assetObj.ASSET_TOPOLOGY = Regex.Match(ImportInventory.DeviceTopologyTypes._DB_DEVTYPE_RETIRED_.ToString(), @"_DB_DEVTYPE_(.*)_").Groups[1].Value;
                assetObj.GUID = "";
                // The localized template receives the old AdditionalInfo as {0}, then the type,
                // name, current user name and local time as {1} to {4}.
                assetObj.AdditionalInfo = string.Format(ApplicationContext.ResourceManager.GetLocalizedString(6723, MGCResManager.MsgDataType.MSG_US_STANDARD),
                                        assetObj.AdditionalInfo, assetObj.AssetType, assetObj.AssetName, ApplicationContext.CurrentUser.name, DateTime.Now);
                using (var dataAccess = new TrackIt.Core.DAL.DataAccess.DataAccess(base.ApplicationContext))
                {
                    // Returns the object that UpdateObject hands back, not the one passed in.
                    return dataAccess.UpdateObject(assetObj);
                }
            }
            catch (Exception exc)
            {
                throw new InventoryException(exc, InventoryErrorCode.RetiredStatusFailToUpdate, assetObj.Id);
            }
        }

        public IList<TIAssetType> GetTIAssetTypes(bool showInActive = true, string filter = "")
        {

            // With showInActive false, only rows whose InActive field is 0 are kept. A caller
            // filter is joined to that condition through AndFilterFormat, and an empty caller
            // filter is replaced by the condition alone.
            if (!showInActive)
            {
                string fldName = GetModuleField<TIAssetType>(OBJECTSSEQUENCE.InActive).name;
                string expression = string.Format(@"""{0}"" = {1}", fldName, 0);
                filter = String.IsNullOrEmpty(filter) ? expression : string.Format(AndFilterFormat, filter, expression);
            }

            return DataAccess.RetrieveObjects<TIAssetType>(filter);
        }

        public IList<TIAssetType> GetTIAssetTypes(string filter = "")
        {

            // Passes the filter straight through, adding no InActive condition.
            return DataAccess.RetrieveObjects<TIAssetType>(filter);
        }

        public void SaveAssetType(TIAssetType assetType, int seq)
        {
            // The type always takes the current group, whatever group it carried before.
            assetType.Seq_Group = ApplicationContext.CurrentGroup.Sequence;


            // seq 0 keeps the object's own Id, and any other value overrides it; seq 15, for
            // example, saves onto Id 15.
            if(seq != 0)
            {
                assetType.Id = seq;

            }

            // The Type is HTML-decoded before saving, so "&amp;" is stored as "&".
            assetType.Type = System.Net.WebUtility.HtmlDecode(assetType.Type);

            DataAccess.PersistObject(assetType);
        }

        public IList<AssetStatus> GetAssetStatus(bool showInActive = false)
        {
            string expression = string.Empty;
            // Unlike GetTIAssetTypes, the default here hides inactive statuses.
            if (!showInActive)
            {
                string fldName = GetModuleField<AssetStatus>(OBJECTSSEQUENCE.InActive).name;
                expression = string.Format(@"""{0}"" = {1}", fldName, 0);
            }

            return DataAccess.RetrieveObjects<AssetStatus>(expression);
        }

        public void UpdateAssetStatus(Asset asset, int seq_Status)
        {
            // Status holds the sequence of an AssetStatus row, and the asset is saved through the
            // inherited DataAccess.
            asset.Status = seq_Status;
            DataAccess.PersistObject(asset);

        }

    }
}
