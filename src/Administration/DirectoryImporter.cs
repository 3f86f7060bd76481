/*
 * Imports Active Directory users into the technician and requestor modules, driven by an XML
 * configuration stored in a system property. The constructor loads that XML, converts the older
 * single-location layout when it finds one, and fills the connection, field-mapping and
 * import-item state for the selected location. ExecuteDirectoryImporter walks each enabled
 * location in turn: GetPropertyValues and CreateAttributes load its settings, deleted directory
 * users are handled, FetchData builds a DataTable of mapped values through BuildUserDataRow and
 * BuildDataRow, and SaveData stores each row. Success, failure and skip lists gathered in
 * StringBuilders become a text report in GenerateImportLog. The other public methods read or write
 * configuration sections and browse the directory tree so import items can be chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Data;
using System.Reflection;
using System.Linq;
using System.Dynamic;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Principal;
using NAMDATALib;
using NAMLOGICLib;
using NAMMETADATALib;
using NAMWORKLib;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.BLL.Administration.ActiveDirectory;
using TrackIt.Core.DAL.BOM.Administration;
using TrackIt.Core.DAL.BOM.Application;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common.Logging;
using System.DirectoryServices.Protocols;
using System.Xml;
using TrackIt.Core.DAL.DirectoryImporter;

namespace TrackIt.Core.BLL.Administration
{
    public partial class DirectoryImporter : Component
    {
        #region Directory Import Service var

        /// <summary>
        /// The first constant names the system property read as the default XML and passed to Init
        /// beside the saved one; the second names the saved configuration that every save method in
        /// this class overwrites.
        /// </summary>
        private const string DIRECTORY_SERVICE_DEFAULT_XML = "DirectoryImporterDefault";
        private const string DIRECTORY_SERVICE_XML = "DirectoryImporter";

        /// <summary>
        /// DataTable columns are named by field sequence written as text, so these constants pick
        /// the license and SID columns that FetchData adds and BuildDataRow fills for each import
        /// type.
        /// </summary>
        private const string TECHNICIANLICENSEFIELD = "44"; // ld_alloc_seq
        private const string REQUESTORLICENSEFIELD = "82"; // rq_alloc_seq
        private const string TECHNICIANSIDCOLUMN = "48"; //rs_ad_obj_sid
        private const string REQUESTORSIDCOLUMN = "88"; // rq_ad_obj_sid
        private const string REQUESTORACCESSLEVEL = "81"; // rql_access_level
        /// <summary>
        /// Field name placed in the filter built by GetRecordsBySid.
        /// </summary>
        private const string DIRECTORY_SID_FIELD = "[Active Directory SID]";
        private const string INACTIVE_FIELD = "[InActive]";

        /// <summary>
        /// Attribute names of the import-item elements that ProcessXmlForUpgrade reads and rewrites
        /// in place.
        /// </summary>
        private const string ItemPathAttributeName = "itemPath";
        private const string ItemNameAttributeName = "itemName";
        private const string ObjectClassAttributeName = "objectClass";
        private const string FullPathAttributeName = "fullPath";

        /// <summary>
        /// Result table shared by FetchData, which replaces it on every call, and BuildDataRow,
        /// which adds rows to it; BuildDataRow therefore only works while a FetchData call has set
        /// up the columns.
        /// </summary>
        private DataTable dt;

        /// <summary>
        /// DefaultValue attributes only describe a default to designers and serializers and assign
        /// nothing, so these properties hold their initializers or type defaults until the
        /// configuration is read.
        /// </summary>
        [DefaultValue("")]
        public string ImporterConfig { get; set; }
        
        [DefaultValue("")]
        public string Username { get; set; } = "";
        
        [DefaultValue("")]
        public string Password { get; set; } = "";
        
        [DefaultValue("")]
        public string ServerNameOrIp { get; set; } = "";

        [DefaultValue("")]
        public string LastRun { get; set; }

        [DefaultValue("")]
        public bool LastResult { get; set; }
        
        [DefaultValue("")]
        public bool IsRunning { get; set; }

        [DefaultValue("")]
        public string UserObjectClass { get; set; }

        [DefaultValue(0)]
        public int GroupSequence { get; set; }

        [DefaultValue(false)]
        public bool UseAnonymousAuthentication { get; set; }

        /// <summary>
        /// Starts false despite the attribute; GetPropertyValues sets it from the
        /// deleteUsersNotFoundInAD node, and a missing or unparsable node leaves it false. When
        /// false, GetRecordsBySid matches only records whose [InActive] is 0.
        /// </summary>
        [DefaultValue(true)]
        public bool DeleteUsersNotFoundInAD { get; set; }

        /// <summary>
        /// After the constructor runs this holds the encoded section name, location_ followed by
        /// the server, rather than the bare value passed in.
        /// </summary>
        public string SelectedDomain { get; set; }

        private Dictionary<string, DirectoryImporter.ImportType> InActivatedUsersFormTrackIt { get; set; }

        /// <summary>
        /// Section name of each configured location mapped to whether ExecuteDirectoryImporter
        /// imports it; only entries whose value is true are run.
        /// </summary>
        private Dictionary<string, bool> _activeDirectoryLocationList = new Dictionary<string, bool>();

        /// <summary>
        /// The entry of _activeDirectoryLocationList that matched SelectedDomain. It stays the
        /// default pair, with a null key, when nothing matched, and SetFields and
        /// SetGroupAndLicensing write into the section named by its key.
        /// </summary>
        private KeyValuePair<string, bool> _selectedValidADLocation;

        /// <summary>
        /// _configValues holds the node values of the location section last loaded by
        /// GetPropertyValues; _importSettingsValue holds the ImportSettings section with lastRun,
        /// lastResult and isRunning.
        /// </summary>
        private Dictionary<string, DataValue> _configValues = new Dictionary<string, DataValue>();
        private Dictionary<string, DataValue> _importSettingsValue = new Dictionary<string, DataValue>();

        /// <summary>
        /// Represents a group of fields to which technician attribute values are mapped.
        /// </summary>
        List<DataValue> technicianFields = new List<DataValue>();

        /// <summary>
        /// Represents a group of fields to which requestor attribute values are mapped.
        /// </summary>
        List<DataValue> requestorFields = new List<DataValue>();

        /// <summary>
        /// Collection of Active Directory items to fetch technician details.
        /// </summary>
        Dictionary<string, DataValue> technicianImportItems = new Dictionary<string, DataValue>();

        /// <summary>
        /// Collection of Active Directory items to fetch Requestor details.
        /// </summary>
        Dictionary<string, DataValue> requestorImportItems = new Dictionary<string, DataValue>();

        /// <summary>
        /// Modules from metadata dll.
        /// </summary>
        public IMModules Modules { get; set; }

        /// <summary>
        /// Returns list of import details.
        /// </summary>
        public Dictionary<string, bool> ActiveDirectoryLocationList
        {
            get { return _activeDirectoryLocationList; }
        }

        /// <summary>
        /// Each line appended to these lists counts as one record in GenerateImportLog, which
        /// clears them after writing each location's report.
        /// </summary>
        private StringBuilder technicianSuccessImport = new StringBuilder();
        private StringBuilder technicianFailedImport = new StringBuilder();
        private StringBuilder technicianSkippedImport = new StringBuilder();

        private StringBuilder requestorSuccessImport = new StringBuilder();
        private StringBuilder requestorFailedImport = new StringBuilder();
        private StringBuilder requestorSkippedImport = new StringBuilder();

        /// <summary>
        /// Report text for all locations; it is only appended to in this class, so each location's
        /// section follows those of earlier locations.
        /// </summary>
        private StringBuilder directoryImportLog = new StringBuilder();

        /// <summary>
        /// Becomes false when a connection test fails; the per-location ExecuteDirectoryImporter
        /// turns it into result code 1.
        /// </summary>
        bool importSuccess = true;
        /// <summary>
        /// Pairs of field sequence and external-name mapping, built by CreateAttributes from fields
        /// that have a mapping; BuildDataRow fills the column named by each key.
        /// </summary>
        private List<KeyValuePair<string, string>> technicianAttributes = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> requestorAttributes = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Paths of the groups whose members one fetch has read, so groups nested in each other
        /// are read once.
        /// </summary>
        private HashSet<string> visitedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        /// <summary>
        /// Loads the saved XML and, for a non-empty selectedDomain, stores the encoded section
        /// name: ad:389 becomes location_ad_x003A_389 because XmlConvert.EncodeLocalName escapes
        /// the colon, while a value that already contains location_ is kept as given.
        /// </summary>
        public DirectoryImporter(ApplicationContext applicationContext, string selectedDomain = "", bool loadDefaultXml = false, bool refreshSysProp = false) : base(applicationContext)
        {
            // Refreshing first makes the GetSysProp reads below see the latest stored system
            // properties.
            if (refreshSysProp)
            {
                RefreshChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
            }
            string defaultDirectoryImporterXml = GetSysProp(DIRECTORY_SERVICE_DEFAULT_XML);
            ImporterConfig = GetSysProp(DIRECTORY_SERVICE_XML);
            SelectedDomain = !string.IsNullOrEmpty(selectedDomain) && !selectedDomain.Contains("location_")
                ? XmlConvert.EncodeLocalName(string.Concat("location_", selectedDomain))
                : selectedDomain;
            // With loadDefaultXml the template section named location supplies all property
            // values, and no location list or import settings are read.
            if (loadDefaultXml)
            {
                DirectoryImporterConfiguration.Init(defaultDirectoryImporterXml, true);
                GetPropertyValues("location");
            }
            else
            {
                // Returning here also skips the Modules assignment, so record lookups that go
                // through Modules cannot run on an importer without configuration.
                if (string.IsNullOrEmpty(ImporterConfig))
                {
                    Log.Warn(@"Directory importer is not configured");
                    return;
                }

                // Here Init receives both the saved and the default XML, unlike the default-only
                // branch above.
                DirectoryImporterConfiguration.Init(ImporterConfig, defaultDirectoryImporterXml);
                IntializeDomainProperties();
            }
            //get informations from meta data.
            Modules = ApplicationContext.MetaData.Modules as IMModules;
        }

        /// <summary>
        /// Loads the location list, the import settings and the selected location's properties. Any
        /// exception is only logged, so the constructor still finishes with whatever state was
        /// filled before it.
        /// </summary>
        private void IntializeDomainProperties()
        {
            try
            {
                Log.Info("Start Method IntializeDomainProperties of DirectoryImporter");
                bool antiquatedDIVersion;
                DirectoryImporterConfiguration.CheckLocationListAvailability(out antiquatedDIVersion);
                // The older layout has one section named location. Its properties are loaded first
                // because ProcessXmlForUpgrade resolves item paths against the directory using
                // ServerNameOrIp, Username and Password; the converted XML is then saved and Init
                // reloads it before the location list is read.
                if (antiquatedDIVersion)
                {
                    GetPropertyValues("location");
                    string directoryImportXml = ProcessXmlForUpgrade();
                    UpdateActiveDirectoryXml(directoryImportXml);
                    DirectoryImporterConfiguration.Init(ImporterConfig, false);
                }
                _activeDirectoryLocationList = DirectoryImporterConfiguration.GetLocationListSection();
                _importSettingsValue = DirectoryImporterConfiguration.GetImportSettingSection();
                if (!string.IsNullOrEmpty(SelectedDomain))
                {
                    // Matching ignores case. When nothing matches, FirstOrDefault yields the
                    // default pair, the next check detects it, and no location properties are
                    // loaded.
                    _selectedValidADLocation = _activeDirectoryLocationList
                        .Where(s => s.Key.Equals(SelectedDomain, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (!_selectedValidADLocation.Equals(default(KeyValuePair<string, bool>)))
                    {
                        GetPropertyValues(_selectedValidADLocation.Key);
                    }
                }
                PopulateImportSettingsValue();
                Log.Info("End Method IntializeDomainProperties of DirectoryImporter");
            }
            catch (Exception ex)
            {
                Log.Error(
                    @"Error Occured While Get Properties from Directory Importer Configuration XML, MethodName: IntializeDomainProperties, ClassName: DirectoryImporter",
                    ex);
            }
        }

        /// <summary>
        /// Converts the older single-location XML into the location-list layout and returns the new
        /// text. When either the DirectoryLocation section or its location child is absent, the XML
        /// comes back unchanged.
        /// </summary>
        private string ProcessXmlForUpgrade()
        {
            XmlDocument doc = new XmlDocument();
            string directoryImportXml = DirectoryImporterConfiguration.GetInnerXml();
            doc.LoadXml(directoryImportXml);
            XmlNode directoryLocationNode = doc.SelectSingleNode($"/configuration/rampComponent/section[@name=\"{XmlSection.DirectoryLocation.ToString()}\"]");
            XmlNode importSettingsNode = doc.SelectSingleNode("/configuration/rampComponent/section[@name=\"ImportSettings\"]");
            XmlNode defaultLocationNode = doc.SelectSingleNode($"/configuration/rampComponent/section[@name=\"{XmlSection.DirectoryLocation.ToString()}\"]/section[@name=\"location\"]");

            if (directoryLocationNode != null && defaultLocationNode!=null)
            {
                // An empty locationList section is placed in front of the old section, and the
                // lastRun and lastResult nodes move out of the old section into ImportSettings,
                // where PopulateImportSettingsValue reads them.
                XmlElement locationList = doc.CreateElement("section");
                locationList.SetAttribute("name", "locationList");
                directoryLocationNode.InsertBefore(locationList, defaultLocationNode);
                importSettingsNode.AppendChild(defaultLocationNode.SelectSingleNode("lastRun"));
                importSettingsNode.AppendChild(defaultLocationNode.SelectSingleNode("lastResult"));

                XmlNode locationNameNode = defaultLocationNode.SelectSingleNode("location");
                // Only a non-empty server value produces a copy: server corp.local gives a section
                // named location_corp.local plus a locationList child of the same name set to
                // true, so that location is enabled. With an empty value the old section is still
                // removed below, leaving no location.
                if (locationNameNode != null && locationNameNode.InnerText.Length > 0)
                {
                    string copyOfLocation = XmlConvert.EncodeLocalName($"location_{locationNameNode.InnerText.Trim()}");
                    XmlElement copyOfLocationNode = doc.CreateElement("section");
                    copyOfLocationNode.SetAttribute("name", copyOfLocation);
                    copyOfLocationNode.InnerXml = defaultLocationNode.InnerXml;

                    XmlElement locationListChild = doc.CreateElement(copyOfLocation);
                    locationListChild.InnerText = "true";
                    locationList.AppendChild(locationListChild);

                    directoryLocationNode.InsertBefore(copyOfLocationNode, defaultLocationNode);

                    // Import items inside the copy are rewritten in place: a missing itemPath is
                    // looked up in the directory, and fullPath is rebuilt from its hierarchy, so
                    // corp.local/Sales becomes //DC=corp/Sales.
                    XmlNodeList technicianSelectionSettings = doc.SelectNodes(DirectoryImporterConfiguration.GetXmlSectionXPath(copyOfLocation, XmlSection.TechnicianImportItems, true));

                    foreach (XmlNode node in technicianSelectionSettings)
                    {
                        XmlAttribute objectClass = node.Attributes[DirectoryImporter.ObjectClassAttributeName];
                        XmlAttribute objectpath = node.Attributes[DirectoryImporter.FullPathAttributeName];
                        XmlAttribute itemName = node.Attributes[DirectoryImporter.ItemNameAttributeName];
                        XmlAttribute itemPath = node.Attributes[DirectoryImporter.ItemPathAttributeName];

                        // A node lacking any of the four attributes is left as it is.
                        if (objectClass != null && itemName != null && objectpath != null && itemPath != null)
                        {
                            if (string.IsNullOrEmpty(itemPath.Value))
                            {
                                itemPath.Value = GetSelectedGroupFullPath(objectClass.Value, itemName.Value, objectpath.Value);
                            }
                            string[] name = GetAllParentHierarchy(objectpath.Value);
                            objectpath.Value = "//" + string.Join("/", name);
                        }

                    }

                    // Same rewrite for the requestor import items of the copied section.
                    XmlNodeList requestorSelectionSettings = doc.SelectNodes(DirectoryImporterConfiguration.GetXmlSectionXPath(copyOfLocation, XmlSection.RequestorImportItems, true));
                    
                    foreach (XmlNode node in requestorSelectionSettings)
                    {
                        XmlAttribute objectClass = node.Attributes[DirectoryImporter.ObjectClassAttributeName];
                        XmlAttribute objectpath = node.Attributes[DirectoryImporter.FullPathAttributeName];
                        XmlAttribute itemName = node.Attributes[DirectoryImporter.ItemNameAttributeName];
                        XmlAttribute itemPath = node.Attributes[DirectoryImporter.ItemPathAttributeName];

                        if (objectClass != null && itemName != null && objectpath != null && itemPath != null)
                        {
                            if (string.IsNullOrEmpty(itemPath.Value))
                            {
                                itemPath.Value = GetSelectedGroupFullPath(objectClass.Value, itemName.Value, objectpath.Value);
                            }
                            string[] name = GetAllParentHierarchy(objectpath.Value);
                            objectpath.Value = "//" + string.Join("/", name);
                        }

                    }
                }

                

                // The copy already holds the old section's inner XML, so the old section can be
                // removed and only location_ sections remain under DirectoryLocation.
                directoryLocationNode.RemoveChild(defaultLocationNode);
                directoryImportXml = doc.OuterXml;
            }

            return directoryImportXml;
        }

        /// <summary>
        /// Get properties for the specified location.
        /// </summary>
        /// <param name="parentSection"></param>
        public void GetPropertyValues(string parentSection)
        {
            // The NamWorker COM object decodes the stored password and is released in the finally
            // block whether or not reading succeeds.
            NamWorker nam = new NamWorkerClass();
            try
            {
                Log.Info($"Start Method GetPropertyValues of DirectoryImporter");
                int groupSeq = 0;
                bool deleteUsers = false;

                // Every call replaces the connection, mapping and import-item state, so the loop
                // in ExecuteDirectoryImporter does not carry one location's values into the next.
                _configValues = DirectoryImporterConfiguration.GetDomainSection(parentSection);

                technicianFields = DirectoryImporterConfiguration.GetFieldSection(parentSection, XmlSection.TechnicianFields);
                requestorFields = DirectoryImporterConfiguration.GetFieldSection(parentSection, XmlSection.RequestorFields);

                requestorImportItems = DirectoryImporterConfiguration.GetImportItemSection(parentSection, XmlSection.RequestorImportItems, false);
                technicianImportItems = DirectoryImporterConfiguration.GetImportItemSection(parentSection, XmlSection.TechnicianImportItems, false);

                ServerNameOrIp = GetPropertyValue("location");

                UserObjectClass = GetPropertyValue("userObjectClass");

                Username = GetPropertyValue("username");
                // The password is stored encoded; GetWorker turns it back into the text used to
                // bind, and SaveLocationSetting produces the stored form with SetWorker.
                Password = nam.GetWorker(GetPropertyValue("password"));

                // GetPropertyValue returns an empty string for absent keys, so a missing node
                // leaves TryParse with 0 or false.
                int.TryParse(GetPropertyValue("groupSequence"), out groupSeq);
                GroupSequence = groupSeq;

                bool.TryParse(GetPropertyValue("deleteUsersNotFoundInAD"), out deleteUsers);
                DeleteUsersNotFoundInAD = deleteUsers;

                Log.Info($"End Method GetPropertyValues of DirectoryImporter");
            }
            catch (Exception ex)
            {
                Log.Error(
                    @"Error Occured While Reading Properties from Directory Importer Configuration XML, MethodName: GetPropertyValues, ClassName: DirectoryImporter",
                    ex);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(nam)) System.Runtime.InteropServices.Marshal.ReleaseComObject(nam);
            }
        }

        /// <summary>
        /// Returns the node text stored under propertyName in the loaded location section, or an
        /// empty string when the key is absent.
        /// </summary>
        private string GetPropertyValue(string propertyName)
        {
            string propertyValue = "";
            if (_configValues.ContainsKey(propertyName))
            {
                propertyValue = _configValues[propertyName].NodeText;
            }
            return propertyValue;
        }

        /// <summary>
        /// Copies lastRun, lastResult and isRunning into properties; an absent key leaves its
        /// property unchanged, and a value bool.TryParse cannot read becomes false.
        /// </summary>
        private void PopulateImportSettingsValue()
        {
            try
            {
                if (_importSettingsValue?.Count>0)
                {
                    
                    if (_importSettingsValue.ContainsKey("lastRun"))
                    {
                        LastRun = _importSettingsValue["lastRun"].NodeText;
                    }

                    if (_importSettingsValue.ContainsKey("lastResult"))
                    {
                        bool result;
                        bool.TryParse(_importSettingsValue["lastResult"].NodeText, out result);
                        LastResult = result;
                    }

                    if (_importSettingsValue.ContainsKey("isRunning"))
                    {
                        bool running;
                        bool.TryParse(_importSettingsValue["isRunning"].NodeText, out running);
                        IsRunning = running;
                    }
                }
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the configuration XML to the system property and syncs it. With no argument the
        /// current in-memory XML from GetInnerXml is used; an empty string saves nothing, and
        /// ImporterConfig is updated only after the write.
        /// </summary>
        private void UpdateActiveDirectoryXml(string directoryImportXml = null)
        {
            try
            {
                if (directoryImportXml == null)
                {
                    directoryImportXml = DirectoryImporterConfiguration.GetInnerXml();
                }

                if (!string.IsNullOrEmpty(directoryImportXml))
                {
                    IMSysProps iMSysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;
                    iMSysProps.set_SysProp(DIRECTORY_SERVICE_XML, directoryImportXml);
                    this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
                    ImporterConfig = directoryImportXml;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This method updates the timestamp and execution result 
        /// </summary>
        /// <param name="isLastRunUpdate"></param>
        /// <param name="isResultSuccess"></param>
        public void SaveLocationSetting(ActiveDirectorySettings dirServiceInfo, bool isLastRunUpdate = false, bool isResultSuccess = false)
        {
            // Collects the changed location nodes, encodes a new password, renames or creates the
            // location section, and optionally stamps ImportSettings; the resulting XML is written
            // to the system property and synced. Errors are logged and rethrown to the caller.
            Log.Info("Starting SaveLocationSetting()");
            try
            {
                IMSysProps iMSysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;
                Dictionary<string, object> nodeValuesToUpdate = new Dictionary<string, object>();
                Dictionary<string, object> importSettingValuesToUpdate = new Dictionary<string, object>();
                string directoryImportXml = string.Empty;
                if (dirServiceInfo != null)
                {
                    string locationName = dirServiceInfo.location;
                    // The section name follows the server, so changing serverNameOrIp from
                    // corp.local to dc1.corp.local renames location_corp.local to
                    // location_dc1.corp.local.
                    string newLocationName = XmlConvert.EncodeLocalName($"location_{dirServiceInfo.serverNameOrIp}");

                    // Only a changed username is written; an unchanged one keeps its node
                    // untouched.
                    if (this.Username != dirServiceInfo.username)
                    {
                        nodeValuesToUpdate.Add("username", dirServiceInfo.username);
                    }

                    // A password is written only when it differs and the caller flags it as
                    // changed, so an unflagged value leaves the stored one in place; SetWorker
                    // yields the encoded form that GetPropertyValues later decodes.
                    if (this.Password != dirServiceInfo.password && dirServiceInfo.IsPasswordChanged)
                    {
                        NamWorker nam = new NamWorkerClass();
                        try
                        {
                            string encryptedPassword = nam.SetWorker(dirServiceInfo.password);
                            nodeValuesToUpdate.Add("password", encryptedPassword);
                        }
                        finally
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(nam)) System.Runtime.InteropServices.Marshal.ReleaseComObject(nam);
                        }
                    }
                    nodeValuesToUpdate.Add("location", dirServiceInfo.serverNameOrIp);

                    // An existing location is renamed to the new name; a new one starts as a copy
                    // of the template section named location.
                    if (!string.IsNullOrEmpty(locationName))
                    {
                        DirectoryImporterConfiguration.UpdateLocationXmlNode(locationName, newLocationName);
                    }
                    else
                    {
                        DirectoryImporterConfiguration.CreateCopyofXmlNode("location", newLocationName);
                    }
                    directoryImportXml = DirectoryImporterConfiguration.GetUpdatedXML(newLocationName, nodeValuesToUpdate);
                }
                if (isLastRunUpdate)
                {
                    // lastRun is stored as whole milliseconds since the Unix epoch in UTC, so a
                    // time one second after the epoch gives 1000.
                    importSettingValuesToUpdate.Add("lastRun", (Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds)).ToString());
                    importSettingValuesToUpdate.Add("lastResult", isResultSuccess);
                    importSettingValuesToUpdate.Add("isRunning", IsRunning);
                    // This second GetUpdatedXML call replaces directoryImportXml, so the text
                    // written below is the one returned here.
                    directoryImportXml = DirectoryImporterConfiguration.GetUpdatedXML("ImportSettings", importSettingValuesToUpdate);
                }
                iMSysProps.set_SysProp(DIRECTORY_SERVICE_XML, directoryImportXml);

                this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
            }
            catch (Exception e)
            {
                Log.Error($"Failed to save location setting: {e.Message}");
                throw;
            }
            Log.Info("Finish SaveLocationSetting()");
        }

        /// <summary>
        /// Writes only the isRunning node of ImportSettings from the IsRunning property and syncs
        /// it, so IsRunning must be set before the call.
        /// </summary>
        public void SaveIsRunningSetting()
        {
            Log.LogStart();
            try
            {
                IMSysProps iMSysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;
                
                Dictionary<string, object> importSettingValuesToUpdate = new Dictionary<string, object>() { { "isRunning", IsRunning } };
                string directoryImportXml = DirectoryImporterConfiguration.GetUpdatedXML("ImportSettings", importSettingValuesToUpdate);
                iMSysProps.set_SysProp(DIRECTORY_SERVICE_XML, directoryImportXml);

                this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
            }

            catch (Exception e)
            {
                Log.Error($"Failed to save IsRunning setting: {e.Message}");
                throw;
            }
            finally
            {
                Log.LogFinish();
            }
        }

        /// <summary>
        /// This method removes the specified location from the directory importer configuration.
        /// </summary>
        /// <param name="locationName"></param>
        public void DeleteLocationSetting(string locationName)
        {
            // Removes the named section through DeleteLocationNode, saves the XML it returns and
            // syncs the change; errors are logged and rethrown.
            Log.Info("Starting DeleteLocationSetting()");

            try
            {
                IMSysProps iMSysProps = (IMSysProps)ApplicationContext.MetaData.SysProps;
                string directoryImportXml = DirectoryImporterConfiguration.DeleteLocationNode(locationName);

                iMSysProps.set_SysProp(DIRECTORY_SERVICE_XML, directoryImportXml);
                this.SyncChanges(new SyncChangesObject(SyncAction.Add, SyncCategory.SysProps, "syspropseq={0}", 0));
            }
            catch (Exception e)
            {
                Log.Error("Failed to save location setting" + e.Message);
                throw e;
            }
            Log.Info("Finish DeleteLocationSetting()");
        }

        public ActiveDirectorySettings GetLocationSetting(string domainSectioName)
        {
            // Loading the section first makes both the returned settings and this instance reflect
            // domainSectioName; lastRun, lastResult and the running flag come from ImportSettings,
            // and UseAnonymousAuthentication from whatever this instance already held.
            GetPropertyValues(domainSectioName);
            return new ActiveDirectorySettings()
            {
                username = Username,
                password = Password,
                location = domainSectioName,
                serverNameOrIp = ServerNameOrIp,
                lastRun = LastRun,
                lastResult = LastResult,
                isImporterRunning = IsRunning,
                useAnonymousAuthentication = UseAnonymousAuthentication
            };
        }

        /// <summary>
        /// Tests a connection with submitted settings. Anonymous mode sends empty credentials;
        /// otherwise a differing username is used, and a differing password only when flagged as
        /// changed, else the stored password.
        /// </summary>
        public ConnectionResult TestDirectoryConnection(ActiveDirectorySettings adSettings)
        {
            var password = string.Empty;
            var userName = string.Empty;
            if (!adSettings.useAnonymousAuthentication)
            {
                userName = !Username.Equals(adSettings.username) ? adSettings.username : Username;
                password = !Password.Equals(adSettings.password) && adSettings.IsPasswordChanged ? adSettings.password : Password;
            }
               
            return ActiveDirectory.ActiveDirectory.TestConnection(userName, password, adSettings.serverNameOrIp, adSettings.useAnonymousAuthentication, true);
        }
        #region Import Functionality
        
        /// <summary>
        /// Runs the import for every location whose flag is true, loading its settings and
        /// attribute pairs before each run, and returns a result code and the report text.
        /// </summary>
        public string[] ExecuteDirectoryImporter()
        {
            string[] results = { "0", "" };
            Log.Info($"Active Directory user import process started.");
            foreach (KeyValuePair<string, bool> activeDirectoryLocation in _activeDirectoryLocationList)
            {
                string parentSection = activeDirectoryLocation.Key;
                if (activeDirectoryLocation.Value == true)
                {

                    Log.Info($"Getting properties for {parentSection}");
                    GetPropertyValues(parentSection);
                    CreateAttributes();
                    // The first location that fails gives the result code.
                    string[] locationResults = ExecuteDirectoryImporter(parentSection);
                    // For per-location codes 0, 1 and 2163 in that order, the result is 1.
                    results[0] = results[0] == "0" ? locationResults[0] : results[0];
                    // The last location's text already includes the earlier sections, because
                    // directoryImportLog keeps growing across locations.
                    results[1] = locationResults[1];
                }
            }
            return results;
        }
        /// <summary>
        /// Imports one location and must follow GetPropertyValues and CreateAttributes for that
        /// section. Returns 0 on success, 1 when importSuccess is false, and 2163 when an exception
        /// escapes, in which case no report is generated and the text stays empty.
        /// </summary>
        private string[] ExecuteDirectoryImporter(string domainName)
        {

            // Turns the section name back into the server name for logs and the report:
            // location_ad_x003A_389 becomes ad:389.
            domainName = XmlConvert.DecodeName(domainName).Replace("location_", "");
            Log.Info("ExecuteDirectoryImporter() started for " + domainName);
            string[] results = { "0", "" };

            try
            {
                if (ActiveDirectory.ActiveDirectory.TestConnection(Username, Password, ServerNameOrIp, UseAnonymousAuthentication, false).ConnectionEstablished)
                {
                    // Deleted directory users are handled before the fetch; a failure there is
                    // only logged inside ProcessDeletedUsers, and the import goes on.
                    ProcessDeletedUsers();
                    // An import type with no configured items is skipped, and FetchData never runs
                    // for it.
                    if (technicianImportItems.Count > 0)
                    {
                        Log.Info("Fetching technician started.");
                        DataTable technicianData = FetchData(ImportType.Technician);
                        Log.Info("Total records fetched for Technician :" + technicianData.Rows.Count);
                        SaveData(technicianData, ImportType.Technician);
                        Log.Info("Saving technician finished.");
                    }
                    else
                    {
                        Log.Info("No item has configured for the Technician import");
                    }

                    if (requestorImportItems.Count > 0)
                    {
                        Log.Info("Fetching requestor started.");
                        DataTable requestorData = FetchData(ImportType.Requestor);
                        Log.Info("Total records fetched for Requestor :" + requestorData.Rows.Count);
                        SaveData(requestorData, ImportType.Requestor);
                        Log.Info("Saving requestor finished.");
                    }
                    else
                    {
                        Log.Info("No item has configured for the Requestor import");
                    }                    
                }
                else
                {
                    importSuccess = false;
                    Log.Error(results[0] + "Directory Importer logon failed or user donot have administrator permission");
                }

                // The report is built even after a failed connection, so the location still gets
                // its section with zero counts.
                GenerateImportLog(domainName);
                results[0] = importSuccess ? "0" : "1";
                results[1] = directoryImportLog.ToString();
            }
            catch (Exception ex)
            {
                results[0] = "2163";
                Log.Error(results[0] + ex.Message);
            }
            Log.Info("ExecuteDirectoryImporter() finished for " + domainName);
            return results;
        }

        /// <summary>
        /// Asks the directory for deleted users, turns the response into a list of SIDs and passes
        /// it to UpdateDeletedUsers. Returns 0, or 1 after logging any failure.
        /// </summary>
        private int ProcessDeletedUsers()
        {
            Log.Info("ProcessDeletedUsers() started.");
            int result = 0;
            try
            {
                DirectoryEntry directoryEntryRootDomain = ActiveDirectory.ActiveDirectory.GetDirectoryEntry(ServerNameOrIp, Username, Password);
                var searchResponse = ActiveDirectory.ActiveDirectory.FetchDeletedUsers(ServerNameOrIp, Username, Password, directoryEntryRootDomain);
                List<string> users = GetDeletedUserList(searchResponse);
                Log.Info("Total users deleted from active directory :" + users.Count);
                UpdateDeletedUsers(users);
            }
            catch (DirectoryOperationException e)
            {
                // UnavailableCriticalExtension is the LDAP result for a control marked critical
                // that the server cannot honour, so this case is logged as a connection problem
                // rather than a processing error.
                if (e.Response.ResultCode == ResultCode.UnavailableCriticalExtension)
                {
                    Log.Error("An error occurred while connecting to the active directory server {0} : {1}.", ServerNameOrIp,
                        e.Message);
                }
                else
                {
                    Log.Error(e, "An error occured while processing the deleted users from directory location {0} with user {1} : {2}.", ServerNameOrIp, Username ?? "", e.Message);
                }
                result = 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while processing the deleted users from directory location {0} with user {1} : {2}", ServerNameOrIp, Username ?? "", ex.Message);
                result = 1;
            }
            Log.Info("ProcessDeletedUsers() finished.");
            return result;
        }

        /// <summary>
        /// Collects the SID text of every entry that has both an objectSid and a non-empty
        /// sAMAccountName, each SID once; a null response gives an empty list.
        /// </summary>
        private List<string> GetDeletedUserList(SearchResponse searchResponse)
        {
            List<string> users = new List<string>();
            if (searchResponse != null)
            {
                foreach (SearchResultEntry entry in searchResponse.Entries)
                {
                    string SID = string.Empty;
                    string accountName = string.Empty;
                    if (entry.Attributes.Contains("objectSid"))
                    {
                        // The binary SID becomes its text form, beginning S-1-.
                        SID = Convert.ToString(new SecurityIdentifier(entry.Attributes["objectSid"][0] as Byte[], 0));
                    }
                    if (entry.Attributes.Contains("sAMAccountName"))
                    {
                        accountName = Convert.ToString(entry.Attributes["sAMAccountName"][0]);
                    }
                    if (!string.IsNullOrEmpty(accountName) && !string.IsNullOrEmpty(SID) && !users.Contains(SID))
                    {
                        users.Add(SID);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Builds the directory attributes to request, one per mapped field, with bracketed
        /// literals removed and duplicates dropped: the mappings [Dept: ]+department and department
        /// both yield one department entry.
        /// </summary>
        private string[] GetQueryAttributesEntry(ImportType importType)
        {
            try
            {
                List<string> attributes = new List<string>();
                string attributeName = "";
                List<DataValue> fields = technicianFields;
                if (importType == ImportType.Requestor)
                {
                    fields = requestorFields;
                }

                foreach (DataValue field in fields)
                {
                    attributeName = field.ExternalName;
                    if (!string.IsNullOrEmpty(attributeName))
                    {
                        attributeName = GetExternalFieldName(attributeName);
                        if (!attributes.Contains(attributeName))
                        {
                            attributes.Add(attributeName);
                        }
                    }
                }
                return attributes.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the sequence-to-mapping pairs from the current field lists; it must run after
        /// GetPropertyValues so the pairs match the location being imported.
        /// </summary>
        private void CreateAttributes()
        {
            try
            {
                string externalName = "";
                technicianAttributes.Clear();
                requestorAttributes.Clear();

                foreach (DataValue field in technicianFields)
                {
                    externalName = field.ExternalName;
                    if (!string.IsNullOrEmpty(externalName))
                    {
                        technicianAttributes.Add(new KeyValuePair<string, string>(field.FieldSeq, externalName));
                    }
                }

                foreach (DataValue field in requestorFields)
                {
                    externalName = field.ExternalName;
                    if (!string.IsNullOrEmpty(externalName))
                    {
                        requestorAttributes.Add(new KeyValuePair<string, string>(field.FieldSeq, externalName));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes every bracketed literal and trims plus signs and spaces from both ends, so
        /// [SMTP:]+mail gives mail; the non-greedy pattern stops at the first closing bracket, so
        /// [A]x[B] gives x.
        /// </summary>
        private string GetExternalFieldName(string rawString)
        {
            Regex bracketExpression = new Regex("\\[.*?\\]");
            return bracketExpression.Replace(rawString, string.Empty).Trim('+', ' ');
        }

        /// <summary>
        /// Treats each child of a non-person entry as a candidate row; BuildDataRow expands nested
        /// containers the same way.
        /// </summary>
        private void GetSubContainerUsers(DirectoryEntry result, ImportType importType, string licenseAllocationType)
        {
            foreach (DirectoryEntry child in result.Children)
            {
                BuildDataRow(child, importType, licenseAllocationType);
            }
        }

        /// <summary>
        /// Adds each member of a group through BuildUserDataRow, so nested groups recurse.
        /// visitedGroups, cleared by each FetchData call, keeps a group from being read twice and
        /// ends cycles of groups that contain each other. A failing member is logged and skipped,
        /// and its entry is disposed either way.
        /// </summary>
        private void GetRecursiveGroupMembers(DirectoryEntry groupEntry, ImportType importType, string licenseAllocationType)
        {
            if (!visitedGroups.Add(groupEntry.Path))
            {
                return;
            }
            foreach (object member in groupEntry.Properties["member"])
            {
                // Each member value is a distinguished name, bound on the configured server with
                // the configured credentials.
                DirectoryEntry memberEntry = new DirectoryEntry("LDAP://" + ServerNameOrIp + "/" + member.ToString(), Username, Password);
                Log.Info("GetRecursiveGroupMembers():" + member.ToString());
                try
                {
                    BuildUserDataRow(memberEntry, importType, licenseAllocationType);
                }
                catch (Exception ex)
                {
                    Log.Info("Error occurred while fetching groupmember details : Error-" + ex.Message);
                }
                memberEntry.Dispose();
            }
        }

        /// <summary>
        /// Dispatches on schema class: user and inetOrgPerson entries become rows, groups expand
        /// into their members, organizational units recurse into their children, and any other
        /// class is ignored.
        /// </summary>
        private void BuildUserDataRow(DirectoryEntry entry, ImportType importType, string licenseAllocationType)
        {
            Log.Info("entry.SchemaClassName=" + entry.SchemaClassName);
            if (entry.SchemaClassName.Equals("user", StringComparison.CurrentCultureIgnoreCase) || entry.SchemaClassName.Equals("inetOrgPerson", StringComparison.CurrentCultureIgnoreCase))
            {
                Log.Info("Calling BuildDataRow() for User");
                BuildDataRow(entry, importType, licenseAllocationType);
            }
            else if (entry.SchemaClassName.Equals("group", StringComparison.CurrentCultureIgnoreCase))
            {
                Log.Info("Calling GetRecursiveGroupMembers() for Group");
                GetRecursiveGroupMembers(entry, importType, licenseAllocationType);
            }
            else if (entry.SchemaClassName.Equals("organizationalUnit", StringComparison.CurrentCultureIgnoreCase))
            {
                Log.Info("Calling BuildUserDataRow() for OU");
                foreach (DirectoryEntry child in entry.Children)
                {
                    BuildUserDataRow(child, importType, licenseAllocationType);
                }
            }
        }

        /// <summary>
        /// Turns one directory entry into a row of dt, which must already hold the columns
        /// FetchData creates. Entries whose objectCategory lacks CN=Person are treated as
        /// containers and their children processed instead; disabled accounts are recorded as
        /// skipped; any other failure is logged and the entry is dropped.
        /// </summary>
        private void BuildDataRow(DirectoryEntry result, ImportType importType, string licenseAllocationType)
        {
            List<KeyValuePair<string, string>> attributes = technicianAttributes;
            // Pattern matching plus signs and square brackets, removed from a mapping once its
            // attribute name has been replaced.
            string specialCharacters = "\\+|\\[|]";
            string objectCategory = "objectCategory";
            string userAccountControl = "userAccountControl";
            string licenseColumn = TECHNICIANLICENSEFIELD;
            string sidColumn = TECHNICIANSIDCOLUMN;

            if (result == null)
            {
                return;
            }

            // An entry with no objectCategory falls through and is handled as a person.
            if (result.Properties.Contains(objectCategory) && !result.Properties[objectCategory].Value.ToString().Contains("CN=Person"))
            {
                GetSubContainerUsers(result, importType, licenseAllocationType);
                return;
            }

            if (importType == ImportType.Requestor)
            {
                attributes = requestorAttributes;
                licenseColumn = REQUESTORLICENSEFIELD;
                sidColumn = REQUESTORSIDCOLUMN;
            }

            try
            {
                DataRow row = dt.NewRow();
                string primaryKeyColumn = string.Empty;
                // A key exists only when FetchData found the user-id column among the mapped
                // fields; without one, duplicate users are not filtered.
                if (dt.PrimaryKey.Length != 0)
                {
                    primaryKeyColumn = dt.PrimaryKey[0].ColumnName;
                }

                // The given name is added to the skipped list only when present, so a disabled
                // account without one leaves no line in the report.
                if (result.Properties.Contains(userAccountControl) && (Convert.ToInt32(result.Properties[userAccountControl].Value) & 2) != 0) // ACCOUNTDISABLE
                {
                    if (result.Properties["givenName"].Value != null)
                    {
                        if (importType == ImportType.Requestor)
                        {
                            requestorSkippedImport.AppendLine(result.Properties["givenName"].Value.ToString());
                        }
                        else
                        {
                            technicianSkippedImport.AppendLine(result.Properties["givenName"].Value.ToString());
                        }
                    }
                    return;
                }

                Log.Info("Iterating through the mapped attributes");
                // Mappings whose attribute exists on the entry are formatted from its first value;
                // others fall back to their literal text, and a mapping that is a bare attribute
                // name absent from the entry leaves the column unset.
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    string mappedValue = attribute.Value;
                    string attributeName = GetExternalFieldName(mappedValue);
                    if (attributeName.Length > 0 && result.Properties.Contains(attributeName))
                    {
                        // The attribute name becomes the format slot: [Dept: ]+department turns
                        // into Dept: {0}, so an entry whose department is Sales stores Dept:
                        // Sales.
                        mappedValue = Regex.Replace(mappedValue.Replace(attributeName, "{0}").Trim(), specialCharacters, string.Empty);
                        PropertyValueCollection values = result.Properties[attributeName];
                        if (values.Count > 0)
                        {
                            string value = string.Empty;
                            object propertyValue = values[0];
                            // COM values are large integers such as timestamps; HighPart and
                            // LowPart are joined into a file time, and the uint cast keeps a
                            // negative LowPart from filling the high bits, so HighPart 1 and
                            // LowPart -1 give 8589934591. Zero and long.MaxValue count as no date
                            // and give an empty value.
                            if (propertyValue.GetType().IsCOMObject)
                            {
                                Type largeIntegerType = propertyValue.GetType();
                                int highPart = (int)largeIntegerType.InvokeMember("HighPart", BindingFlags.GetProperty, null, propertyValue, null);
                                int lowPart = (int)largeIntegerType.InvokeMember("LowPart", BindingFlags.Public | BindingFlags.GetProperty, null, propertyValue, null);
                                long fileTime = (long)highPart << 32 | (uint)lowPart;
                                if (fileTime > 0L && fileTime != long.MaxValue)
                                {
                                    // Only the UTC date is kept, formatted by DateTime.ToString in
                                    // the current culture.
                                    DateTime date = DateTime.FromFileTimeUtc(fileTime);
                                    date = date.Date;
                                    value = date.ToString();
                                }
                                else
                                {
                                    value = string.Empty;
                                }
                            }
                            else if (propertyValue is byte[])
                            {
                                // Binary values become text only for objectSid and objectGUID; any
                                // other byte array leaves the value empty, and the format then
                                // receives an empty string.
                                if (attributeName.Equals("objectSid", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    value = new SecurityIdentifier(propertyValue as byte[], 0).ToString();
                                }
                                else if (attributeName.Equals("objectGUID", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    Guid guid = new Guid(propertyValue as byte[]);
                                    value = guid.ToString();
                                }
                            }
                            else if (attributeName.Equals("mail", StringComparison.CurrentCultureIgnoreCase))
                            {
                                value = string.Format("SMTP:{{{0}}}{0}", propertyValue.ToString());
                            }
                            else
                            {
                                value = propertyValue.ToString();
                            }

                            row[attribute.Key.ToString()] = string.Format(mappedValue, value);
                            Log.Info(string.Format("Mapped field name={0}, value={1}", attributeName, value));
                        }
                        else
                        {
                            // An attribute that is present but has no values clears the column.
                            row[attribute.Key.ToString()] = null;
                        }
                    }
                    else if (mappedValue != attributeName && mappedValue.Length > 0)
                    {
                        // Literal fallback: brackets and plus signs are removed and any attribute
                        // name text is cut out, so [N/A]+department on an entry without department
                        // stores N/A, and [Staff] stores Staff.
                        string literalValue = Regex.Replace(mappedValue.Trim(), specialCharacters, string.Empty);
                        if (!string.IsNullOrEmpty(attributeName))
                        {
                            row[attribute.Key.ToString()] = literalValue.Replace(attributeName, string.Empty);
                        }
                        else
                        {
                            row[attribute.Key.ToString()] = literalValue;
                        }
                    }
                }

                // The license type is the one of the import item through which this entry was
                // reached.
                row[licenseColumn] = licenseAllocationType;

                // The SID column is filled apart from the mappings, so every row carries the SID
                // text whether or not a field maps objectSid.
                if (result.Properties.Contains("objectSid"))
                {
                    PropertyValueCollection sidValues = result.Properties["objectSid"];
                    if (sidValues.Count > 0)
                    {
                        object sidValue = sidValues[0];
                        if (sidValue is byte[])
                        {
                            SecurityIdentifier sid = new SecurityIdentifier(sidValue as byte[], 0);
                            row[sidColumn] = sid.ToString();
                        }
                    }
                }

                // With a key column the first row for a user id wins: an entry reached through two
                // import items keeps the license of the first, and the later duplicate row is
                // dropped rather than merged.
                if (row != null)
                {
                    if (!string.IsNullOrEmpty(primaryKeyColumn))
                    {
                        if (!dt.Rows.Contains(row[primaryKeyColumn]))
                        {
                            dt.Rows.Add(row);
                        }
                    }
                    else
                    {
                        dt.Rows.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while fetching the user." + ex.Message);
            }
        }

        /// <summary>
        /// Collects the relative names of the entry and its parents, taking the part after the
        /// first equals sign, up to the domainDNS entry, whose whole name is added: OU=East under
        /// OU=Sales under DC=corp gives East, Sales, DC=corp.
        /// </summary>
        private void GetAllParentHierarchy(DirectoryEntry entry, ref List<string> parentDirectoryEntries)
        {
            if (entry.SchemaClassName != "domainDNS")
            {
                parentDirectoryEntries.Add(entry.Name.Substring(entry.Name.IndexOf('=') + 1));
                this.GetAllParentHierarchy(entry.Parent, ref parentDirectoryEntries);
            }
            else
            {
                parentDirectoryEntries.Add(entry.Name);
            }
        }

        /// <summary>
        /// Removes escaping backslashes from a directory name while keeping escaped ones: three
        /// backslashes in a row become one and every other backslash is dropped, so Smith\, John
        /// becomes Smith, John.
        /// </summary>
        private string GetCleanADObjectName(string adObjectName)
        {
            adObjectName = adObjectName.Replace("\\\\\\", "backslash-char");
            adObjectName = adObjectName.Replace("\\", "");
            adObjectName = adObjectName.Replace("backslash-char", "\\");
            return adObjectName;
        }

        /// <summary>
        /// Gets the LDAP style DirectoryServices Path for the selected item.
        /// </summary>
        /// <param name="selectedGroupType">Directory entry's schema class name.</param>
        /// <param name="selectedGroupName">Selected item in the AD tree.</param>
        /// <param name="selectedGroupPath">Selected item's Active Directory path.</param>
        /// <returns>Active directory path to the entry in LDAP style.</returns>
        private string GetSelectedGroupFullPath(string selectedGroupType, string selectedGroupName, string selectedGroupPath)
        {
            // Searches the whole tree by cn, or by ou for organizational units, and returns the
            // LDAP path of the first hit whose parent chain equals the selected path's segments,
            // ignoring case and order. For corp.local/Sales/East the wanted segments are DC=corp,
            // Sales and East; no match or any error gives an empty string.
            string fullPath = string.Empty;
            try
            {
                using (DirectoryEntry rootEntry = ActiveDirectory.ActiveDirectory.GetDirectoryEntry(ServerNameOrIp, Username, Password))
                {
                    if (rootEntry != null)
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(rootEntry))
                        {
                            string[] selectedHierarchy = GetAllParentHierarchy(selectedGroupPath);
                            selectedGroupName = GetCleanADObjectName(selectedGroupName);
                            if (selectedGroupType.Equals("OrganizationalUnit", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The name is escaped, so characters such as parentheses in it
                                // cannot alter the filter's structure.
                                searcher.Filter = string.Format("ou={0}", EscapeLdapFilterValue(selectedGroupName));
                            }
                            else
                            {
                                searcher.Filter = string.Format("cn={0}", EscapeLdapFilterValue(selectedGroupName));
                            }
                            searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;

                            using (SearchResultCollection searchResults = searcher.FindAll())
                            {
                                foreach (SearchResult searchResult in searchResults)
                                {
                                    List<string> parentDirectoryEntries = new List<string>();
                                    using (DirectoryEntry entry = searchResult.GetDirectoryEntry())
                                    {
                                        GetAllParentHierarchy(entry, ref parentDirectoryEntries);
                                        // Both tests are needed: a same-named object deeper in the
                                        // tree contains every wanted segment but has extra ones,
                                        // and fails the count.
                                        if (selectedHierarchy.All(s => parentDirectoryEntries.Contains(s, StringComparer.CurrentCultureIgnoreCase))
                                            && selectedHierarchy.Length == parentDirectoryEntries.Count)
                                        {
                                            fullPath = entry.Path;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to save group and user for Selection and Licensing : " + ex.Message);
            }
            return fullPath;
        }

        /// <summary>
        /// Escapes backslash, asterisk, parentheses and NUL as a backslash with two hex digits, as
        /// LDAP filter values require: R&amp;D (EU)* becomes R&amp;D \28EU\29\2a.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Splits a slash-separated path into segments and, when no DC= appears anywhere in it,
        /// replaces the first segment with DC= and its first dot label, so corp.local/Sales gives
        /// DC=corp and Sales. A null or empty path gives null.
        /// </summary>
        private string[] GetAllParentHierarchy(string selectedGroupPath)
        {
            string[] hierarchy = null;
            if (!string.IsNullOrEmpty(selectedGroupPath))
            {
                hierarchy = selectedGroupPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (selectedGroupPath.IndexOf("DC=", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    hierarchy[0] = "DC=" + hierarchy[0].Split('.')[0];
                }
            }
            return hierarchy;
        }

        /// <summary>
        /// Returns at the first child, so a large container is not enumerated in full.
        /// </summary>
        private bool HasChild(DirectoryEntry directoryEntry)
        {
            foreach (DirectoryEntry child in directoryEntry.Children)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an objectGUID filter value. ToByteArray puts the first three groups in
        /// little-endian order, the order the directory stores them in, and each byte is written as
        /// a backslash with two hex digits, so a GUID beginning 00000001 starts \01\00\00\00.
        /// </summary>
        private string GetBinaryStringFromGuid(string guidstring)
        {
            Guid guid = new Guid(guidstring);
            byte[] bytes = guid.ToByteArray();
            StringBuilder binaryString = new StringBuilder();
            foreach (byte value in bytes)
            {
                binaryString.Append(string.Format("\\{0}", value.ToString("X2")));
            }
            return binaryString.ToString();
        }

        /// <summary>
        /// Returns 1 when the requested license type still has a free seat and 0 otherwise; 10
        /// total named seats with 10 consumed give 0. Any type other than Named or SelfService
        /// always gives 0.
        /// </summary>
        private int GetLicenseType(string license)
        {
            int licenseType = 0;
            if (license == LicenseAllocationType.Named.ToString())
            {
                int consumedNamedSeats = ApplicationContext.FeatureManager.ConsumedNamedSeats;
                if (ApplicationContext.FeatureManager.TotalNamedSeats - consumedNamedSeats > 0)
                {
                    licenseType = 1;
                }
                else
                {
                    Log.Info("The Named License limit has been exceeded. The user will be imported with concurrent license.");
                    licenseType = 0;
                }
            }
            else if (license == LicenseAllocationType.SelfService.ToString())
            {
                int consumedSelfServiceSeats = ApplicationContext.FeatureManager.ConsumedSelfServiceSeats;
                if (ApplicationContext.FeatureManager.TotalSelfServiceSeats - consumedSelfServiceSeats > 0)
                {
                    licenseType = 1;
                }
                else
                {
                    Log.Info("The Self Service License limit has been exceeded. The user will be imported with No license.");
                    licenseType = 0;
                }
            }
            return licenseType;
        }

        /// <summary>
        /// Returns index 1 of the first record matching the name, or 0 when no record matches.
        /// </summary>
        private int GetRecordSequenceByName(int moduleSeq, string name)
        {
            int recordSeq = 0;
            IMData record = GetRecordByName(moduleSeq, name);
            if (record != null)
            {
                recordSeq = record[1];
            }
            return recordSeq;
        }

        /// <summary>
        /// Same as GetRecordSequenceByName, but the filter uses a field chosen by the caller.
        /// </summary>
        private int GetRecordSequenceByField(int moduleSeq, string fieldName, string fieldValue)
        {
            int recordSeq = 0;
            IMData record = GetRecordByField(moduleSeq, fieldName, fieldValue);
            if (record != null)
            {
                recordSeq = record[1];
            }
            return recordSeq;
        }

        /// <summary>
        /// Fetches records whose name field equals name and returns the first, or null when it is
        /// not an IMData. The field depends on the module; for module 18 quotes are stripped
        /// entirely, and otherwise each single quote is doubled, so O'Neil is matched as O''Neil.
        /// </summary>
        private IMData GetRecordByName(int moduleSeq, string name)
        {
            IMModule module = null;
            IMData records = null;
            string filter = "{0}='{1}'";
            string fieldName = "";
            module = Modules.GetModuleBySequence(moduleSeq) as IMModule;
            MLogicDriverClass logicDriver = new MLogicDriverClass();

            if (moduleSeq == 18)
            {
                fieldName = "[Login ID]";
                name = name.Replace("'", "");
            }
            else if (moduleSeq == User.ModuleSequence)
            {
                fieldName = "[Requestor ID]";
            }
            else if (moduleSeq == Department.ModuleSequence)
            {
                fieldName = "[Department Name]";
            }
            else if (moduleSeq == Location.ModuleSequence)
            {
                fieldName = "[Location Name]";
            }

            name = name.Replace("'", "''");
            filter = string.Format(filter, fieldName, name);
            records = new MData();
            logicDriver.Fetch(ApplicationContext.MerlinConnection, records, module, null, filter, null, null);
            return records[0] as IMData;
        }

        private IMData GetRecordByField(int moduleSeq, string fieldName, string fieldValue)
        {
            try
            {
                // Builds fieldName='value' with single quotes doubled; a null value leaves an
                // empty string between the quotes.
                string filter = string.Format("{0}='{1}'", fieldName, fieldValue?.Replace("'", "''"));
                IMData records = new MData();
                IMModule module = Modules.GetModuleBySequence(moduleSeq) as IMModule;
                new MLogicDriverClass().Fetch(ApplicationContext.MerlinConnection, records, module, null, filter, null, null);
                return records[0] as IMData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds records whose SID is in the given list and returns pairs of index 1 and the user
        /// id, read from index 8 for the User module and index 4 otherwise. fieldValue is placed
        /// inside in ('...') as given, so a single SID gives [Active Directory SID] in
        /// ('S-1-5-21-...').
        /// </summary>
        private List<KeyValuePair<int, string>> GetRecordsBySid(int moduleSeq, string fieldValue)
        {
            IMData records = new MData();
            IMData record = new MData();
            List<KeyValuePair<int, string>> users = new List<KeyValuePair<int, string>>();
            int userIdColumn = 4;
            try
            {
                string filter = string.Format("{0} in ('{1}')", DIRECTORY_SID_FIELD, fieldValue);
                IMModule module = Modules.GetModuleBySequence(moduleSeq) as IMModule;
                MLogicDriverClass logicDriver = new MLogicDriverClass();
                if (!DeleteUsersNotFoundInAD)
                {
                    // When users missing from the directory are kept, only records with [InActive]
                    // = 0 are matched.
                    filter += " AND [InActive] = 0 ";
                }
                logicDriver.Fetch(ApplicationContext.MerlinConnection, records, module, null, filter, null, null);

                if (moduleSeq == User.ModuleSequence)
                {
                    userIdColumn = 8;
                }

                for (int index = 0; index < records.Count; index++)
                {
                    record = records[index] as IMData;
                    users.Add(new KeyValuePair<int, string>(record[1], record[userIdColumn]));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return users;
        }

        /// <summary>
        /// Fetches by [SEQUENCE] and returns the record, or null when the first element is not an
        /// IMData.
        /// </summary>
        private IMData GetRecordBySequence(int moduleSeq, int recordSeq)
        {
            IMModule module = null;
            IMData records = null;
            module = Modules.GetModuleBySequence(moduleSeq) as IMModule;
            MLogicDriverClass logicDriver = new MLogicDriverClass();
            string filter = "[SEQUENCE]=" + recordSeq;
            records = new MData();
            logicDriver.Fetch(ApplicationContext.MerlinConnection, records, module, null, filter, null, null);
            if (records[0] is IMData)
            {
                return records[0] as IMData;
            }
            return null;
        }

        /// <summary>
        /// Prefixes the first label of ServerNameOrIp and a backslash unless the name already holds
        /// a backslash: jdoe on corp.local becomes corp\jdoe, while other\jdoe stays unchanged.
        /// </summary>
        private string GetWindowsUserName(string fieldValue)
        {
            string domainPrefix = ServerNameOrIp.Split('.')[0] + "\\";
            string windowsUserName = fieldValue;
            if (!windowsUserName.StartsWith(domainPrefix) && !windowsUserName.Contains("\\"))
            {
                windowsUserName = domainPrefix + windowsUserName;
            }
            return windowsUserName;
        }

        /// <summary>
        /// Formats a record as user id, a tab, last name, a comma, first name, a tab and the
        /// status. A DBNull first name falls back to the user id, a DBNull last name to a dash, and
        /// the status reads InActive only when its value converts to 1, giving for example jdoe,
        /// tab, Doe, John, tab, Active.
        /// </summary>
        private string GetUserDetailForLog(IMData data, ImportType importType)
        {
            string firstName = "";
            string lastName = "";
            string userId = "";
            string status = string.Empty;

            if (importType == ImportType.Technician)
            {
                userId = data[4];
                firstName = data[5].GetType().ToString() != "System.DBNull" ? data[5] : userId;
                lastName = data[7].GetType().ToString() != "System.DBNull" ? data[7] : "-";
                status = data[26].Equals(Missing.Value) ? "Active" : (Convert.ToInt32(data[26]).Equals(1) ? "InActive" : "Active");
            }
            else if (importType == ImportType.Requestor)
            {
                userId = data[8];
                firstName = data[9].GetType().ToString() != "System.DBNull" ? data[9] : userId;
                lastName = data[11].GetType().ToString() != "System.DBNull" ? data[11] : "-";
                status = data[59].Equals(Missing.Value) ? "Active" : (Convert.ToInt32(data[59]).Equals(1) ? "InActive" : "Active");
            }

            return string.Format("{0}\t{1}, {2}\t{3}", userId, lastName, firstName, status);
        }

        /// <summary>
        /// Builds the result table for one import type: a string column per mapped field sequence
        /// plus the license and SID columns, a key on the user-id column when mapped, then rows
        /// from every import item. dt and visitedGroups are reset first so nothing carries over
        /// from the other type; an unbound root gives an empty table without columns.
        /// </summary>
        private DataTable FetchData(ImportType importType)
        {
            Log.Info("FetchData() method started");
            string licenseColumn = TECHNICIANLICENSEFIELD;
            string sidColumn = TECHNICIANSIDCOLUMN;
            Dictionary<string, DataValue> importItems = technicianImportItems;
            List<KeyValuePair<string, string>> attributes = technicianAttributes;
            DirectoryEntry rootEntry = ActiveDirectory.ActiveDirectory.GetDirectoryEntry(ServerNameOrIp, Username, Password);
            dt = new DataTable("ADSIResult");
            visitedGroups.Clear();

            if (rootEntry != null)
            {
                if (importType == ImportType.Requestor)
                {
                    attributes = requestorAttributes;
                    importItems = requestorImportItems;
                    licenseColumn = REQUESTORLICENSEFIELD;
                    sidColumn = REQUESTORSIDCOLUMN;
                }

                string[] queryAttributes = GetQueryAttributesEntry(importType);
                DataColumn primaryKeyColumn;

                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    dt.Columns.Add(attribute.Key, typeof(string));
                }

                if (!dt.Columns.Contains(licenseColumn))
                {
                    dt.Columns.Add(licenseColumn, typeof(string));
                }

                if (!dt.Columns.Contains(sidColumn))
                {
                    dt.Columns.Add(sidColumn, typeof(string));
                }

                // The key column is 8 for requestors and 4 for technicians and exists only when a
                // field with that sequence is mapped; BuildDataRow uses it to drop a user reached
                // twice.
                primaryKeyColumn = dt.Columns.Cast<DataColumn>()
                    .FirstOrDefault(s => importType == ImportType.Requestor ? s.ColumnName.Equals("8") : s.ColumnName.Equals("4"));
                if (primaryKeyColumn != null)
                {
                    dt.PrimaryKey = new DataColumn[] { primaryKeyColumn };
                }

                foreach (string key in importItems.Keys)
                {
                    DataValue importItem = importItems[key];
                    string licenseAllocationType = importItems[key].LicenseAllocationType;
                    // The cleaned name is set on importItem before it is handed to
                    // GetDirectorySearcher and to FindByIdentity below.
                    importItem.ItemName = GetCleanADObjectName(importItem.ItemName);

                    using (DirectorySearcher searcher = ActiveDirectory.ActiveDirectory.GetDirectorySearcher(Username, Password, queryAttributes, importItem))
                    {
                        SearchResult searchResult = null;
                        if (searcher != null)
                        {
                            try
                            {
                                // A FindOne failure is logged and leaves searchResult null, which
                                // then counts as an item that could not be fetched.
                                searchResult = searcher.FindOne();
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("Error occurred while fetching the records :{0}", ex.Message));
                            }
                        }
                        else
                        {
                            Log.Debug("Unable to fetch the records, check the active directory configuration.");
                        }

                        if (searchResult != null)
                        {
                            // User and inetOrgPerson items yield one row; group items are expanded
                            // through the account-management API; any other class has its direct
                            // children passed to BuildUserDataRow.
                            if (importItem.ObjectClass == "user" || importItem.ObjectClass == "inetOrgPerson")
                            {
                                Log.Info("Fetching the user/inetOrgPerson");
                                BuildDataRow(searchResult.GetDirectoryEntry(), importType, licenseAllocationType);
                            }
                            else if (importItem.ObjectClass == "group")
                            {
                                Log.Info("Fetching the group members");
                                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, ServerNameOrIp, Username, Password))
                                {
                                    using (GroupPrincipal group = GroupPrincipal.FindByIdentity(context, importItem.ItemName))
                                    {
                                        if (group != null)
                                        {
                                            // GetMembers(true) also returns members of nested
                                            // groups, and OfType keeps only user principals, so
                                            // groups and computers among the members produce no
                                            // rows here.
                                            foreach (UserPrincipal member in group.GetMembers(true).OfType<UserPrincipal>())
                                            {
                                                Log.Info("4. Member:" + member.DistinguishedName);
                                                using (DirectoryEntry memberEntry = new DirectoryEntry(string.Format("LDAP://{0}/{1}", ServerNameOrIp, member.DistinguishedName), Username, Password))
                                                {
                                                    Log.Info("5. Building userdata");
                                                    BuildUserDataRow(memberEntry, importType, licenseAllocationType);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (DirectoryEntry child in searchResult.GetDirectoryEntry().Children)
                                {
                                    BuildUserDataRow(child, importType, licenseAllocationType);
                                }
                            }
                        }
                        else
                        {
                            // An item that returns nothing is noted in the report text as well as
                            // in the log.
                            directoryImportLog.AppendLine(string.Format("Unable to fetch data for import item: {0}{1}", importItem.ItemName, Environment.NewLine));
                            Log.Info(string.Format("Unable to fetch data for import item: {0}", importItem.ItemName));
                        }
                        // The searcher's root entry is disposed here, alongside the disposal of
                        // the searcher itself.
                        searcher?.SearchRoot.Dispose();
                    }
                }
            }
            rootEntry?.Dispose();
            Log.Info("FetchData() method finished.");
            return dt;
        }

        /// <summary>
        /// This function saves all imported user records.
        /// </summary>
        /// <param name="userData"></param>
        /// <param name="importType"></param>
        private void SaveData(DataTable userData, ImportType importType)
        {

            // Hands each row to SaveTechnician or SaveRequestor in table order.
            foreach (DataRow data in userData.Rows)
            {
                if (importType == ImportType.Technician)
                {
                    SaveTechnician(data);
                }
                else if (importType == ImportType.Requestor)
                {
                    SaveRequestor(data);
                }
            }
        }
        
        /// <summary>
        /// Appends one location's section to directoryImportLog: a separator, the quoted name, then
        /// success, failure and skip counts with their lists for technicians and requestors, and
        /// afterwards clears the six lists for the next location.
        /// </summary>
        private void GenerateImportLog(string domainName)
        {
            string importMessage = @"{0} record(s)" + Environment.NewLine;
            string noOfsuccessTechnicianMessage = string.Empty;
            string noOffailedTechnicianMessage = string.Empty;
            string noOfskippedTechnicianMessage = string.Empty;
            string techniciansMessage = Environment.NewLine + @"Name" + "\t" + "Full Name" + "\t" + "Status" + Environment.NewLine;
            string resultedMessage = "{0} successfully imported : {1} " + Environment.NewLine + "{0} failed to import: {2}" + Environment.NewLine + "{0} skipped in import: {3}";
            string partionLine = @"-------------------------------------------------------";
            int rowCount = 0;
            try
            {

                // The count is the number of newlines, one per AppendLine, so two imported users
                // give 2 record(s); the column header is added only when the count is above zero,
                // and skip lists never get one.
                rowCount = Regex.Matches(technicianSuccessImport.ToString(), "\n").Count;
                noOfsuccessTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOfsuccessTechnicianMessage += rowCount > 0 ? techniciansMessage : Environment.NewLine;
                noOfsuccessTechnicianMessage += technicianSuccessImport.ToString();

                rowCount = Regex.Matches(technicianFailedImport.ToString(), "\n").Count;
                noOffailedTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOffailedTechnicianMessage += rowCount > 0 ? techniciansMessage : Environment.NewLine;
                noOffailedTechnicianMessage += technicianFailedImport.ToString();

                rowCount = Regex.Matches(technicianSkippedImport.ToString(), "\n").Count;
                noOfskippedTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOfskippedTechnicianMessage += technicianSkippedImport.ToString();

                directoryImportLog.AppendLine(partionLine);
                directoryImportLog.AppendLine();

                directoryImportLog.AppendLine(String.Format("\"{0}\"", domainName));
                directoryImportLog.AppendLine(partionLine);
                directoryImportLog.AppendLine();

                directoryImportLog.AppendLine(string.Format(resultedMessage, "Technician(s)", noOfsuccessTechnicianMessage, noOffailedTechnicianMessage, noOfskippedTechnicianMessage));

                rowCount = Regex.Matches(requestorSuccessImport.ToString(), "\n").Count;
                noOfsuccessTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOfsuccessTechnicianMessage += rowCount > 0 ? techniciansMessage : Environment.NewLine;
                noOfsuccessTechnicianMessage += requestorSuccessImport.ToString();

                rowCount = Regex.Matches(requestorFailedImport.ToString(), "\n").Count;
                noOffailedTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOffailedTechnicianMessage += rowCount > 0 ? techniciansMessage : Environment.NewLine;
                noOffailedTechnicianMessage += requestorFailedImport.ToString();

                rowCount = Regex.Matches(requestorSkippedImport.ToString(), "\n").Count;
                noOfskippedTechnicianMessage = string.Format(importMessage, rowCount.ToString());
                noOfskippedTechnicianMessage += requestorSkippedImport.ToString();

                directoryImportLog.AppendLine();
                directoryImportLog.AppendLine(string.Format(resultedMessage, "Requestor(s)", noOfsuccessTechnicianMessage, noOffailedTechnicianMessage, noOfskippedTechnicianMessage));

                technicianSuccessImport.Clear();
                technicianFailedImport.Clear();
                technicianSkippedImport.Clear();

                requestorSuccessImport.Clear();
                requestorFailedImport.Clear();
                requestorSkippedImport.Clear();

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Converts the loaded technician mappings; Convert.ToInt32 throws on a FieldSeq that is
        /// not a number, and that exception reaches the caller.
        /// </summary>
        public List<FieldMapping> GetTechnicianFields()
        {

            List<FieldMapping> fields = new List<FieldMapping>();
            if (technicianFields != null)
            {
                foreach (DataValue field in technicianFields)
                {
                    fields.Add(new FieldMapping()
                    {
                        FieldSeq = Convert.ToInt32(field.FieldSeq),
                        ExternalName = field.ExternalName,
                    });
                }
            }
            return fields;
        }

        /// <summary>
        /// Same conversion for the requestor mappings.
        /// </summary>
        public List<FieldMapping> GetRequestorFields()
        {
            List<FieldMapping> fields = new List<FieldMapping>();
            if (requestorFields != null)
            {
                foreach (DataValue field in requestorFields)
                {
                    fields.Add(new FieldMapping()
                    {
                        FieldSeq = Convert.ToInt32(field.FieldSeq),
                        ExternalName = field.ExternalName,
                    });
                }
            }
            return fields;
        }

        /// <summary>
        /// Replaces both field sections and the groupSequence node of the selected location, empty
        /// when no group is given, then saves through UpdateActiveDirectoryXml. The return value of
        /// GetUpdatedXML is unused, so the save takes whatever GetInnerXml then holds. Returns
        /// true, or rethrows on failure.
        /// </summary>
        public bool SetFields(List<FieldMapping> techFields, List<FieldMapping> reqFields, int? selectedGroupSeq)
        {
            bool result = true;
            try
            {
                DirectoryImporterConfiguration.AddFieldSection(XmlSection.TechnicianFields, _selectedValidADLocation.Key, techFields);
                DirectoryImporterConfiguration.AddFieldSection(XmlSection.RequestorFields, _selectedValidADLocation.Key, reqFields);
                Dictionary<string, object> nodeInfo = new Dictionary<string, object>();
                nodeInfo.Add("groupSequence", selectedGroupSeq.HasValue ? selectedGroupSeq.Value.ToString() : "");
                DirectoryImporterConfiguration.GetUpdatedXML(_selectedValidADLocation.Key, nodeInfo);
                UpdateActiveDirectoryXml();
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        public int GetConfiguredGroupSeq()
        {
            return this.GroupSequence;
        }

        /// <summary>
        /// Lists the properties of the schema class named by UserObjectClass on the resolved
        /// server. Keys are positions in the schema collection, so after sorting by name they are
        /// out of order. Anonymous mode passes null credentials, and any error gives an empty list.
        /// </summary>
        public List<KeyValuePair<int, string>> GetActiveDirectoryUserFields()
        {
            try
            {
                List<KeyValuePair<int, string>> fields = new List<KeyValuePair<int, string>>();
                string userName = Username;
                string password = Password;
                if (UseAnonymousAuthentication)
                {
                    password = null;
                    userName = null;
                }

                string serverName = DirectorySearchHelper.GetADServerName(ServerNameOrIp, userName, password);
                ReadOnlyActiveDirectorySchemaPropertyCollection properties = ActiveDirectorySchemaClass
                    .FindByName(DirectorySearchHelper.GetDirectoryContext(DirectoryContextType.DirectoryServer, serverName, userName, password), UserObjectClass)
                    .GetAllProperties();

                foreach (ActiveDirectorySchemaProperty property in properties)
                {
                    fields.Add(new KeyValuePair<int, string>(properties.IndexOf(property), property.Name));
                }

                return fields.OrderBy(x => x.Value).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fetching schema for ActiveDirectory");
                return new List<KeyValuePair<int, string>>();
            }
        }

        /// <summary>
        /// Returns a dynamic object with lastRun, lastResult and isImporterRunning taken from the
        /// values loaded out of ImportSettings.
        /// </summary>
        public object GetDirectoryImportSettings()
        {
            dynamic settings = new ExpandoObject();
            settings.lastRun = LastRun;
            settings.lastResult = LastResult;
            settings.isImporterRunning = IsRunning;
            return settings;
        }

        /// <summary>
        /// Returns the root entry as item 1 plus one item per direct child of the first search hit;
        /// children carry their GUID as itemId, which GetChildNode takes to find them again. Errors
        /// are logged and give whatever was collected so far.
        /// </summary>
        public List<SelectionLicense> FetchGroupUsers()
        {
            List<SelectionLicense> items = new List<SelectionLicense>();
            try
            {
                using (DirectoryEntry rootEntry = ActiveDirectory.ActiveDirectory.GetDirectoryEntry(ServerNameOrIp, Username, Password))
                {
                    if (rootEntry != null)
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(rootEntry))
                        {
                            searcher.Filter = "(objectClass=*)";
                            SearchResult searchResult = searcher.FindOne();
                            if (searchResult != null)
                            {
                                string rootItemId = "1";
                                items.Add(new SelectionLicense()
                                {
                                    Name = rootEntry.Name,
                                    DisplayName = rootEntry.Name,
                                    ClassName = "",
                                    ParentId = null,
                                    itemId = rootItemId,
                                    leaf = false
                                });

                                using (DirectoryEntry resultEntry = searchResult.GetDirectoryEntry())
                                {
                                    foreach (DirectoryEntry child in resultEntry.Children)
                                    {
                                        using (child)
                                        {
                                            // The name drops the type prefix, so OU=Sales shows as
                                            // Sales, and the display text appends the schema class
                                            // in gray markup; leaf is true when the child has no
                                            // children.
                                            items.Add(new SelectionLicense()
                                            {
                                                Name = child.Name.Substring(child.Name.IndexOf('=') + 1),
                                                DisplayName = child.Name.Substring(child.Name.IndexOf('=') + 1) + " <h style=\"color:Gray\">(" + child.SchemaClassName + ")</h>",
                                                ClassName = child.SchemaClassName,
                                                ParentId = rootItemId,
                                                itemId = child.Guid.ToString(),
                                                leaf = !HasChild(child)
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.Debug(string.Format("Found nothing for '{0}'", rootEntry.Name));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fetch group and user for Selection and Licensing : " + ex.Message);
            }
            return items;
        }

        /// <summary>
        /// Finds the entry whose objectguid equals parentItemId and lists its direct children in
        /// the same shape as FetchGroupUsers. A parentItemId that is not a GUID, or one that finds
        /// nothing, ends in the catch with an empty or partial list.
        /// </summary>
        public List<SelectionLicense> GetChildNode(string parentItemId)
        {
            List<SelectionLicense> items = new List<SelectionLicense>();
            try
            {
                DirectoryEntry rootEntry = ActiveDirectory.ActiveDirectory.GetDirectoryEntry(ServerNameOrIp, Username, Password);
                if (rootEntry != null)
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(rootEntry, string.Format("((objectguid={0}))", GetBinaryStringFromGuid(parentItemId))))
                    {
                        foreach (DirectoryEntry child in searcher.FindOne().GetDirectoryEntry().Children)
                        {
                            items.Add(new SelectionLicense()
                            {
                                Name = child.Name.Substring(child.Name.IndexOf('=') + 1),
                                DisplayName = child.Name.Substring(child.Name.IndexOf('=') + 1) + " <h style=\"color:Gray\">(" + child.SchemaClassName + ")</h>",
                                ClassName = child.SchemaClassName,
                                ParentId = parentItemId,
                                itemId = child.Guid.ToString(),
                                leaf = !HasChild(child)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fetch child group and user for Selection and Licensing : " + ex.Message);
            }
            return items;
        }

        public bool GetDeleteUsersNotFoundInAD()
        {
            return DeleteUsersNotFoundInAD;
        }

        /// <summary>
        /// Turns the loaded technician import items into selection entries carrying name, license
        /// type, class and full path.
        /// </summary>
        public List<SelectionLicense> GetLicensingTechnicianFields()
        {
            List<SelectionLicense> items = new List<SelectionLicense>();
            if (technicianImportItems != null)
            {
                foreach (DataValue item in technicianImportItems.Values)
                {
                    items.Add(new SelectionLicense(item.ItemName, item.LicenseAllocationType, item.ObjectClass, item.FullPath));
                }
            }
            return items;
        }

        /// <summary>
        /// Same conversion for the requestor import items.
        /// </summary>
        public List<SelectionLicense> GetLicensingRequestorFields()
        {
            List<SelectionLicense> items = new List<SelectionLicense>();
            if (requestorImportItems != null)
            {
                foreach (DataValue item in requestorImportItems.Values)
                {
                    items.Add(new SelectionLicense(item.ItemName, item.LicenseAllocationType, item.ObjectClass, item.FullPath));
                }
            }
            return items;
        }

        /// <summary>
        /// Rebuilds both import-item sections of the selected location and its
        /// deleteUsersNotFoundInAD node, then saves the in-memory XML. Each selection's ItemPath is
        /// resolved by GetSelectedGroupFullPath, one directory search per item, and is empty when
        /// no match is found.
        /// </summary>
        public bool SetGroupAndLicensing(List<SelectionLicense> techSelectionSettings, List<SelectionLicense> ReqSelectionSettings, bool deleteUsersNotFoundInAD)
        {
            bool result = true;
            try
            {
                List<DataValue> technicianItems = new List<DataValue>();
                List<DataValue> requestorItems = new List<DataValue>();
                Dictionary<string, object> nodeInfo;

                foreach (SelectionLicense selection in techSelectionSettings)
                {
                    technicianItems.Add(new DataValue()
                    {
                        ObjectClass = selection.ClassName,
                        ItemPath = GetSelectedGroupFullPath(selection.ClassName, selection.Name, selection.FullPath),
                        ItemName = selection.Name,
                        LicenseAllocationType = selection.LicenseType,
                        FullPath = selection.FullPath
                    });
                }

                foreach (SelectionLicense selection in ReqSelectionSettings)
                {
                    requestorItems.Add(new DataValue()
                    {
                        ObjectClass = selection.ClassName,
                        ItemPath = GetSelectedGroupFullPath(selection.ClassName, selection.Name, selection.FullPath),
                        ItemName = selection.Name,
                        LicenseAllocationType = selection.LicenseType,
                        FullPath = selection.FullPath
                    });
                }

                DirectoryImporterConfiguration.AddSelectionAndLicenceSection(XmlSection.TechnicianImportItems, _selectedValidADLocation.Key, technicianItems);
                DirectoryImporterConfiguration.AddSelectionAndLicenceSection(XmlSection.RequestorImportItems, _selectedValidADLocation.Key, requestorItems);
                nodeInfo = new Dictionary<string, object>();
                nodeInfo.Add("deleteUsersNotFoundInAD", deleteUsersNotFoundInAD);
                DirectoryImporterConfiguration.GetUpdatedXML(_selectedValidADLocation.Key, nodeInfo);
                UpdateActiveDirectoryXml();
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }
        #endregion Import Functionality

        /// <summary>
        /// Chooses the field lists, table columns and save method used for technicians or for
        /// requestors.
        /// </summary>
        private enum ImportType
        {
            Technician,
            Requestor
        }
        /// <summary>
        /// GetLicenseType compares the stored license strings with these names through ToString, so
        /// the names must equal the strings held in the import items.
        /// </summary>
        private enum LicenseAllocationType
        {
            None,
            SelfService,
            Concurrent,
            Named
        }
    }
}
