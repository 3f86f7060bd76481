/*
 * Holds one entry of a license selection list: name, license type, class and display names, ids, a
 * leaf flag and a full path. Three of the setters turn HTML-encoded text into plain text as it is
 * assigned, while the others keep input as given.
 */
namespace TrackIt.Core.BLL.Administration
{
    using System.Net;

    /// <summary>
    /// Class for GetSelectionLicenses responce
    /// </summary>
    public class SelectionLicense
    {
        /// <summary>
        /// Item text
        /// </summary>
        private string _name;
        /// <summary>
        /// TYpe of license
        /// </summary>
        private string _licenseType;
        /// <summary>
        /// Parent id
        /// </summary>
        private string _parentId;
        /// <summary>
        /// Class name
        /// </summary>
        private string _className;
        /// <summary>
        /// Display name
        /// </summary>
        private string _displayName;
        /// <summary>
        /// Leaf
        /// </summary>
        private bool _leaf;
        /// <summary>
        /// Full path
        /// </summary>
        private string _fullPath;

        public string LicenseType
        {
            get
            {
                return _licenseType;
            }

            set
            {
                _licenseType = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            // Name, ClassName and FullPath HTML-decode non-empty values, so "a&amp;b" becomes
            // "a&b". LicenseType, DisplayName, ParentId and itemId are stored exactly as given.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _name = WebUtility.HtmlDecode(value);
                }
                else
                {
                    _name = value;
                }                
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Neither constructor sets itemId, so it stays null until assigned.
        /// </summary>
        public string itemId{ get; set; }

        public string ParentId
        {
            get
            {
                return _parentId;
            }

            set
            {
                _parentId = value;
            }
        }

        public string ClassName
        {
            get
            {
                return _className;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _className = WebUtility.HtmlDecode(value);
                }
                else
                {
                    _className = value;
                }                
            }
        }

        /// <summary>
        /// Defaults to false; neither constructor sets it.
        /// </summary>
        public bool leaf{ get;  set; }

        /// <summary>
        /// Decoding runs on every assignment, so "&amp;amp;amp;" becomes "&amp;amp;" after one set
        /// and "&amp;" if that result is assigned again.
        /// </summary>
        public string FullPath
        {
            get
            {
                return _fullPath;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _fullPath = WebUtility.HtmlDecode(value);
                }
                else
                {
                    _fullPath = value;
                }                
            }
        }

        /// <summary>
        /// className and fullPath default to "", which the setters store unchanged, so they are
        /// empty rather than null here, unlike DisplayName, ParentId and itemId. The order of the
        /// assignments does not matter because no setter reads another property.
        /// </summary>
        public SelectionLicense(string name, string licenseType, string className = "", string fullPath = "")
        {
            Name = name;
            LicenseType = licenseType;
            ClassName = className;
            FullPath = fullPath;
        }

        /// <summary>
        /// Leaves every string null and leaf false.
        /// </summary>
        public SelectionLicense()
        {           
        }

    }
}
