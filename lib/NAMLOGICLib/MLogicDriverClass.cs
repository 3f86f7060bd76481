using System;
using System.Linq;
using System.Text.RegularExpressions;
using NAMDATALib;
using NAMMETADATALib;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace NAMLOGICLib
{
    /// <summary>
    /// Reads and deletes records of a module, the module's table and fields taken from the
    /// metadata.
    /// </summary>
    public partial interface IMLogicDriver
    {
        /// <summary>
        /// Adds to records one MData per record of the module matching the filter (SQL text
        /// appended after WHERE, where "[Label]" names the field of that display name, alone or
        /// after its module's as in "[Department Name]"; null for all), holding each stored
        /// field's value (DBNull when empty) under the field's sequence. The other arguments are
        /// not used.
        /// </summary>
        void Fetch(MerlinConnection connection, IMData records, IMModule module, object fields, string filter, object orderBy, object options);

        /// <summary>
        /// Deletes the module's records of the sequences given (comma-separated). The other
        /// arguments are not used.
        /// </summary>
        void Delete(MerlinConnection connection, IMModule module, string sequences, object vParams, object vOptions, object reserved1, object reserved2);
    }

    public partial class MLogicDriverClass : IMLogicDriver
    {
        public void Fetch(MerlinConnection connection, IMData records, IMModule module, object fields, string filter, object orderBy, object options)
        {
            var stored = module.Fields.Where(f => !f.IsVirtual).ToList();
            if (!string.IsNullOrWhiteSpace(filter))
                filter = Regex.Replace(filter, @"\[([^\]]+)\]", m => module.Fields.Where(f => string.Equals(f.DisplayName, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(module.DisplayName + " " + f.DisplayName, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    .Select(f => "\"" + f.name + "\"").FirstOrDefault() ?? m.Value);
            var sql = "SELECT " + string.Join(", ", stored.Select(f => "\"" + f.name + "\"")) + " FROM \"" + module.TableName + "\""
                + (string.IsNullOrWhiteSpace(filter) ? "" : " WHERE " + filter);
            using (var db = new DBManager(connection.ConnectionString))
            using (var reader = db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    var record = new MData();
                    for (var i = 0; i < stored.Count; i++)
                        record.Add(reader.GetValue(i), stored[i].Sequence.ToString());
                    records.Add(record);
                }
            }
        }

        public void Delete(MerlinConnection connection, IMModule module, string sequences, object vParams, object vOptions, object reserved1, object reserved2)
        {
            var ids = sequences.Split(',').Select(s => int.Parse(s.Trim()));
            using (var db = new DBManager(connection.ConnectionString))
                db.ExecuteNonQuery("DELETE FROM \"" + module.TableName + "\" WHERE \"SEQUENCE\" IN (" + string.Join(", ", ids) + ")");
        }
    }
}
