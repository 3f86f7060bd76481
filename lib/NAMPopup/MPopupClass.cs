using System.Collections.Generic;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;

namespace NAMPopup
{
    /// <summary>
    /// Popup definitions of module fields: rows of NAMSYSPOPUPS (MODULESEQ, FIELDSEQ, VIEWSEQ,
    /// VIEWFIELDSEQ, DISPLAYNAME, COLUMNMAPPINGS).
    /// </summary>
    public class MPopupClass
    {
        /// <summary>
        /// The popup of the module's field: the module it lists (view), the view's field whose
        /// value is picked, its title and its "field=viewField" column mappings. The values are
        /// left as they are when the field has no popup.
        /// </summary>
        public void GetPopUpDetails(MerlinConnection connection, string moduleSequence, string fieldSequence,
            ref object viewFieldSequence, ref object viewSequence, ref object viewDisplayableName, ref object columnMappings)
        {
            using (var db = new DBManager(connection.ConnectionString))
            using (var reader = db.ExecuteReader("SELECT VIEWSEQ, VIEWFIELDSEQ, DISPLAYNAME, COLUMNMAPPINGS FROM NAMSYSPOPUPS WHERE MODULESEQ = ?MODULESEQ AND FIELDSEQ = ?FIELDSEQ",
                new Dictionary<string, object> { { "MODULESEQ", int.Parse(moduleSequence) }, { "FIELDSEQ", int.Parse(fieldSequence) } }))
            {
                if (!reader.Read())
                    return;
                viewSequence = reader.GetValue(0).ToString();
                viewFieldSequence = reader.GetValue(1).ToString();
                viewDisplayableName = reader.GetValue(2).ToString();
                columnMappings = reader.GetValue(3).ToString();
            }
        }
    }
}
