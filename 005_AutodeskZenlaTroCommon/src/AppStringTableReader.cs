using System;
using System.Windows;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// This class encapsulates the ability to read application strings from a
    /// string table file. An instance of a class maintains a reference to each
    /// string table type.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class AppStringTableReader
    {

        //
        // Prefixes and element names associated with the StringTableType enum
        //

        static readonly string[] IdAttributePrefixes =
        {
            "$$dn-",                             // ClassNameOrProperty
            "$$pl-",                             // PickListName
            "$$plv-",                            // PickListValue
            "$$pld-",                            // PickListDescription
            "$$pdetails-",                       // ProjectCategory
            "$$pprops-",                         // ProjectProperty
            "$$preports-",                       // ProjectReport
            "$$dwg-",                            // DrawingCategoryOrProperty
            "$$tfn-",                            // TagFormatName
            "$$as-",                             // AnnotationStyleName
            "$$gs-",                             // GraphicalStyleName
            "$$dhist-",                          // DrawingWorkHistory
            "$$dag-",                            // DrawingAutogenName
            "$$dagd-",                           // DrawingAutogenDescription
            "$$pag-",                            // ProjectAutogenName
            "$$pagd-",                           // ProjectAutogenDescription
            "$$dn-",                            //Tables3d
            "$$tfn-",                           //TagFormatName3d
            "$$pl-",                            //PickListName3d
            "$$plv-",                           //PickLIstValue3d
            "$$pld-",                           //PickListDescription3d
            "$$jd-",                            //JointDescription3d

        };

        /// <summary>
        /// Entry i names the XML element that holds the data nodes for enum value i; several types
        /// share an element and are told apart by their id prefix.
        /// </summary>
        static readonly string[] XmlElementNames =
        {
            "Tables",                           // ClassNameOrProperty
            "Tables",                           // PickListName
            "Tables",                           // PickListValue
            "Tables",                           // PickListDescription
            "PnPProjectDetails",                // ProjectCategory
            "PnPProjectProperties",             // ProjectProperty
            "PnPProjectReports",                // ProjectReport
            "PnPDrawings",                      // DrawingCategoryOrProperty
            "PnPTagFormats",                    // TagFormatName
            "PnPStyles",                        // AnnotationStyleName
            "PnPStyles",                        // GraphicalStyleName
            "PnPDwgHistoryStatus",              // DrawingWorkHistory
            "PnPAutogen",                       // DrawingAutogenName
            "PnPAutogen",                       // DrawingAutogenDescription
            "PnPAutogen",                       // ProjectAutogenName
            "PnPAutogen",                       // ProjectAutogenDescription
            "Tables3d",                         //Tables3d
            "PnPTagFormats3d",                  //TagFormatName3d
            "Tables3d",
            "Tables3d",
            "Tables3d",
            "Tables3d"
        };


        /// <summary>
        /// Enumeration of the application string table types. This order of this enum must
        /// exactly match the IdAttributePrefixes and XmlElementNames arrays.
        /// </summary>
        public enum StringTableType
        {
            /// <summary>
            /// The numeric value of each member indexes IdAttributePrefixes, XmlElementNames and
            /// the three dictionary lists, so members may only be appended together with matching
            /// array entries.
            /// </summary>
            ClassNameOrProperty,
            PickListName,
            PickListValue,
            PickListDescription,
            ProjectCategory,
            ProjectProperty,
            ProjectReport,
            DrawingCategoryOrProperty,
            TagFormatName,
            AnnotationStyleName,
            GraphicalStyleName,
            DrawingWorkHistory,
            DrawingAutogenName,
            DrawingAutogenDescription,
            ProjectAutogenName,
            ProjectAutogenDescription,
            Tables3d,
            TagFormatName3d,
            PickListName3d,
            PickListValue3d,
            PickListDescription3d,
            JointDescription3d,
            // Names the parts repository uses for the 3d display names of its table columns
            // and part types; they share the Tables3d entries.
            TABLECOLUMN = Tables3d,
            EngineeringItem = Tables3d
        }

        #region Private Data Members


        // Each string table type has its own corresponding string table
        private List<Dictionary<string, string>> m_stringTablesMain = new List<Dictionary<string, string>>();
        /// <summary>
        /// Holds the customization edits, including unsaved ones; FindLocalizedString and
        /// FindGlobalString consult it before the main table.
        /// </summary>
        private List<Dictionary<string, string>> m_stringTablesCust = new List<Dictionary<string, string>>();
        /// <summary>
        /// Snapshot of the customization tables as of the last load or save; CancelStringTablesEdit
        /// restores from it.
        /// </summary>
        private List<Dictionary<string, string>> m_stringTablesCustTemp = new List<Dictionary<string, string>>();
        /// <summary>
        /// Last-write times recorded at load, compared by assertLatestXmlState to detect files
        /// changed on disk.
        /// </summary>
        private System.DateTime m_timeStampMain;
        private System.DateTime m_timeStampCust;

        XmlDocument xmlDocCust = new XmlDocument();
        XmlDocument xmlDocCustTemp = null;
        XmlDocument xmlDocMain = new XmlDocument();

        string m_mainFile = String.Empty;
        string m_customFile = String.Empty;
        const string EXT_XML = ".xml";
        /// <summary>
        /// Name of a standard whose Overrides section is applied on top of the "Tables" element at
        /// load; it takes effect only on the next load.
        /// </summary>
        private string m_override = String.Empty;

        const string PNP_SYS_PREFIX = "PnP";

        #endregion


        #region Properties

        /// <summary>
        /// String table file to load and read from. Setting this property will force the read to
        /// be triggered immediately.
        /// </summary>
        public string TranslationFile
        {
            get
            {
                return m_mainFile;
            }
            set
            {
                m_mainFile = value;
                // Reloads the main tables immediately; an empty or missing file leaves the
                // previous contents in place.
                Load(true);
            }
        }

        /// <summary>
        /// Customization string table file to load and read from. Setting this property will force the read to
        /// be triggered immediately.
        /// </summary>
        public string CustomizationFile
        {
            get
            {
                return m_customFile;
            }
            set
            {
                // Load(false) only reads existing files; a new or unreadable file gets an empty
                // MsgList root so later edits have a DocumentElement to attach to.
                m_customFile = value;

                // If the load fails, then create an empty document
                if (!Load(false) && ( xmlDocCust.DocumentElement == null ))
                {
                    XmlNode node = xmlDocCust.CreateElement("MsgList");
                    xmlDocCust.AppendChild(node);
                    xmlDocCustTemp = (XmlDocument)xmlDocCust.Clone();
                }
            }
        }

        public string Override
        {
            get 
            {
                return m_override;
            }
            set
            {
                m_override = value;
                }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///  Creates an empty main, customization and temporary string table
        ///  for each StringTableType.
        /// </summary>
        public AppStringTableReader()
        {
            // The type count comes from the enum, so every StringTableType value has a main,
            // customization and snapshot dictionary at its index.
            try
            {
                // Create a Dictionary set for each type
                int numTypes = Enum.GetValues(typeof(StringTableType)).Length;
                for (int i = 0; i < numTypes; i++)
                {
                    m_stringTablesMain.Add(new Dictionary<string, string>());
                    m_stringTablesCust.Add(new Dictionary<string, string>());
                    m_stringTablesCustTemp.Add(new Dictionary<string, string>());
                }

        }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Writes the customization document when the file can be opened for writing, otherwise
        /// warns the user; in both cases the snapshot is refreshed, so a later cancel keeps these
        /// edits in memory.
        /// </summary>
        public bool SaveStringTables()
        {
            string msg = m_customFile + " " + PnPCommonMgdRes.IS_READONLY;

            try
            {
                // Save any changes made to the customization file
                if (!isFileReadOnly(m_customFile))
                {
                    xmlDocCust.Save(m_customFile);
                    // Recording the new write time stops assertLatestXmlState from reloading the
                    // file just saved.
                    m_timeStampCust = File.GetLastWriteTime(m_customFile);
                }
                else
                {
                    System.Windows.MessageBox.Show(msg, PnPCommonMgdRes.UNSAVED_DATA, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Update temporary local cache dictionary
                for (int i = 0; i < m_stringTablesCustTemp.Count; i++)
                {
                    m_stringTablesCustTemp[i] = new Dictionary<string, string>(m_stringTablesCust[i]);
                }
                xmlDocCustTemp = (XmlDocument)xmlDocCust.Clone();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces each customization table with a copy of the snapshot, dropping edits since the
        /// last load or save; the XML document is restored from its snapshot as well.
        /// </summary>
        public bool CancelStringTablesEdit()
        {
            for (int i = 0; i < m_stringTablesCust.Count; i++)
            {
                m_stringTablesCust[i] = new Dictionary<string, string>(m_stringTablesCustTemp[i]);
            }
            if (xmlDocCustTemp != null)
            {
                xmlDocCust = (XmlDocument)xmlDocCustTemp.Clone();
            }

            return true;
        }

        /// <summary>
        /// Finds the localized value corresponding to the English key and type.
        /// </summary>
        /// <param name='type'>The StringTableType to search for</param>
        /// <param name='enKeyString'>The English key to search; may not be null and may not be empty</param>
        /// <param name='locString'>The localized value as a ref parameter. Will retain its original value if no value is found.</param>
        /// <returns>True if a string was found, false otherwise.</returns>
        public bool FindLocalizedString( StringTableType type, string enKeyString, ref string locString )
        {
            return FindLocalizedString( type, enKeyString, null, ref locString );
        }

        /// <summary>
        /// Finds the localized value corresponding to the English key and type.
        /// </summary>
        /// <param name='type'>The StringTableType to search for</param>
        /// <param name='enKeyString'>The English key to search; may not be null and may not be empty</param>
        /// <param name='enSubKeyString'>The English sub-key for advanced searching. If specified, this will be used in conjunction with the enKeyString.</param>
        /// <param name='locString'>The localized value as a ref parameter. Will retain its original value if no value is found.</param>
        /// <returns>True if a string was found, false otherwise.</returns>
        public bool FindLocalizedString(StringTableType type, string enKeyString, string enSubKeyString, ref string locString)
        {
            // Key may not be empty
            if (String.IsNullOrEmpty(enKeyString))
            {
                return false;
            }

            // Do not allow user-defined strings to start with PnP
            if (!enKeyString.StartsWith(PNP_SYS_PREFIX, StringComparison.InvariantCultureIgnoreCase))
            {
                // A subkey starting with "PnP" (any case) is rejected unless the key itself starts
                // with "PnP".
                if (( !String.IsNullOrEmpty( enSubKeyString ) ) && enSubKeyString.StartsWith(PNP_SYS_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }


            // Combine the key and subkey if the subkey is filled in (presumed to have meaning in the caller's code)
            string key = String.IsNullOrEmpty( enSubKeyString ) ? enKeyString : String.Format("{0}-{1}", enKeyString, enSubKeyString);

            int typeIdx = (int)type;

            // Check if index isn't in range
            if ( typeIdx >= m_stringTablesCust.Count || typeIdx >= m_stringTablesMain.Count )
            {
                return false;
            }
            Dictionary<string,string> cust = m_stringTablesCust[typeIdx];
            Dictionary<string, string> main = m_stringTablesMain[typeIdx];
            // No string tables loaded
            if ( cust == null && main == null )
            {
                return false;
            }

            // Get the corresponding dictionary set, and search it
            string found;
            if (( cust != null ) && cust.TryGetValue( key, out found ))
            {
                if (!String.IsNullOrEmpty(found)) locString = found;
                return !String.IsNullOrEmpty(found);
            }

            if (main != null && main.TryGetValue( key, out found ) && !String.IsNullOrEmpty(found))
            {
                locString = found;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds a translated string from the app string tables that has a localized
        /// value equal to the provided one. This method should be used to back-up an
        /// app string from its translated value to the English value.
        /// </summary>
        /// <param name='type'>The StringTableType to search for</param>
        /// <param name='locString'>The localized value to search; may not be null and may not be empty</param>
        /// <param name='enString'>The English key as a ref parameter. Will retain its original value if no value is found.</param>
        /// <returns>True if a string was found, false otherwise.</returns>
        public bool FindGlobalString( StringTableType type, string locString, ref string enString )
        {
            if (String.IsNullOrEmpty(locString))
            {
                return false;
            }

            int typeIdx = (int)type;

            // Check if index isn't in range
            if ( typeIdx >= m_stringTablesCust.Count || typeIdx >= m_stringTablesMain.Count )
            {
                return false;
            }
            Dictionary<string, string> cust = m_stringTablesCust[typeIdx];
            Dictionary<string, string> main = m_stringTablesMain[typeIdx];

            // No string tables loaded
            if ( cust == null && main == null )
            {
                return false;
            }


            // The do/while reads Current before the first MoveNext, so the first comparison sees a
            // default entry with null key and value; an empty table matches nothing.
            bool foundMatch = false;
            try
            {

                // The customization table has highest priority
                if ( cust != null )
                {
                    var ie = cust.GetEnumerator();
                    do
                    {
                        // Comparison ignores case; with duplicate values the first entry in
                        // dictionary order wins.
                        if ( locString.Equals( ie.Current.Value, StringComparison.InvariantCultureIgnoreCase ) )
                        {
                            enString = ie.Current.Key;
                            foundMatch = true;
                            break;
                        }
                    }
                    while ( ie.MoveNext() );
                }

                // The main table is the fallback
                if ( !foundMatch && main != null )
                {
                    var ie = main.GetEnumerator();
                    do
                    {
                        if ( locString.Equals( ie.Current.Value, StringComparison.InvariantCultureIgnoreCase ) )
                        {
                            enString = ie.Current.Key;
                            foundMatch = true;
                            break;
                        }
                    }
                    while ( ie.MoveNext() );
                }
            }
            catch
            {
                return false;
            }

            // The result is true only when a match was found and gave a non-empty key.
            if (!foundMatch || String.IsNullOrEmpty(enString))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Records a localized string in the customization string table and document.
        /// The document is written to file by SaveStringTables.
        /// </summary>
        /// <param name="type">The string table</param>
        /// <param name="locString">The new localized value</param>
        /// <returns>True if the string data was sucesfully updated, false otherwise.</returns>
        public bool SetLocalizedString(StringTableType type, string enKeyString, string enSubKeyString, string locString )
        {
            // Dictionary key and XML id use the same "key-subkey" form, e.g. "$$dn-" + "Pipe-Size"
            // gives id "$$dn-Pipe-Size".
            string combinedKeyString = String.IsNullOrEmpty( enSubKeyString ) ? enKeyString : String.Format( "{0}-{1}", enKeyString, enSubKeyString );

            string id = IdAttributePrefixes[(int)type];

            SetStringTableData( type, combinedKeyString, locString );

            // The old node is removed before appending so the document holds one data node per id.
            removeExistingNodeFromAllFiles( type, id, combinedKeyString );

            writeToAllFiles( type, id + combinedKeyString, locString );

            return true;
        }

        /// <summary>
        /// Adds a new localized string to the customization string table and document.
        /// The document is written to file by SaveStringTables.
        /// </summary>
        /// <param name="type">The type of string being added</param>
        /// <param name="name">The English name of the string</param>
        /// <param name="value">The translated value of the string</param>
        public bool AddLocalizedString(StringTableType type, string name, string value)
        {
            // Reloads either file first if it changed on disk since it was read, so the edit is
            // applied to current contents.
            assertLatestXmlState();

            if (!AddStringTableData(type, name, value, m_customFile, m_stringTablesCust, xmlDocCust))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a localized string from the customization string table and document.
        /// The document is written to file by SaveStringTables.
        /// </summary>
        /// <param name="type">The type of string being removed</param>
        /// <param name="name">The English name of the string</param>
        public bool RemoveLocalizedString(StringTableType type, string name)
        {
            assertLatestXmlState();

            if (!RemoveStringTableData(type, name, m_customFile, m_stringTablesCust, xmlDocCust))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Only the customization document is touched, despite the name; a missing element means
        /// nothing to remove.
        /// </summary>
        private bool removeExistingNodeFromAllFiles( StringTableType type, string id, string enKeyString )
        {

            assertLatestXmlState();

            try
            {
                string elemName = XmlElementNames[(int)type];
                string nodeId = id + enKeyString;

                XmlNode element = xmlDocCust.DocumentElement.SelectSingleNode( elemName );
                if ( element == null )
                {
                    return true;
                }

                // The id is inserted into the XPath literally, so a double quote in the key makes
                // the query throw, which is swallowed here.
                XmlNode node = element.SelectSingleNode( "data[@id=\"" + nodeId + "\"]" );

                if ( node != null )
                {
                    element.RemoveChild( node );
                }
            }
            catch
            {
            }

            return true;
        }


        /// <summary>
        /// keyString here is the full id including its type prefix.
        /// </summary>
        private bool writeToAllFiles( StringTableType type, string keyString, string innerTextStr )
        {
            assertLatestXmlState();

            try
            {
                // Create the new XML node
                string elemName = XmlElementNames[ (int)type ];

                // Try to create the XML node if it doesn't exist
                XmlNode element = xmlDocCust.DocumentElement.SelectSingleNode( elemName );
                if ( element == null )
                {
                    element = xmlDocCust.CreateElement( elemName );
                    xmlDocCust.DocumentElement.AppendChild( element );
                }

                // Create and add a new data element with a Key attribute specified
                XmlElement data = xmlDocCust.CreateElement( "data" );
               
                data.SetAttribute( "id", keyString );
                data.InnerText = innerTextStr;
                element.AppendChild( data );
            }
            catch
            { }

            return true;
        }



        /// <summary>
        /// A reload replaces the in-memory customization tables and snapshot with file contents,
        /// dropping unsaved edits. The result reflects the last load attempted.
        /// </summary>
        private bool assertLatestXmlState()
        {
            bool retSuccess = true;

            if ( System.IO.File.Exists( m_mainFile ) )
            {
                DateTime timestamp = System.IO.File.GetLastWriteTime( m_mainFile );
                if ( timestamp != m_timeStampMain )
                {
                    retSuccess = Load( true );
                }
            }

            if ( System.IO.File.Exists( m_customFile ) )
            {
                DateTime timestamp = System.IO.File.GetLastWriteTime( m_customFile );
                if ( timestamp != m_timeStampCust )
                {
                    retSuccess = Load( false );
                }
            }

            return retSuccess;
        }

        private bool isFileReadOnly(string strFileName)
        {
            bool isReadOnly = true;
            try
            {
                if (System.IO.File.Exists(strFileName))
                {
                    // Opening for read/write is the test; any failure, such as a lock held by
                    // another process, counts as read-only. A missing file counts as writable.
                    using (System.IO.FileStream f = new System.IO.FileStream(strFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        isReadOnly = false;
                    }
                }
                else
                {
                    isReadOnly = false;
                }
            }
            catch { }
            return isReadOnly;
        }

        /// <summary>
        ///  A helper function that reads strings table XML document from file
        ///  and populates string tables dictionary array.
        /// </summary>
        private bool LoadStringTableXml(string filename, XmlDocument xmldoc, List<Dictionary<string,string>> tables, ref DateTime timestamp )
        {
            if ( String.IsNullOrEmpty( filename )  ||
                 xmldoc == null ||
                 tables == null )
            {
                return false;
            }

            try
            {
                // Load the XML file, if we can find it
                if (!System.IO.File.Exists(filename))
                {
                    return false;
                }


                // Disables external resource resolution while loading.
                xmldoc.XmlResolver = null;
                xmldoc.Load(filename);

                AppStringTableReader.StringTableType[] stringTableTypes = (AppStringTableReader.StringTableType[])Enum.GetValues(typeof(AppStringTableReader.StringTableType));
                // Groups type indices by shared element name so each element is read once and its
                // nodes are routed by prefix.
                Dictionary<string,List<int>> inverseLookup = new Dictionary<string,List<int>>();
                foreach (AppStringTableReader.StringTableType tableType in stringTableTypes)
                {
                    int index = (int)tableType;
                    string xmlElement = XmlElementNames[index];
                    if ( !inverseLookup.ContainsKey(xmlElement) )
                    {
                        inverseLookup.Add(xmlElement, new List<int>());
                    }
                    inverseLookup[xmlElement].Add(index);
                }


                foreach ( string xmlElement in inverseLookup.Keys )
                {
                    List<int> xmlTables = inverseLookup[ xmlElement ];

                    // parse in override
                    XmlNodeList ovrNodeList = null;
                    // Overrides apply only to the element used by ClassNameOrProperty ("Tables").
                    if (string.Compare(xmlElement, XmlElementNames[0], StringComparison.InvariantCultureIgnoreCase) == 0 &&
                        !string.IsNullOrEmpty(m_override))
                    {
                        string xpath = string.Format("Overrides/Override[@standard=\"{0}\"]/{1}/data", m_override, xmlElement);
                        ovrNodeList = xmldoc.DocumentElement.SelectNodes(xpath);
                    }

                    XmlNodeList nodeList = xmldoc.DocumentElement.SelectNodes( xmlElement + "/data" );
                    foreach (XmlNode nd in nodeList)
                    {
                        XmlAttribute id = null;
                        id = (XmlAttribute)nd.Attributes.GetNamedItem("id");
                        if (id != null && id.Value != null)
                        {
                            string idStr = id.Value;
                            foreach ( int typeIndex in xmlTables )
                            {
                                string idPrefix = IdAttributePrefixes[typeIndex];
                                // The first matching prefix in enum order wins; "$$pl-" is checked
                                // before "$$plv-" and "$$pld-", so ids with those longer prefixes
                                // are stored under the PickListName type with the remainder as
                                // key.
                                if (idStr.StartsWith(idPrefix))
                                {
                                    string strippedIdStr = idStr.Substring(idPrefix.Length);
                                    // Later duplicates overwrite earlier ones; entries already in
                                    // the dictionary are kept, since tables are not cleared before
                                    // loading.
                                    tables[ typeIndex ][strippedIdStr] = nd.InnerText;
                                    break; // Break out of one level of innermost "for" loop
                                }
                            }
                        }
                    }

                    // Override nodes are applied after the regular ones so they replace matching
                    // keys.
                    if (ovrNodeList != null)
                    {
                        foreach (XmlNode nd in ovrNodeList)
                        {
                            XmlAttribute id = null;
                            id = (XmlAttribute)nd.Attributes.GetNamedItem("id");
                            if (id != null && id.Value != null)
                            {
                                string idStr = id.Value;
                                foreach (int typeIndex in xmlTables)
                                {
                                    string idPrefix = IdAttributePrefixes[typeIndex];
                                    if (idStr.StartsWith(idPrefix))
                                    {
                                        string strippedIdStr = idStr.Substring(idPrefix.Length);
                                        tables[typeIndex][strippedIdStr] = nd.InnerText;
                                        break; // Break out of one level of innermost "for" loop
                                    }
                                }
                            }
                        }
                    }
                }

                timestamp =  System.IO.File.GetLastWriteTime( filename );
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Load( bool loadMain )
        {
            string filename = loadMain ? m_mainFile : m_customFile;
            XmlDocument xmldoc = loadMain ? xmlDocMain : xmlDocCust;
            var tables = loadMain ? m_stringTablesMain : m_stringTablesCust;
            var tablesTemp = loadMain ? null : m_stringTablesCustTemp;

            DateTime timestamp = DateTime.MinValue;
            bool bStatus = LoadStringTableXml( filename, xmldoc, tables, ref timestamp );

            if ( bStatus )
            {
                // Update the temporary local cache dictionary if needed
                if ( tablesTemp != null )
                {
                    for ( int i = 0; i < tablesTemp.Count; i++ )
                    {
                        // Loading the customization file resets the snapshot to what was just
                        // read.
                        tablesTemp[i] = new Dictionary<string, string>( tables[i] );
                    }
                    xmlDocCustTemp = (XmlDocument)xmlDocCust.Clone();
                }

                if ( loadMain )
                {
                    m_timeStampMain = timestamp;
                }
                else
                {
                    m_timeStampCust = timestamp;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Adds a new string to the specified set of tables and to the XML document.
        /// </summary>
        static private bool AddStringTableData(StringTableType type, string name, string value, string filename, List<Dictionary<string,string>> tables, XmlDocument xmldoc)
        {
            if (xmldoc == null)
            {
                return false;
            }

            int index = (int)type;

            // Create the new string combining the data to put into the node
            string idStr = IdAttributePrefixes[index];
            string str = idStr + name;

            // Create the new XML node
            string elemName = XmlElementNames[index];

            try
            {
                // Try to create the XML node if it doesn't exist
                XmlNode element = xmldoc.DocumentElement.SelectSingleNode( elemName );
                if ( element == null )
                {
                    element = xmldoc.CreateElement( elemName );
                    xmldoc.DocumentElement.AppendChild( element );
                }

                // Create and add a new data element with a Key attribute specified
                XmlElement data = xmldoc.CreateElement( "data" );
                data.SetAttribute( "id", str );
                data.InnerText = value;
                element.AppendChild( data );

                // Add the string to the table
                tables[index][name] = value;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes a string from the string tables and from the XML document.
        /// </summary>
        static private bool RemoveStringTableData(StringTableType type, string name, string filename, List<Dictionary<string, string>> tables, XmlDocument xmldoc)
        {
            if (xmldoc == null)
            {
                return false;
            }

            int index = (int)type;

            // Create the new string combining the data to put into the node
            string idStr = IdAttributePrefixes[index];
            string str = idStr + name;

            string elemName = XmlElementNames[index];

            try
            {
                XmlNode element = xmldoc.DocumentElement.SelectSingleNode(elemName);
                if (element == null)
                {
                    // A missing element returns true without removing the name from the
                    // dictionary.
                    return true;
                }

                XmlNode node = element.SelectSingleNode("data[@id=\"" + str + "\"]");
                if (node != null)
                {
                    element.RemoveChild(node);
                }

                // Remove the string from the table
                if (tables[index].ContainsKey(name))
                {
                    tables[index].Remove(name);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the string data within the string tables dictionary,
        /// primary useful for overrides of translation data.
        /// </summary>
        /// <param name="type">The type of table</param>
        /// <param name="enKeyString">The English text key</param>
        /// <param name="locString">The new localized value</param>
        /// <returns>True if the data was set, false if it could not be set.</returns>
        private bool SetStringTableData( StringTableType type, string enKeyString, string locString )
        {
            int typeIdx = (int)type;

            // Check if index isn't in range
            if ( typeIdx >= m_stringTablesCust.Count )
            {
                return false;
            }

            var table = m_stringTablesCust[typeIdx];
            if ( table == null )
            {
                return false;
            }

            // Get the corresponding dictionary set, and set the value in it
            table[enKeyString] = locString;

            return true; 
        }

        #endregion
    }
}
