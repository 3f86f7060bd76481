using NAMDATALib;
using System;
using System.Collections.Generic;
using TrackIt.Core.DAL.BOM.PurchaseOrder;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.BOM;

namespace TrackIt.Core.BLL.PurchaseOrder
{
	/// <summary>
	/// Business component for reading, copying and persisting purchase orders.
	/// </summary>
	public class PurchaseOrder : Component
	{
        public PurchaseOrder(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        ///     Persist a PO Billing info.
        /// </summary>
        /// <param name="purchaseOrder">The purchase order.</param>
        /// <param name="vParams">special parameters.</param>
        /// <param name="vOptions">Options. Can include "TriggerWF". Default value is "TriggerWF=N".</param>
        /// <returns>The persisted object.</returns>
        public DAL.BOM.PurchaseOrder.PurchaseOrder PersistPOBillingInfo(DAL.BOM.PurchaseOrder.PurchaseOrder purchaseOrder, MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(purchaseOrder, vParams, vOptions);
        }

        /// <summary>
        ///     Creates a new Purchase Order copy based on a Purchase Order.
        /// </summary>
        /// <param name="id">The reference Purchase Order.</param>
        /// <param name="poNumber">New PO Number</param>
        /// <returns>The new Purchase Order.</returns>
        public DAL.BOM.PurchaseOrder.PurchaseOrder CopyPurchaseOrder(int id, string poNumber)
        {
            var po = GetPO(id);
            var copy = po.Clone(poNumber);
            // Conversion to server time is turned off for the copy, whose date values come from
            // the retrieved order.
            copy.PersisterSettings.ConvertDateTimeToServer = false;

            var vParams = new List<Tuple<string, object>> {
                //needed for PO member copy-down function call
                new Tuple<string, object>("COLSEQVALB4COPY", id)
            }.ToMData();

            // With unlockPurchaseOrder left false, nothing is unlocked, and the clone's lock
            // fields are carried onto the result.
            return PersistPurchaseOrder(copy, vParams);
        }


        /// <summary>
        ///     Gets a purchase order by its id.
        /// </summary>
        /// <param name="id">Purchase order id.</param>
        /// <returns>The corresponding purchase order.</returns>
        public DAL.BOM.PurchaseOrder.PurchaseOrder GetPO(int id)
        {
            var moduleField = GetModuleField<DAL.BOM.PurchaseOrder.PurchaseOrder>(DAL.BOM.PurchaseOrder.PurchaseOrder.Fields.Sequence);
            var conditions = string.Format("\"{0}\" = {1}", moduleField.name, id);
            return DataAccess.RetrieveObject<DAL.BOM.PurchaseOrder.PurchaseOrder>(conditions);
        }
                
        /// <summary>
        /// PoDateClosed holds milliseconds since 1970-01-01 as a string, e.g. 1970-01-02 00:00
        /// gives "86400000". It is an empty string when there is no close date. DateTime.Subtract
        /// ignores Kind, so the value follows the stored clock.
        /// </summary>
        public object GetPOStatusRelatedInfo(int poSeq)
        {
            var purchaseOrder = GetPO(poSeq);

            return new
                                {
                                    PoSequence = purchaseOrder.Sequence,
                                    StatusSeq = purchaseOrder.Seq_Status,
                                    PoState = purchaseOrder.State,
                                    PoDateClosed = purchaseOrder.Date_Closed.HasValue ?
                                        purchaseOrder.Date_Closed.Value.Subtract(new DateTime(1970,1,1,0,0,0,0)).TotalMilliseconds.ToString()
                                        :""
                                };
        }


		/// <summary>
		/// A null persist result is returned as is. Otherwise the object is either unlocked, or it
		/// gets the input's lock fields so callers see the same lock state as before persisting.
		/// </summary>
		private DAL.BOM.PurchaseOrder.PurchaseOrder PersistPurchaseOrder(DAL.BOM.PurchaseOrder.PurchaseOrder po, MData vParams = null, MData vOptions = null, DataObject mergeDataObject = null, bool unlockPurchaseOrder = false)
        {
            var persistedObject = DataAccess.PersistObject(po, vParams, vOptions, mergeDataObject);
            if (persistedObject != null)
            {
                if (unlockPurchaseOrder)
                {
                    DataAccess.UnlockObject(persistedObject);
                }
                else
                {
                    persistedObject.WasLocked = po.WasLocked;
                    persistedObject.WasAlreadyLockedBySelf = po.WasAlreadyLockedBySelf;
                    persistedObject.LockedBy = po.LockedBy;
                }
            }

            return persistedObject;
        }

	}

}
