/*
 * Keeps one parsed importer configuration document, and optionally a default template document, in
 * static fields, and reads and edits sections of it. Init parses the text into _xmlDoc. Readers
 * build a path with GetXmlSectionXPath, select the section's child elements, and turn them into
 * dictionaries or lists of DataValue. Writers replace or append child elements, and several return
 * _xmlDoc.InnerXml so the caller can store the edited text. The location methods add, rename and
 * delete a named section under DirectoryLocation together with a matching flag element under
 * locationList; CreateCopyofXmlNode also needs the two-argument Init, because it copies from the
 * default document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    /// Static, so one configuration document is shared by every caller in the process, and each
    /// Init replaces it for all of them.
    /// </summary>
    internal static class DirectoryImporterConfiguration
    {
        private static string _configxml = null;
        /// <summary>
        /// Null until an Init succeeds. CheckInitialization and the null checks in
        /// GetXmlSectionNodeList and GetXmlSectionNode test this field.
        /// </summary>
        private static XmlDocument _xmlDoc = null;
        /// <summary>
        /// When true, GetXmlSectionXPath adds one extra "/section" step to every path it builds.
        /// </summary>
        private static bool _loadDefaultXML = false;
        /// <summary>
        /// Guards the document fields. Section readers, section writers and both Init overloads
        /// take it.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// These attribute names must match the stored XML, because the same constants are used to
        /// write attributes in the Add methods and to read them back in GetImportItemSection and
        /// GetFieldSection.
        /// </summary>
        private const string ColumnNameAttributeName = "columnName";
        private const string ExternalNameAttributeName = "externalName";
        private const string ObjectClassAttributeName = "objectClass";
        private const string ItemPathAttributeName = "itemPath";
        private const string ItemNameAttributeName = "itemName";
        private const string LicenseAllocationTypeAttributeName = "licenseAllocationType";
        private const string FullPathAttributeName = "fullPath";
        private const string FieldSeqAttributeName = "fieldSeq";
        private const string fieldElementName = "field";
        /// <summary>
        /// Gives element names item0, item1, item2 and so on, one per value in
        /// AddSelectionAndLicenceSection.
        /// </summary>
        private const string itemElementNameFormat = "item{0}";

        /// <summary>
        /// Only GetUpdatedXML calls this. GetXmlSectionNodeList and GetXmlSectionNode instead
        /// return null when no document is loaded, and their callers then return an empty result.
        /// </summary>
        private static void CheckInitialization()
        {
            if (_xmlDoc == null)
            {
                throw new Exception("Use Init() of Directory Importer Configuration class before use.");
            }
        }

        private static XmlNodeList GetXmlSectionNodeList(XmlSection section, string sectionName = "")
        {
            XmlNodeList nodes = null;

            if (_xmlDoc != null)
            {
                nodes = _xmlDoc.SelectNodes(GetXmlSectionXPath(sectionName, section, true));
            }

            return nodes;
        }

        /// <summary>
        /// Selects the section element itself rather than its children. If several elements match,
        /// the first in document order is returned.
        /// </summary>
        private static XmlNode GetXmlSectionNode(XmlSection xmlSection, string sectionName = "")
        {
            XmlNode sectionNode = null;
         
            if (_xmlDoc != null)
            {
                sectionNode = _xmlDoc.SelectSingleNode(GetXmlSectionXPath(sectionName, xmlSection));
            }
            
            return sectionNode;
        }

        /// <summary>
        /// Builds a map from child element name to its text. Only NodeText is set. When two
        /// children share a name, the first one is kept. There is no document or no such section,
        /// the result is empty.
        /// </summary>
        private static Dictionary<string, DataValue> GetXmlSectionNodeValues(XmlSection xmlSection)
        {
            Dictionary<string, DataValue> list = new Dictionary<string, DataValue>();

            lock (_lockObj)
            {
                // GetXmlSectionNodeList does not lock on its own, so it runs here under the
                // caller's lock.
                XmlNodeList nodes = GetXmlSectionNodeList(xmlSection);
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        string key = node.Name;
                        if (!list.ContainsKey(key))
                        {
                            list.Add(key, new DataValue { NodeText = node.InnerText });
                        }
                    }
                }
            }

            return list;
        }

        public static string GetXmlSectionXPath(string parentSection, XmlSection xmlSection, bool selectMultipleNode= false)
        {
            StringBuilder sb = new StringBuilder();

            // initial parent section node
            sb.Append(xmlSection == XmlSection.ImportSettings ? "/configuration/rampComponent" : "/configuration/rampComponent/section");
            // extra section node if read default xml file
            if (_loadDefaultXML)
            {
                // A default file nests its sections one level deeper, so every path gains another
                // unnamed step.
                sb.Append("/section");
            }
            // need extra parent node name to tell which page/tab the xml node value belongs
            if (xmlSection == XmlSection.RequestorFields || xmlSection == XmlSection.TechnicianFields || xmlSection == XmlSection.TechnicianImportItems || xmlSection == XmlSection.RequestorImportItems)
            {
                // Only these four sections are grouped under a parent section named by
                // parentSection. For every other section, parentSection is ignored.
                sb.Append($"/section[@name=\"{parentSection}\"]");
            }
            // selected the xml sub section node
            if (!selectMultipleNode)
            {
                return sb.Append($"/section[@name=\"{xmlSection}\"]").ToString();
            }
            else
            // selected the xml section contain multiple section node
            {
                return sb.Append($"/section[@name=\"{xmlSection}\"]/*").ToString();
            }
        }

        /// <summary>
        /// Use to init the .Net configuration from the xml text.
        /// </summary>
        /// <param name="configxml"></param>
        internal static void Init(string configxml, bool loadDefault=false)
        {
            lock (_lockObj)
            {
                // _loadDefaultXML is set under the same lock as the document, so readers never
                // combine a new document with the old flag.
                // The text is loaded before it replaces the document, so text that is not well
                // formed leaves the document as it was.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(configxml);
                _xmlDoc = xmlDoc;
                _configxml = configxml;
                // This overload does not touch _defaultXmlDoc, so a template loaded earlier by the
                // two-argument Init stays in place.
                _loadDefaultXML = loadDefault;
            }
        }

        /// <summary>
        /// Copies the template section named fromSectionName from the default document's
        /// Mapping/ActiveDirectory section into DirectoryLocation, renames the copy to
        /// newSectionName, and adds the element &lt;newSectionName&gt;true&lt;/newSectionName&gt;
        /// to locationList. If either parent or the template is not found, nothing changes.
        /// _defaultXmlDoc is set only by the two-argument Init, so before that call the first line
        /// throws NullReferenceException.
        /// </summary>
        internal static void CreateCopyofXmlNode(string fromSectionName,string newSectionName)
        {
            var defaultXmlNode = _defaultXmlDoc.SelectSingleNode("/configuration/rampComponent/section[@name=\"Mapping\"]/section[@name=\"ActiveDirectory\"]");
            var locationXmlNode = _xmlDoc.SelectSingleNode($"/configuration/rampComponent/section[@name=\"DirectoryLocation\"]");
            if (defaultXmlNode!=null && locationXmlNode != null)
            {
                // The path starts at defaultXmlNode, so the match is one of its descendants.
                var fromXmlNode = defaultXmlNode.SelectSingleNode((".//section[@name=\"" + fromSectionName + "\"]"));
                // A leading "//" searches the whole document that the node belongs to, not only
                // below locationXmlNode. The first locationList section in document order is used.
                var locationListXmlNode = locationXmlNode.SelectSingleNode("//section[@name=\"locationList\"]");
                if (fromXmlNode != null && locationListXmlNode != null)
                {
                    XmlElement fieldNode = null;
                    // The location name becomes an element name, so it must be a valid XML name or
                    // CreateElement throws XmlException.
                    fieldNode = _xmlDoc.CreateElement(newSectionName);
                    fieldNode.InnerText = "true";

                    locationListXmlNode.AppendChild(fieldNode);

                    // The rename is made on the imported copy, so the default document keeps its
                    // template for the next location.
                    XmlNode copyXmlNode = _xmlDoc.ImportNode(fromXmlNode, true);
                    // The template was matched by its name attribute, so the copy is sure to carry
                    // that attribute.
                    copyXmlNode.Attributes["name"].Value = newSectionName;
                    locationXmlNode.AppendChild(copyXmlNode);
                }
            }
        }

        /// <summary>
        /// Renames a location in two places. The list entry named origLocationName is removed and a
        /// new entry with text "true" is appended, so the renamed entry moves to the end of
        /// locationList and its flag is reset to true. The section's name attribute is then set to
        /// newLocationName. If the section or locationList is not found, nothing changes.
        /// </summary>
        internal static void UpdateLocationXmlNode(string origLocationName, string newLocationName)
        {
            var locationXmlNode = _xmlDoc.SelectSingleNode($"/configuration/rampComponent/section[@name=\"DirectoryLocation\"]");
            if (locationXmlNode != null)
            {
                // The leading "//" searches the whole document, so this finds the first section
                // anywhere whose name equals origLocationName.
                var fromXmlNode = locationXmlNode.SelectSingleNode(("//section[@name=\"" + origLocationName + "\"]"));
                var locationListXmlNode = locationXmlNode.SelectSingleNode("//section[@name=\"locationList\"]");
                if (fromXmlNode != null && locationListXmlNode != null)
                {
                    // This path is absolute; it selects the element named origLocationName that is
                    // a child of locationList.
                    var removeNode = locationListXmlNode.SelectSingleNode("//section[@name=\"locationList\"]/" + origLocationName);
                    if (removeNode != null)
                    {
                        locationListXmlNode.RemoveChild(removeNode);
                    }
                    XmlElement fieldNode = null;
                    fieldNode = _xmlDoc.CreateElement(newLocationName);
                    fieldNode.InnerText = "true";

                    locationListXmlNode.AppendChild(fieldNode);

                    fromXmlNode.Attributes["name"].Value = newLocationName;
                }
            }
        }

        /// <summary>
        /// Returns the serialized document whether or not anything was removed, so the caller can
        /// always store the result.
        /// </summary>
        internal static string DeleteLocationNode(string locationName)
        {
            var locationXmlNode = _xmlDoc.SelectSingleNode($"/configuration/rampComponent/section[@name=\"DirectoryLocation\"]");
            if (locationXmlNode != null)
            {
                // RemoveChild further down requires this match to be a direct child of the
                // DirectoryLocation section. Otherwise it throws ArgumentException.
                var removeNode = locationXmlNode.SelectSingleNode("//section[@name=\"" + locationName + "\"]");
                var locationListXmlNode = locationXmlNode.SelectSingleNode("//section[@name=\"locationList\"]");

                if (removeNode != null)
                {
                    // The list entry, a child of locationList named locationName, is removed
                    // before its section; a section without an entry is removed too.
                    var listEntryNode = locationListXmlNode.SelectSingleNode(locationName);
                    if (listEntryNode != null)
                    {
                        locationListXmlNode.RemoveChild(listEntryNode);
                    }

                    locationXmlNode.RemoveChild(removeNode);
                }
            }
            // Throws NullReferenceException if no Init has run.
            return _xmlDoc.InnerXml;
        }

        /// <summary>
        /// Use to get the xml node list of the config file
        /// </summary>
        /// <returns>Dictionary key is the node name, node value converted to a boolean</returns>
        internal static Dictionary<string, bool> GetLocationListSection()
        {
            // Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
            // whitespace ignored. Any other text throws FormatException, which ends the whole
            // read. When names repeat, the first entry wins.
            Dictionary<string, bool> list = new Dictionary<string, bool>();

            lock (_lockObj)
            {
                // LocationList is not ImportSettings, so its path starts at
                // /configuration/rampComponent/section.
                XmlNodeList nodes = GetXmlSectionNodeList(XmlSection.LocationList);
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        string key = node.Name;
                        if (!list.ContainsKey(key))
                        {
                            list.Add(key, Convert.ToBoolean(node.InnerText));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The out flag is the inverse of the result: true exactly when locationList is missing,
        /// which tells the caller the current XML needs it added.
        /// </summary>
        internal static bool CheckLocationListAvailability(out bool updateCurrentXml)
        {
            var locationListSectionAvail = CheckSectionAvailability("section[@name=\"locationList\"]");
            updateCurrentXml = !locationListSectionAvail;
            return locationListSectionAvail;
        }

        private static bool CheckSectionAvailability(string nodePath)
        {
            // nodePath is relative to the DirectoryLocation section, so locationList counts as
            // present only if it is a direct child there. Unlike GetXmlSectionXPath, this path
            // ignores _loadDefaultXML.
            var xmlNode = _xmlDoc.SelectSingleNode("/configuration/rampComponent/section[@name=\"" + XmlSection.DirectoryLocation + "\"]/" + nodePath);
            return xmlNode != null;
        }

        /// <summary>
        /// Use to get the xml node list of the config file
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns>Dictionary key is the node name, node value stored in the data value</returns>
        internal static Dictionary<string, DataValue> GetDomainSection(string sectionName)
        {
            // The section built from sectionName is read like ImportSettings: element names mapped
            // to text, with no attributes.
            return GetXmlSectionNodeValues(XmlSection.CreateNewXmlSection(sectionName));
        }

        /// <summary>
        /// Reads eight attributes and the text of each child into a DataValue. A missing attribute
        /// leaves its field null. With useFieldSeqAsKey, a child without fieldSeq gives a null key,
        /// and ContainsKey then throws ArgumentNullException. For a duplicate key, the first child
        /// is kept.
        /// </summary>
        internal static Dictionary<string, DataValue> GetImportItemSection(string parentSectinName, XmlSection section, bool useFieldSeqAsKey=false)
        {
            Dictionary<string, DataValue> d = new Dictionary<string, DataValue>();

            lock (_lockObj)
            {
                XmlNodeList nodes = GetXmlSectionNodeList(section, parentSectinName);
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        try
                        {
                            string columnName = null, externalName = null, fieldSeq = null,objectClass=null;
                            string itemPath = null, itemName = null, licenseAllocationType = null, fullPath = null;
                            if (node.Attributes[ColumnNameAttributeName] != null)
                            {
                                columnName = node.Attributes[ColumnNameAttributeName].Value; ;
                            }

                            if (node.Attributes[ExternalNameAttributeName] != null)
                            {
                                externalName = node.Attributes[ExternalNameAttributeName].Value;
                            }

                            if (node.Attributes[FieldSeqAttributeName] != null)
                            {
                                fieldSeq = node.Attributes[FieldSeqAttributeName].Value;
                            }

                            if (node.Attributes[ObjectClassAttributeName] != null)
                            {
                                objectClass = node.Attributes[ObjectClassAttributeName].Value;
                            }

                            if (node.Attributes[ItemPathAttributeName] != null)
                            {
                                itemPath = node.Attributes[ItemPathAttributeName].Value;
                            }

                            if (node.Attributes[ItemNameAttributeName] != null)
                            {
                                itemName = node.Attributes[ItemNameAttributeName].Value;
                            }

                            if (node.Attributes[LicenseAllocationTypeAttributeName] != null)
                            {
                                licenseAllocationType = node.Attributes[LicenseAllocationTypeAttributeName].Value;
                            }

                            if (node.Attributes[FullPathAttributeName] != null)
                            {
                                fullPath = node.Attributes[FullPathAttributeName].Value;
                            }

                            // Item sections written by AddSelectionAndLicenceSection come back
                            // keyed item0, item1 and so on.
                            string key = node.Name;
                            if (useFieldSeqAsKey)
                            {
                                key = fieldSeq;
                            }

                            if (!d.ContainsKey(key))
                            {
                                d.Add(key, new DataValue { ColumnName = columnName, ExternalName = externalName, FieldSeq = fieldSeq, NodeText = node.InnerText, ObjectClass=objectClass, ItemPath = itemPath, ItemName = itemName, LicenseAllocationType = licenseAllocationType, FullPath = fullPath });
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            } 

            return d;
        }

        /// <summary>
        /// ImportSettings is the one section placed directly under rampComponent.
        /// </summary>
        internal static Dictionary<string, DataValue> GetImportSettingSection()
        {
            return GetXmlSectionNodeValues(XmlSection.ImportSettings);
        }

        /// <summary>
        /// Used to get specific section lists
        /// </summary>
        /// <param name="parentSectionNode"></param>
        /// <param name="section"></param>
        /// <returns>List of DataValue that contains all the xml value</returns>
        internal static List<DataValue> GetFieldSection(string parentSectionNode, XmlSection section)
        {
            List<DataValue> d = new List<DataValue>();
            
            lock (_lockObj)
            {
                XmlNodeList nodes = GetXmlSectionNodeList(section, parentSectionNode);
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        try
                        {
                            string columnName = null, externalName = null, fieldSeq = null;

                            if (node.Attributes[ColumnNameAttributeName] != null)
                            {
                                columnName = node.Attributes[ColumnNameAttributeName].Value;
                            }

                            if (node.Attributes[ExternalNameAttributeName] != null)
                            {
                                externalName = node.Attributes[ExternalNameAttributeName].Value;
                            }

                            if (node.Attributes[FieldSeqAttributeName] != null)
                            {
                                fieldSeq = node.Attributes[FieldSeqAttributeName].Value;
                            }

                            d.Add(new DataValue { ColumnName=columnName, ExternalName=externalName, FieldSeq=fieldSeq });
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }

            return d;
        }

        /// <summary>
        /// Update node text
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        internal static string GetUpdatedXML(string sectionName, dynamic values)
        {
            lock (_lockObj)
            {
                CheckInitialization();

                // The literal "ImportSettings" is the only name resolved at the top level; every
                // other name is looked up under DirectoryLocation. These paths ignore
                // _loadDefaultXML.
                string xPathCommon = sectionName == "ImportSettings" ? $"/configuration/rampComponent/section[@name=\"{sectionName}\"]" : $"/configuration/rampComponent/section[@name=\"DirectoryLocation\"]/section[@name=\"{sectionName}\"]";

                foreach (var value in values)
                {
                    if (value.Value != null)
                    {
                        // The key is used as an element step in the path, so it must be a plain
                        // element name.
                        string xPath = $"{xPathCommon}/{value.Key}";
                        dynamic node = _xmlDoc.SelectSingleNode(xPath);
                        if (node == null)
                        {
                            var parentNode = _xmlDoc.SelectSingleNode(xPathCommon);
                            if (parentNode == null)
                            {
                                node = null;
                            }
                            else
                            {
                                // AppendChild returns the node it added, so node now refers to the
                                // new empty element and receives the text below.
                                node = parentNode.AppendChild(_xmlDoc.CreateElement(value.Key));
                            }
                        }

                        if (node != null)
                        {
                            // The text comes from the value's ToString; for example, a bool true
                            // is stored as "True", which Convert.ToBoolean reads back as true.
                            node.InnerText = value.Value.ToString();
                        }
                    }
                }

                return _xmlDoc.InnerXml;
            }
        } 

        /// <summary>
        /// Replaces all children of the section with one &lt;field&gt; element per mapping, in list
        /// order. If the section is not found, nothing changes. Only fieldSeq and externalName are
        /// written, so a later GetFieldSection read returns null ColumnName for these fields.
        /// </summary>
        internal static void AddFieldSection(XmlSection section, string sectionName, List<FieldMapping> values)
        {
            lock (_lockObj)
            {
                XmlNode root = GetXmlSectionNode(section, sectionName);

                if (root != null)
                {
                   // remove all child nodes under the root node
                    List<XmlNode> list = new List<XmlNode>();

                    foreach (XmlNode node in root.ChildNodes)
                    {
                        list.Add(node);
                    }

                    foreach (XmlNode node in list)
                    {
                        node.ParentNode.RemoveChild(node);
                    }

                    // add in all the fields
                    foreach (FieldMapping fieldMapping in values)
                    {
                       
                        XmlElement fieldNode = null;
                        fieldNode = _xmlDoc.CreateElement(fieldElementName);
                        
                        fieldNode.SetAttribute(FieldSeqAttributeName, Convert.ToString(fieldMapping.FieldSeq));
                        fieldNode.SetAttribute(ExternalNameAttributeName, fieldMapping.ExternalName);
                        
                        root.AppendChild(fieldNode);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all children with elements named by position, each carrying five attributes.
        /// Example: three values give item0, item1 and item2. If the section is not found, nothing
        /// changes.
        /// </summary>
        internal static void AddSelectionAndLicenceSection(XmlSection section, string sectionName, List<DataValue> values)
        {
            lock (_lockObj)
            {
                XmlNode root = GetXmlSectionNode(section, sectionName);

                if (root != null)
                {
                    XmlElement itemNode = null;
                    int itemIndex = 0;

                    //Removing any existing child elements
                    List<XmlNode> list = new List<XmlNode>();
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        list.Add(node);
                    }
                    foreach (XmlNode node in list)
                    {
                        node.ParentNode.RemoveChild(node);
                    }

                    // add in all the fields
                    foreach (DataValue dataValue in values)
                    {
                        itemNode = _xmlDoc.CreateElement(string.Format(itemElementNameFormat, itemIndex));
                        itemNode.SetAttribute(ObjectClassAttributeName, dataValue.ObjectClass);
                        itemNode.SetAttribute(ItemPathAttributeName, dataValue.ItemPath);
                        itemNode.SetAttribute(ItemNameAttributeName, dataValue.ItemName);
                        itemNode.SetAttribute(LicenseAllocationTypeAttributeName, dataValue.LicenseAllocationType);
                        itemNode.SetAttribute(FullPathAttributeName, dataValue.FullPath);

                        root.AppendChild(itemNode);
                        itemIndex++;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the serialized document, including every edit made since the last Init. Throws
        /// NullReferenceException before any Init.
        /// </summary>
        internal static string GetInnerXml()
        {
            lock (_lockObj)
            {
                return _xmlDoc.InnerXml;
            }
        }

        /// <summary>
        /// Set only by the two-argument Init, and read only by CreateCopyofXmlNode.
        /// </summary>
        private static XmlDocument _defaultXmlDoc = null;
        private static string _defaultConfigxml = null;

        /// <summary>
        /// Use to init .Net configuration with 2 separate xml file
        /// </summary>
        /// <param name="configxml"></param>
        /// <param name="defaultConfigxml"></param>
        internal static void Init(string configxml, string defaultConfigxml)
        {
            lock (_lockObj)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(configxml);
                XmlDocument defaultXmlDoc = new XmlDocument();
                defaultXmlDoc.LoadXml(defaultConfigxml);
                _xmlDoc = xmlDoc;
                _configxml = configxml;
                _defaultXmlDoc = defaultXmlDoc;
                _defaultConfigxml = defaultConfigxml;
                // The flag is cleared because the default document is kept separately and is
                // reached only through CreateCopyofXmlNode's fixed path, so current-document paths
                // need no extra section step.
                _loadDefaultXML = false;
            }
        }
    }
} 
