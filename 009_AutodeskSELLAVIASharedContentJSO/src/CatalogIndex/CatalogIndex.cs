using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex
{
    /// <summary>
    /// The catalog index file, kept as a loose dictionary so that unknown keys survive a round
    /// trip; the Items array is parsed lazily into m_Content and m_ContentKeys, which keep file
    /// order.
    /// </summary>
    public class CatalogIndex : SELLAVIABaseJSON
    {
        private Dictionary<string, CatalogContentDefinition> m_Content;
        private ArrayList m_ContentKeys;
        protected Dictionary<string, object> m_croot;

        public CatalogIndex(string Name="AutoDesk Shared Content Catalog Index")
        {
            // An existing .ACCat path is loaded; any other string, including a missing file path,
            // becomes the GlobalName of a new empty index.
            if (Name.EndsWith(".ACCat", StringComparison.CurrentCultureIgnoreCase) && File.Exists(Name))
            {
                ReadFromFile(Name);
            }
            else
            {
                m_croot = new SELLAVIADictionary<string, object>();
                m_croot["GlobalName"] = Name;

                // Assign null values to keys with null values
                m_croot["LocalName"] = null;
                m_croot["LocalDescription"] = null;
                m_croot["ContentType"] = "Parts";
                m_croot["ContentDomain"] = null;
                m_croot["Uri"] = null;
                m_croot["AciSchemaVersion"] = "1.0";
                m_croot["LengthUnit"] = null; // Initialize to null
            }
        }

        /* Return the name of the index file.. There is a reference in catalogIndex._.uri for name - pick this up 
         */
        public string IndexFileName
        {
            get
            {
                // Throws NullReferenceException when GlobalName is null, which happens after Name
                // is set to null.
                return GlobalName + ".ACCat";
            }
        }

        // Helper method to set output filem name
        public string SetOutputFileName(string path)
        {
            FilePath = System.IO.Path.Combine(path, IndexFileName);
            return FilePath;
        }

        // Get the portion of the name which gets used in the uri for the catalog entry for this index.
        // Uri="/Parts/imperial/catalogIndex/imperial.accat" as an eample
        public string Uri
        {
            get
            {
                // Uri and GlobalName throw NullReferenceException while their value is null, as in
                // a freshly built index; Name, ContentDomain, Version and LengthUnit return null
                // instead.
                return m_croot["Uri"].ToString();
            }
            set
            {
                m_croot["Uri"] = value;
            }
        }

        /* Indicates the name that should be put in a user dialog */
        public string Description
        {
            get
            {
                try
                {
                    string sval = m_croot["LocalDescription"] as string;
                    return string.IsNullOrEmpty(sval) ? Name : sval;
                }
                catch (Exception)
                {
                    return Name; // Do not mask any other SystemException
                }
            }
            set
            {
                m_croot["LocalDescription"] = value;
            }
        }

        public string Name
        {
            get
            {
                return m_croot["LocalName"]?.ToString();
            }
            set
            {
                m_croot["LocalName"] = value;
                if (value != null)
                {
                    // The file-safe form of the name becomes GlobalName, which drives
                    // IndexFileName.
                    GlobalName = HelperUtils.SanitizeFileName(value);
                }
                else
                {
                    m_croot["GlobalName"] = null;
                }
            }
        }

        /* THIS IS THE GLOBAL NAME - returns the Global quailied name so eg StandardWater_MetricDouble */
        public string GlobalName
        {
            get
            {
                return m_croot["GlobalName"].ToString();
            }
            set
            {
                m_croot["GlobalName"] = value;
            }
        }

        public string ContentDomain
        {
            get
            {
                return m_croot["ContentDomain"]?.ToString();
            }
            set
            {
                m_croot["ContentDomain"] = value;
            }
        }

        // Return the schema version identifier..
        public string Version
        {
            get
            {
                try
                {
                    return m_croot["AciSchemaVersion"].ToString();
                }
                catch (Exception)
                {
                    return null; // Do not mask any other SystemException
                }
            }
            set
            {
                m_croot["AciSchemaVersion"] = value;
            }
        }

        public string LengthUnit
        {
            get
            {
                try
                {
                    return m_croot["LengthUnit"].ToString();
                }
                catch (Exception)
                {
                    return null; // Do not mask any other SystemException
                }
            }
            set
            {
                m_croot["LengthUnit"] = value;
            }
        }

        public void ReadFromPath(string path)
        {
            // SetOutputFileName also assigns FilePath, so reading from a folder fixes where a
            // later write goes.
            ReadFromFile(SetOutputFileName(path));
        }

        public override void ReadFromString(string jsonData)
        {
            m_croot = JsonConvert.DeserializeObject<SELLAVIADictionary<string, object>>(jsonData);
        }

        // Override to ensure the crux data is correct
        public override bool WriteToFile(string path)
        {
            // Uri and Items are rebuilt from the current state just before serializing, so edits
            // made through Add and Remove reach the file.
            m_croot["Uri"] = String.Format("/Parts/{0}/{1}", ContentDomain, System.IO.Path.GetFileName(path));
            // If Contents fails and returns null, the file is written with null Items.
            m_croot["Items"] = Contents;

            string jsonData = JsonConvert.SerializeObject(m_croot, Newtonsoft.Json.Formatting.Indented);
            return WriteToFile(path, jsonData);
        }

        // Returns whether catalog is an index to the files or if the files are embedded
        [JsonIgnore]
        public bool IsContentIndex
        {
            get
            {
                return (m_croot.ContainsKey("ContentDomain") && m_croot.ContainsKey("Items"));
            }
        }

        // Return the value of a specific Content index ..
        public CatalogContentDefinition this[string pFamId]
        {
            get
            {
                // Return based on the guid combination of the key..
                return ContentDict[pFamId];
            }
            set
            {
                // Set the value to the new content definition..
                ContentDict[pFamId] = value;
            }
        }

        // Return the value of a specific Content index ..
        public CatalogContentDefinition this[Guid pFamId]
        {
            get
            {
                // Return based on the string representation of the guid..
                return this[pFamId.ToString()];
            }
            set
            {
                // Set the value based on the guid..
                this[pFamId.ToString()] = value;
            }
        }

        // Ensure the basic variables are not null
        private void checkBase()
        {
            if (m_croot == null)
            {
                // This uses a plain Dictionary, not SELLAVIADictionary, when no root exists.
                m_croot = new Dictionary<string, object>();
            }
            // An index read from a file loads its Items first, so entries added now join those
            // already there.
            if (m_Content == null && m_croot.ContainsKey("Items"))
            {
                var cnt = this.Content;
            }
            if (m_Content == null)
            {
                m_Content = new Dictionary<string, CatalogContentDefinition>();
            }
            if (m_ContentKeys == null)
            {
                m_ContentKeys = new ArrayList();
            }
        }

        // Add a new entry to the Content..
        public CatalogContentDefinition Add(string partFamilyId, string partFamilyName, string className, string contentDomain)
        {
            if (partFamilyId != null)
            {
                // Ensure checks are done..
                checkBase();

                // Do not add again, is this what we want?
                if (m_ContentKeys.Contains(partFamilyId))
                {
                    return m_Content[partFamilyId];
                }

                // Create a new entry..
                CatalogContentDefinition defn = new CatalogContentDefinition(partFamilyId, partFamilyName, className, contentDomain);
                m_ContentKeys.Add(partFamilyId);
                m_Content[partFamilyId] = defn;
                return defn;
            }
            else
            {
                return null;
            }
        }

        // Remove an item from the collection
        public void Remove(Guid partFamilyId)
        {
            Remove(partFamilyId.ToString());
        }

        public void Remove(string partFamilyId = null)
        {
            // The indexer throws KeyNotFoundException for an id that is not present, so a missing
            // id is an exception, not a no-op.
            if (!string.IsNullOrEmpty(partFamilyId) && this[partFamilyId] != null)
            {
                m_Content.Remove(partFamilyId);
                m_ContentKeys.Remove(partFamilyId);
                m_croot.Remove(partFamilyId);
            }
        }

        // Check for contains
        public bool Contains(string partFamilyId)
        {
            try
            {
                return m_ContentKeys.Contains(partFamilyId);
            }
            catch (Exception)
            {
                return false; // Do not mask any other SystemException
            }
        }

        public bool Contains(Guid partFamilyId)
        {
            return Contains(partFamilyId.ToString());
        }

        // Create a new entry from a catalog definition
        public CatalogContentDefinition Add(CatalogContentDefinition partFamilyCatalogDefinition)
        {
            if (partFamilyCatalogDefinition != null)
            {
                // Ensure checks are done..
                checkBase();
                string id = partFamilyCatalogDefinition.Id;
                if (string.IsNullOrEmpty(id))
                {
                    return null; // Cannot store - uri is not sensible
                }
                // Do not add again, is this what we want? here don't .. overwrite .. save time
                // Create a new entry..
                m_ContentKeys.Add(id);
                m_Content[id] = partFamilyCatalogDefinition;
                return partFamilyCatalogDefinition;
            }
            else
            {
                return null;
            }
        }

        /*
         * Content contains the stuff known by us .. add extras other than uri and local name
         */
        public Dictionary<string, CatalogContentDefinition> ContentDict
        {
            get
            {
                if (m_Content == null)
                {
                    // Reading Content fills m_Content as a side effect.
                    var cnt = this.Content; // Populate content..
                }
                return m_Content;
            }
        }

        /*
         * Content contains the stuff known by us .. add extras other than uri and local name
         */
        public ArrayList Content
        {
            get
            {
                if (m_Content == null)
                {
                    m_Content = new Dictionary<string, CatalogContentDefinition>();
                    m_ContentKeys = new ArrayList();
                    // Throws KeyNotFoundException when the root has no Items key at all; a
                    // non-array value yields an empty list.
                    var jarr = m_croot["Items"] as JArray;
                    if (jarr != null)
                    {
                        foreach (JToken tok in jarr)
                        {
                            // This is used to know the id . . eg 43bd27ff-ed4e-498e-bb7d-b72cd3d8d84c
                            CatalogContentDefinition defn = new CatalogContentDefinition(tok["LocalName"].ToString(), tok["Uri"].ToString());
                            
                            // A repeated id overwrites the dictionary entry but is added to the
                            // key list again.
                            m_Content[defn.Id] = defn; // Build a named list
                            m_ContentKeys.Add(defn.Id); // Store a list in the same order..
                        }
                    }
                }
                return m_ContentKeys; // Populate content..
            }
        }
        
        /*
         * Content contains the stuff known by us .. add extras other than uri and local name
         */
        public List<CatalogContentDefinition> Contents
        {
            get
            {
                try
                {
                    var cnt = this.Content; // Populate content..

                    List<CatalogContentDefinition> rlist = new List<CatalogContentDefinition>();
                    foreach (string pf in m_ContentKeys)
                    {
                        rlist.Add(this[pf]);
                    }
                    return rlist;
                }
                catch (Exception)
                {
                    // Any failure gives null instead of a partial list.
                    return null; // Do not mask any other SystemException
                }
            }
        }
    }
}
