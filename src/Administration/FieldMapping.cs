namespace TrackIt.Core.BLL.Administration
{
    using System.Net;

    /// <summary>
    /// Class for GetFieldMapping responce
    /// </summary>
    public class FieldMapping
    {
        /// <summary>
        /// Field sequence
        /// </summary>
        private int _fieldSeq;
        /// <summary>
        /// External field name
       /// </summary>
        private string _externalName;

        public string ExternalName
        {
            get
            {
                return _externalName;
            }

            set
            {
                // Non-empty values are HTML-decoded on every set, so "R&amp;D" is stored as "R&D".
                // Setting the stored value again decodes it a second time. Null and empty are kept
                // unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    _externalName = WebUtility.HtmlDecode(value);
                }
                else
                {
                    _externalName = value;
                }
            }
        }

        public int FieldSeq
        {
            get
            {
                return _fieldSeq;
            }
            set
            {
                _fieldSeq = value;
            }
        }

        public FieldMapping(string externalName, int fieldSeq)
        {
            FieldSeq = fieldSeq;
            ExternalName = externalName;            
        }

        /// <summary>
        /// ExternalName stays null and FieldSeq stays 0 until set.
        /// </summary>
        public FieldMapping()
        {
           
        }

    }
}
