using System;

namespace TrackIt.Core.DAL.BOM.PurchaseOrder
{
    /// <summary>
    /// A purchase order (module 922); its line items are purchase items linked to its sequence.
    /// </summary>
    [Serializable]
    public class PurchaseOrder : BOMObject
    {
        public static class Fields
        {
            public const int Sequence = 1;
            public const int PONumber = 2;
            public const int Seq_Status = 3;
            public const int State = 4;
            public const int Date_Closed = 5;
            public const int BillTo = 6;
        }

        public static int ModuleSequence => 922;

        [ModuleField(Fields.Sequence)]
        public int Sequence { get; set; }

        [ModuleField(Fields.PONumber)]
        public string PONumber { get; set; }

        [ModuleField(Fields.Seq_Status)]
        public int? Seq_Status { get; set; }

        [ModuleField(Fields.State)]
        public string State { get; set; }

        [ModuleField(Fields.Date_Closed)]
        public DateTime? Date_Closed { get; set; }

        /// <summary>
        /// The billing address.
        /// </summary>
        [ModuleField(Fields.BillTo)]
        public string BillTo { get; set; }

        /// <summary>
        /// A copy of the order under a new number, not saved yet.
        /// </summary>
        public PurchaseOrder Clone(string poNumber)
        {
            var copy = BOMObjectExtensions.Clone(this);
            copy.Id = 0;
            copy.Sequence = 0;
            copy.PONumber = poNumber;
            return copy;
        }
    }
}
