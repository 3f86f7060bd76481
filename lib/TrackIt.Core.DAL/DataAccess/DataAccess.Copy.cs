using System;
using System.Linq;
using NAMDATALib;
using NAMMETADATALib;

namespace TrackIt.Core.DAL.DataAccess
{
    public partial class DataAccess
    {
        /// <summary>
        /// The save parameter naming the record a new record is a copy of: the value of its
        /// sequence column before the copy.
        /// </summary>
        public const string CopySourceParam = "COLSEQVALB4COPY";

        /// <summary>
        /// Copies down the members of the record a new record copies (CopySourceParam): each
        /// record of another module whose field links to the source's sequence is saved again as
        /// a new record linked to the copy.
        /// </summary>
        private void CopyMembers(IMModule module, MData vParams, int copy)
        {
            if (vParams == null || !vParams.Contains(CopySourceParam))
                return;

            var source = Convert.ToInt32((object)vParams[CopySourceParam]);
            foreach (var member in this.context.MetaData.Modules)
            {
                foreach (var link in member.Fields.Where(f => !f.IsVirtual && f.LinkField != null && f.LinkField.Module.Sequence == module.Sequence
                    && string.Equals(f.LinkField.name, SequenceColumn, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    foreach (var record in this.RetrieveObjects(member.Sequence, null, string.Format(FilterFormat, link.name, source)))
                    {
                        var max = this.Db.ExecuteScalar("SELECT MAX(" + Quote(SequenceColumn) + ") FROM " + Quote(member.TableName));
                        record[SequenceColumn] = (max == null ? 0 : Convert.ToInt32(max)) + 1;
                        record[link.name] = copy;
                        var names = record.Keys.ToList();
                        this.Db.ExecuteNonQuery(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(member.TableName),
                            string.Join(", ", names.Select(Quote)), string.Join(", ", names.Select((n, i) => "?P" + i))),
                            names.Select((n, i) => new { n, i }).ToDictionary(x => "P" + x.i, x => record[x.n]));
                    }
                }
            }
        }
    }
}
