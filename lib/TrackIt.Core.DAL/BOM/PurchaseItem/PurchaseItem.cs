using System;

namespace TrackIt.Core.DAL.BOM.PurchaseItem
{
    /// <summary>
    /// A line item of a purchase order (module 923).
    /// </summary>
    [Serializable]
    public class PurchaseItem : BOMObject
    {
        public static class Fields
        {
            public const int Sequence = 1;
            public const int Seq_PO = 2;
            public const int ConvertToPO = 3;
            public const int Description = 4;
            public const int Quantity = 5;
        }

        public static int ModuleSequence => 923;

        [ModuleField(Fields.Sequence)]
        public int Sequence { get; set; }

        /// <summary>
        /// The sequence of the purchase order the item belongs to.
        /// </summary>
        [ModuleField(Fields.Seq_PO)]
        public int Seq_PO { get; set; }

        /// <summary>
        /// Whether the item was converted to a purchase order.
        /// </summary>
        [ModuleField(Fields.ConvertToPO)]
        public bool ConvertToPO { get; set; }

        [ModuleField(Fields.Description)]
        public string Description { get; set; }

        [ModuleField(Fields.Quantity)]
        public int Quantity { get; set; }
    }
}
