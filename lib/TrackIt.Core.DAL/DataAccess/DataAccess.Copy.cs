using System;
using System.Collections.Generic;
using System.Linq;
using NAMDATALib;
using NAMMETADATALib;

namespace TrackIt.Core.DAL.DataAccess
{
    public partial class DataAccess
    {
        /// <summary>
        /// The save parameter that names the record a new record is a copy of.
        /// </summary>
        public const string CopySourceParameter = "COLSEQVALB4COPY";

        /// <summary>
        /// The sequence of the record a save copies, or null.
        /// </summary>
        private static object CopySource(MData vParams)
        {
            return vParams?[CopySourceParameter];
        }

        /// <summary>
        /// For a record saved as a copy (the COLSEQVALB4COPY parameter), copies down the records of
        /// other modules that link to the source record: each copy takes the next sequence of its
        /// table and links to the new record.
        /// </summary>
        private void CopyLinkedRecords(IMModule module, MData vParams, int sequence)
        {
            var source = CopySource(vParams);
            if (source == null)
                return;

            var links = this.context.MetaData.Modules.SelectMany(m => m.Fields).Where(f => f.LinkField != null
                && f.LinkField.Module.Sequence == module.Sequence
                && string.Equals(f.LinkField.name, SequenceColumn, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var link in links)
            {
                var table = Quote(link.Module.TableName);
                var rows = new List<Dictionary<string, object>>();
                Read(this.Db, "SELECT * FROM " + table + " WHERE " + Quote(link.name) + " = ?SOURCE", new Dictionary<string, object> { { "SOURCE", source } }, row =>
                {
                    rows.Add(Enumerable.Range(0, row.FieldCount).ToDictionary(row.GetName, i => row.IsDBNull(i) ? null : row.GetValue(i), StringComparer.OrdinalIgnoreCase));
                    return false;
                });

                foreach (var values in rows)
                {
                    values[SequenceColumn] = Convert.ToInt32(this.Db.ExecuteScalar("SELECT MAX(" + Quote(SequenceColumn) + ") FROM " + table)) + 1;
                    values[link.name] = sequence;
                    this.Db.ExecuteNonQuery("INSERT INTO " + table + " (" + string.Join(", ", values.Keys.Select(Quote)) + ") VALUES ("
                        + string.Join(", ", values.Keys.Select((k, i) => "?C" + i)) + ")", values.Values.Select((v, i) => new { v, i }).ToDictionary(x => "C" + x.i, x => x.v));
                }
            }
        }
    }
}
