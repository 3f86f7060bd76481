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
                    var max = this.Db.ExecuteScalar("SELECT MAX(" + Quote(SequenceColumn) + ") FROM " + Quote(child.TableName));
                    var next = max == null ? 0 : Convert.ToInt32(max);
                    foreach (var row in this.RetrieveObjects(child.Sequence, null, string.Format(FilterFormat, link.name, source)))
                    {
                        row[SequenceColumn] = ++next;
                        row[link.name] = sequence;
                        var names = row.Keys.ToList();
                        this.Db.ExecuteNonQuery(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(child.TableName),
                            string.Join(", ", names.Select(Quote)), string.Join(", ", names.Select((n, i) => "?P" + i))),
                            names.Select((n, i) => new { n, i }).ToDictionary(x => "P" + x.i, x => row[x.n]));
                    }
                }
            }
        }
    }
}
