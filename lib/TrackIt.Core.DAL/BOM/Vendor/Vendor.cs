using System;

namespace TrackIt.Core.DAL.BOM.Vendor
{
    /// <summary>
    /// A vendor (module 704): the company an asset was bought from or is supported by.
    /// </summary>
    [Serializable]
    public class Vendor : BOMObject
    {
        public static int ModuleSequence => 704;

        [ModuleField(1)]
        public int Sequence { get; set; }

        [ModuleField(2)]
        public string CompanyName { get; set; }

        [ModuleField(3)]
        public int Seq_Group { get; set; }
    }
}
