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
    /// The kinds of message that are translated (NAMSYSTRANSLATIONS.MSGTYPE).
    /// </summary>
    public enum enumResourceType
    {
        enumUIMessage = 1,
        enumErrorMessage = 2,
        enumTransactionName = 3
    }

    /// <summary>
    /// Resource strings by id and store, read from NAMSYSRESOURCES (ID, TYPE, TEXT); the UI
    /// messages translated into the user's language (NAMSYSTRANSLATIONS of the language of that
    /// NAME) replace the SQL texts of the same id.
    /// </summary>
    public class ResManager
    {
        private Dictionary<Tuple<int, int>, string> strings = new Dictionary<Tuple<int, int>, string>();
        private readonly string connectionString;
        private readonly string language;

        public ResManager()
        {
        }

        public ResManager(string connectionString, string language = null)
        {
            this.connectionString = connectionString;
            this.language = language;
            this.Load();
        }

        /// <summary>
        /// Reads the strings again (a translation was saved).
        /// </summary>
        public void Load()
        {
            var loaded = new Dictionary<Tuple<int, int>, string>();
            using (var db = new DBManager(this.connectionString))
            {
                using (var reader = db.ExecuteReader("SELECT ID, TYPE, TEXT FROM NAMSYSRESOURCES"))
                {
                    while (reader.Read())
                        loaded[Tuple.Create(Convert.ToInt32(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)))] = Convert.ToString(reader.GetValue(2));
                }

                using (var reader = db.ExecuteReader("SELECT T.MSGID, T.TEXT FROM NAMSYSTRANSLATIONS T JOIN NAMSYSLANGUAGES L ON L.SEQUENCE = T.LANGID WHERE L.NAME = ?NAME AND T.MSGTYPE = ?MSGTYPE",
                    new Dictionary<string, object> { { "NAME", this.language }, { "MSGTYPE", (int)enumResourceType.enumUIMessage } }))
                {
                    while (reader.Read())
                        loaded[Tuple.Create(Convert.ToInt32(reader.GetValue(0)), (int)MsgDataType.SQLText)] = Convert.ToString(reader.GetValue(1));
                }
            }
            this.strings = loaded;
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
