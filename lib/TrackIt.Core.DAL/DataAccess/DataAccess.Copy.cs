using System;
using System.Linq;
using NAMDATALib;
using NAMMETADATALib;

namespace TrackIt.Core.DAL.DataAccess
{
    public partial class DataAccess
    {
        /// <summary>
        /// The save parameter naming the record a new record is a copy of.
        /// </summary>
        public const string CopySourceParam = "COLSEQVALB4COPY";

        /// <summary>
        /// Whether the save parameters ask for a copy.
        /// </summary>
        private static bool IsCopy(MData vParams) => vParams != null && vParams.Contains(CopySourceParam);

        /// <summary>
        /// Copies down the children of the record that a new record copies: each row of another
        /// module whose field links to the source record's SEQUENCE is copied to point at the new one.
        /// </summary>
        private void CopyChildren(IMModule module, MData vParams, int sequence)
        {
            if (!IsCopy(vParams))
                return;
            int source = Convert.ToInt32((object)vParams[CopySourceParam]);
            foreach (var child in this.context.MetaData.Modules.Where(m => m.Sequence != module.Sequence))
            {
                foreach (var link in child.Fields.Where(f => !f.IsVirtual && f.LinkField?.Module.Sequence == module.Sequence
                    && string.Equals(f.LinkField.name, SequenceColumn, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    var next = this.NextSequence(Quote(child.TableName));
                    foreach (var row in this.RetrieveObjects(child.Sequence, null, string.Format(FilterFormat, link.name, source)))
                    {
                        row[SequenceColumn] = next++;
                        row[link.name] = sequence;
                        this.InsertRow(Quote(child.TableName), row);
                    }
                }
            }
        }
    }
}
