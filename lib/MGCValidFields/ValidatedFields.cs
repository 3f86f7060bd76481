using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SDE.Data;

namespace MGCValidFields
{
    /// <summary>
    /// The value lists of validated fields, rows of SMDATAMAP: TBLSEQ the module sequence, COLSEQ
    /// the field's sequence, SMTYPE the field's type with its list (an enumerated field's is
    /// E{1=Open;2=Closed}) and SMDEFAULTS its default. An enumerated field's records hold the keys
    /// of its list.
    /// </summary>
    public class ValidatedFields
    {
        private string connectionString;

        /// <summary>
        /// Names the database, by its DSN, and the account that reaches it.
        /// </summary>
        public void Init(string dsn, string sysUser, string sysPassword, SDEDBType dbType)
        {
            this.connectionString = DataSourceNames.GetConnectionString(dsn, sysUser, sysPassword);
        }

        /// <summary>
        /// The field's type and default in a Hashtable (keys SMTYPE and SMDEFAULTS), or null when
        /// the field has no list.
        /// </summary>
        public object GetFieldValues(string moduleSequence, string fieldSequence)
        {
            using (var db = new DBManager(this.connectionString))
            using (var reader = db.ExecuteReader("SELECT SMTYPE, SMDEFAULTS FROM SMDATAMAP WHERE TBLSEQ = ?TBLSEQ AND COLSEQ = ?COLSEQ", Key(moduleSequence, fieldSequence)))
            {
                return reader.Read()
                    ? new Hashtable { { "SMTYPE", Convert.ToString(reader.GetValue(0)) }, { "SMDEFAULTS", Convert.ToString(reader.GetValue(1)) } }
                    : null;
            }
        }

        /// <summary>
        /// Saves the field's list and default. With a replace value, the module's records whose
        /// value is no key of the new list get the replace value.
        /// </summary>
        public void SaveField(string moduleSequence, string fieldSequence, string valueList, string defaultValue, string replaceValue = null)
        {
            var row = Key(moduleSequence, fieldSequence);
            row["SMTYPE"] = valueList;
            row["SMDEFAULTS"] = defaultValue;
            using (var db = new DBManager(this.connectionString))
            {
                if (db.ExecuteNonQuery("UPDATE SMDATAMAP SET SMTYPE = ?SMTYPE, SMDEFAULTS = ?SMDEFAULTS WHERE TBLSEQ = ?TBLSEQ AND COLSEQ = ?COLSEQ", row) == 0)
                    db.ExecuteNonQuery("INSERT INTO SMDATAMAP (TBLSEQ, COLSEQ, SMTYPE, SMDEFAULTS) VALUES (?TBLSEQ, ?COLSEQ, ?SMTYPE, ?SMDEFAULTS)", row);

                var list = Regex.Match(valueList ?? string.Empty, @"^E\{(.*)\}$");
                if (string.IsNullOrEmpty(replaceValue) || !list.Success)
                    return;

                var column = Column(db, moduleSequence, fieldSequence);
                var parameters = new Dictionary<string, object> { { "REPLACE", replaceValue } };
                var keys = list.Groups[1].Value.Split(';').Select((entry, i) =>
                {
                    parameters["K" + i] = entry.Split('=')[0].Trim();
                    return "?K" + i;
                }).ToList();
                db.ExecuteNonQuery(string.Format("UPDATE {0} SET {1} = ?REPLACE WHERE {1} IS NOT NULL AND {1} NOT IN ({2})",
                    column.Item1, column.Item2, string.Join(", ", keys)), parameters);
            }
        }

        /// <summary>
        /// How many of the module's records hold the value in the field.
        /// </summary>
        public int CheckFieldUsage(string moduleSequence, string fieldSequence, string lookup)
        {
            using (var db = new DBManager(this.connectionString))
            {
                var column = Column(db, moduleSequence, fieldSequence);
                return Convert.ToInt32(db.ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0} WHERE {1} = ?VALUE", column.Item1, column.Item2),
                    new Dictionary<string, object> { { "VALUE", lookup } }));
            }
        }

        private static Dictionary<string, object> Key(string moduleSequence, string fieldSequence)
        {
            return new Dictionary<string, object> { { "TBLSEQ", Convert.ToInt32(moduleSequence) }, { "COLSEQ", Convert.ToInt32(fieldSequence) } };
        }

        /// <summary>
        /// The module's table and the field's column, quoted, from the metadata tables.
        /// </summary>
        private static Tuple<string, string> Column(DBManager db, string moduleSequence, string fieldSequence)
        {
            using (var reader = db.ExecuteReader("SELECT m.TABLENAME, f.NAME FROM NAMSYSMODULES m JOIN NAMSYSFIELDS f ON f.MODULESEQ = m.SEQUENCE WHERE m.SEQUENCE = ?TBLSEQ AND f.SEQUENCE = ?COLSEQ",
                Key(moduleSequence, fieldSequence)))
            {
                if (!reader.Read())
                    throw new ArgumentException(string.Format("No field {1} in module {0}.", moduleSequence, fieldSequence));
                return Tuple.Create("\"" + reader.GetString(0) + "\"", "\"" + reader.GetString(1) + "\"");
            }
        }
    }
}
