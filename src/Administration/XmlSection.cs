namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    ///     Xml file section type.
    /// </summary>
    internal sealed class XmlSection
    {
        #region Static Fields

        /// <summary>
        ///     Directory service section.
        /// </summary>
        public static readonly XmlSection DirectoryLocation = new XmlSection(DIRECTORYLOCATION);

        /// <summary>
        ///     Location list section.
        /// </summary>
        public static readonly XmlSection LocationList = new XmlSection(LOCATIONLIST);

        /// <summary>
        ///     RequestorFields section.
        /// </summary>
        public static readonly XmlSection RequestorFields = new XmlSection(REQUESTORFIELDS);

        /// <summary>
        ///     TechnicianFields section.
        /// </summary>
        public static readonly XmlSection TechnicianFields = new XmlSection(TECHNICIANFIELDS);

        /// <summary>
        ///     TechnicianImportItems section.
        /// </summary>
        public static readonly XmlSection TechnicianImportItems = new XmlSection(TECHNICIANIMPORTITEMS);

        /// <summary>
        ///     RequestorImportItems section.
        /// </summary>
        public static readonly XmlSection RequestorImportItems = new XmlSection(REQUESTORIMPORTITEMS);

        /// <summary>
        ///     ImportSettings section.
        /// </summary>
        public static readonly XmlSection ImportSettings = new XmlSection(IMPORTSETTINGS);

        #endregion

        #region Fields

        /// <summary>
        ///     Name of section.
        /// </summary>
        private readonly string name;

        #endregion

        #region Constructors

        /// <summary>
        ///     Creates XmlSection instance representing Xml file section
        /// </summary>
        /// <param name="name">Section name</param>
        private XmlSection(string name)
        {
            // The static instances above take constant names, which are compile-time values, so
            // declaring them before the constants is safe. The name is stored as given, with no
            // null or empty check and with its casing kept.
            this.name = name;
        }

        #endregion

        #region Public Interface

        /// <summary>
        ///     Directory service section name.
        /// </summary>
        public const string DIRECTORYLOCATION = "DirectoryLocation";

        /// <summary>
        ///     Location list section name.
        /// </summary>
        public const string LOCATIONLIST = "locationList";

        /// <summary>
        ///     Location section name.
        /// </summary>
        public const string LOCATION = "location";

        /// <summary>
        ///     Last run.
        /// </summary>
        public const string LASTRUN = "lastRun";
        
        /// <summary>
        ///     Info if running.
        /// </summary>
        public const string ISRUNNING = "isRunning";

        /// <summary>
        ///     Last result.
        /// </summary>
        public const string LASTRESULT = "lastResult";

        /// <summary>
        ///     Username.
        /// </summary>
        public const string USERNAME = "username";

        /// <summary>
        ///     Password.
        /// </summary>
        public const string PASSWORD = "password";

        /// <summary>
        ///     Requestor fileds section name
        /// </summary>
        public const string REQUESTORFIELDS = "RequestorFields";

        /// <summary>
        ///     Tech fileds section name
        /// </summary>
        public const string TECHNICIANFIELDS = "TechnicianFields";

        /// <summary>
        ///     Tech import items section
        /// </summary>
        public const string TECHNICIANIMPORTITEMS = "TechnicianImportItems";

        /// <summary>
        ///     Req import items section
        /// </summary>
        public const string REQUESTORIMPORTITEMS = "RequestorImportItems";

        /// <summary>
        ///     Import schedule settings section name
        /// </summary>
        public const string IMPORTSETTINGS = "ImportSettings";

        /// <summary>
        ///     Location section name.
        /// </summary>
        public const string LOCATIONSECTION = "location_";

        #endregion

        #region Overridden Methods

        /// <summary>
        ///     Returns section name.
        /// </summary>
        /// <returns>Section name</returns>
        public override string ToString()
        {
            // The name is reachable only through this method, so callers must use ToString to get
            // the section's text.
            return name;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Each call builds a new instance even for a name that already has a static field. Equals
        /// is not overridden, so two sections with the same name are unequal by reference; compare
        /// them by ToString.
        /// </summary>
        public static XmlSection CreateNewXmlSection(string sectionName)
        {
            return new XmlSection(sectionName);
        }
        #endregion
    }
}
