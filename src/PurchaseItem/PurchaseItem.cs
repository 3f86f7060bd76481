using System.Collections.Generic;
using NAMDATALib;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.PurchaseItem;
using TrackIt.Core.DAL.DataAccess;
using PO = TrackIt.Core.BLL.PurchaseOrder;

namespace TrackIt.Core.BLL.PurchaseItem
{
	/// <summary>
	/// Business component for purchase order line items and for finding their parent order.
	/// </summary>
	public class PurchaseItem : Component
    {
        public PurchaseItem(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        ///     Gets all the line items linked to a Purchase Order.
        /// </summary>
        /// <param name="seq_po">The sequence of the PO.</param>
        /// <param name="context">Context.</param>
        /// <returns>A list of line item.</returns>
        public IList<DAL.BOM.PurchaseItem.PurchaseItem> GetLinkedPurchaseItems(int seq_po, DataAccess.RetrieveContext context = null)
        {
            var moduleFieldPo = GetModuleField<DAL.BOM.PurchaseItem.PurchaseItem>(DAL.BOM.PurchaseItem.PurchaseItem.Fields.Seq_PO);
            var moduleFieldConvert = GetModuleField<DAL.BOM.PurchaseItem.PurchaseItem>(DAL.BOM.PurchaseItem.PurchaseItem.Fields.ConvertToPO);

            // Only items with ConvertToPO = 0 and the given Seq_PO are returned.
            var conditions = string.Format(AndFilterFormat, string.Format("\"{0}\" = {1}", moduleFieldConvert.name, 0), string.Format("\"{0}\" = {1}", moduleFieldPo.name, seq_po));
            return DataAccess.RetrieveObjects<DAL.BOM.PurchaseItem.PurchaseItem>(conditions, context);
        }


        /// <summary>
        ///     Gets a purchase item by its id.
        /// </summary>
        /// <param name="id">Purchase item id.</param>
        /// <returns>The corresponding purchase item.</returns>
        public DAL.BOM.PurchaseItem.PurchaseItem GetPurchaseItemById(int id)
        {
            var moduleField = GetModuleField<DAL.BOM.PurchaseItem.PurchaseItem>(DAL.BOM.PurchaseItem.PurchaseItem.Fields.Sequence);
            var conditions = string.Format("\"{0}\" = {1}", moduleField.name, id);            
            return DataAccess.RetrieveObject<DAL.BOM.PurchaseItem.PurchaseItem>(conditions);
        }

        /// <summary>
        ///     Gets a purchase order by its id.
        /// </summary>
        /// <param name="piSeq">Purchase item id.</param>
        /// <returns>The corresponding purchase order.</returns>
        public DAL.BOM.PurchaseOrder.PurchaseOrder GetParentPurchaseOrder(int piSeq)
        {
            // A temporary PurchaseOrder component is created for this call. The order is fetched
            // before the using block disposes it.
            var pi = GetPurchaseItemById(piSeq);
            using (var purchaseOrder = new PO.PurchaseOrder(ApplicationContext))
            {
                return purchaseOrder.GetPO(pi.Seq_PO);
            }
        }

        /// <summary>
        ///     Gets the sequence of the purchase order.
        /// </summary>
        /// <param name="piSeq">Purchase item id.</param>
        /// <returns>The corresponding purchase order sequence.</returns>
        public int GetParentPurchaseOrderSeq(int piSeq)
        {
            // Returns the parent sequence without loading the order itself.
            var pi = GetPurchaseItemById(piSeq);            
            return pi.Seq_PO;
        }

        public DAL.BOM.PurchaseItem.PurchaseItem PersistPurchaseItem(DAL.BOM.PurchaseItem.PurchaseItem purchaseItem, DataAccess.PersistContext context = null)
        {
            return DataAccess.PersistObject(purchaseItem, context);
        }
    }

}
