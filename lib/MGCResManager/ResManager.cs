using System;
using System.Collections.Generic;
using SDE.Data;

namespace MGCResManager
{
    /// <summary>
    /// The stores a resource string is kept in.
    /// </summary>
    public enum MsgDataType
    {
        SQLText = 0,
        RESXT = 1,
        RESID = 2,
        MSG_US_STANDARD = 3
    }

    /// <summary>
    /// Resource strings by id and store, read from NAMSYSRESOURCES (ID, TYPE, TEXT).
    /// </summary>
    public class ResManager
    {
        private readonly Dictionary<Tuple<int, int>, string> strings = new Dictionary<Tuple<int, int>, string>();

        public ResManager()
        {
        }

        public ResManager(string connectionString)
        {
            using (var db = new DBManager(connectionString))
            using (var reader = db.ExecuteReader("SELECT ID, TYPE, TEXT FROM NAMSYSRESOURCES"))
            {
                while (reader.Read())
                    this.strings[Tuple.Create(Convert.ToInt32(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)))] = Convert.ToString(reader.GetValue(2));
            }
        }

        /// <summary>
        /// The string of that id in that store, or "" when there is none.
        /// </summary>
        public string GetLocalizedString(int id, MsgDataType type = MsgDataType.SQLText)
        {
            return this.strings.TryGetValue(Tuple.Create(id, (int)type), out var text) ? text : "";
        }
    }
}
