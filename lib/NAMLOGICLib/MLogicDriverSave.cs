using System;
using System.Collections.Generic;
using System.Linq;
using NAMDATALib;
using NAMMETADATALib;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace NAMLOGICLib
{
    public partial interface IMLogicDriver
    {
        /// <summary>
        /// Saves one record of the module from its values named by field sequence, as Fetch gives
        /// them: with no SEQUENCE (field 1), or 0, it is added with the next sequence; else the
        /// record of that sequence gets the fields given. Returns the record's sequence. The other
        /// arguments are not used.
        /// </summary>
        int Save(MerlinConnection connection, IMData record, IMModule module, object vParams, object vOptions);
    }

    public partial class MLogicDriverClass
    {
        public int Save(MerlinConnection connection, IMData record, IMModule module, object vParams, object vOptions)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> item in record)
            {
                var field = int.TryParse(item.Key, out var sequence) ? module.Fields.GetFieldBySequence(sequence) : null;
                if (field != null && !field.IsVirtual)
                    values[field.name] = item.Value ?? DBNull.Value;
            }

            values.TryGetValue("SEQUENCE", out var key);
            values.Remove("SEQUENCE");
            var names = values.Keys.ToList();
            var parameters = names.Select((n, i) => new { n, i }).ToDictionary(x => "P" + x.i, x => values[x.n]);
            var table = "\"" + module.TableName + "\"";
            using (var db = new DBManager(connection.ConnectionString))
            {
                var recordSequence = key == null || key is DBNull ? 0 : Convert.ToInt32(key);
                if (recordSequence == 0)
                {
                    recordSequence = Convert.ToInt32(db.ExecuteScalar("SELECT COALESCE(MAX(\"SEQUENCE\"), 0) + 1 FROM " + table));
                    parameters["SEQ"] = recordSequence;
                    db.ExecuteNonQuery(string.Format("INSERT INTO {0} (\"SEQUENCE\"{1}) VALUES (?SEQ{2})", table,
                        string.Concat(names.Select(n => ", \"" + n + "\"")), string.Concat(names.Select((n, i) => ", ?P" + i))), parameters);
                }
                else if (names.Count > 0)
                {
                    parameters["SEQ"] = recordSequence;
                    db.ExecuteNonQuery(string.Format("UPDATE {0} SET {1} WHERE \"SEQUENCE\" = ?SEQ", table,
                        string.Join(", ", names.Select((n, i) => "\"" + n + "\" = ?P" + i))), parameters);
                }
                return recordSequence;
            }
        }
    }
}
