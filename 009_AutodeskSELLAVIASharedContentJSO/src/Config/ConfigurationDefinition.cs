/*
 * Loads a configuration JSON file and turns each content domain it declares into a
 * ConfigTypeDefinition keyed by the domain's name. ReadFromString deserializes the text into a
 * ConfigRoot with JavaScriptSerializer. traverse then walks ContentDomains, filling description
 * fallbacks, resolving icon paths to file URLs, and stamping each entry with the configuration's
 * directory so that its Schema can later find the schema file. The indexer and GetTypes need a
 * read that produced at least one non-null entry; before that the dictionary is null.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System;
using System.IO;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Config
{
     public class ConfigurationDefinition : SELLAVIABaseJSON
    {
        private string m_ConfigurationDefinitionName;
        private string m_ConfigurationDefinitionPath;
        private ConfigRoot m_croot;
        private Dictionary<string, ConfigTypeDefinition> m_configTypes;
        public ConfigurationDefinition(string configurationDefinitionFileName = "InfrastructurePartsEditor.json")
        {
            m_croot = null;
            this.ConfigurationDefinitionName = configurationDefinitionFileName;
        }
		
		/// <summary>
		/// A null or empty name is replaced by the default file name and stored, so this never
		/// returns empty.
		/// </summary>
		public string ConfigurationDefinitionName
        {
			get
			{
				if (String.IsNullOrEmpty(m_ConfigurationDefinitionName))
				{
					m_ConfigurationDefinitionName = "InfrastructurePartsEditor.json";
				}
				return m_ConfigurationDefinitionName;
			}
			set
			{
				m_ConfigurationDefinitionName = value;
			}
        }

        /// <summary>
        /// The first non-empty result is cached and never recomputed, so setting FilePath
        /// afterwards does not change it, and each ConfigTypeDefinition copies whatever value this
        /// has when traverse runs.
        /// </summary>
        public string ConfigurationDefinitionPath
        {
			get
			{
				if (String.IsNullOrEmpty(m_ConfigurationDefinitionPath))
				{
                    if (!String.IsNullOrEmpty(this.FilePath))
                    {
                        m_ConfigurationDefinitionPath = Path.GetDirectoryName(this.FilePath);
                    }
                    else
                    {
                        // Without a FilePath, the directory of the configuration file name is used;
                        // a bare file name gives an empty string, which is not cached.
                        m_ConfigurationDefinitionPath = Path.GetDirectoryName(m_ConfigurationDefinitionName);
                    }
				}
				return m_ConfigurationDefinitionPath;
			}
		}

        /// <summary>
        /// Throws NullReferenceException before any entry has been read and KeyNotFoundException
        /// for a name not in the configuration.
        /// </summary>
        public ConfigTypeDefinition this[string name]
        {
            get
            {
                return m_configTypes[name];
            }
        }
		
		/// <summary>
		/// Returns the internal dictionary itself, not a copy, or null if nothing has been read.
		/// </summary>
		public Dictionary<string, ConfigTypeDefinition> GetTypes()
        {
            return m_configTypes;
        }
		
        public override void ReadFromString(string jsonData)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

            // Adjust to the file size
            if (jsonData.Length > jsonSerializer.MaxJsonLength)
            {
                // The limit is raised to a quarter above the text length; for example, 3,000,000
                // characters against the default 2,097,152 gives a limit of 3,750,000.
                jsonSerializer.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
            }

            m_croot = jsonSerializer.Deserialize<ConfigRoot>(jsonData);
            traverse(this.m_croot.ContentDomains);
        }

        protected void traverse(Dictionary<string, ConfigDefinition> node)
        {
            if (node == null)
            {
                return;
            }

            // Entries are added to, or overwrite, a dictionary that is never cleared, so reading a
            // second file keeps the first file's types whose names do not recur; entries with a
            // null value are skipped and produce no type.
            foreach (KeyValuePair<string, ConfigDefinition> kvp in node)
            {
                if (kvp.Value != null)
                {
                    if (m_configTypes == null)
                    {
                        m_configTypes = new Dictionary<string, ConfigTypeDefinition>();
                    }
                    ConfigTypeDefinition ctd = new ConfigTypeDefinition(kvp.Key);
                    ctd.SchemaDefinition = kvp.Value.SchemaDefinition;
                    // The fallbacks chain in this order: Description falls back to the key,
                    // LongDescription to Description, DescriptionLabel to the key, and
                    // DescriptionLong to LongDescription. LongDescription must therefore be set
                    // before DescriptionLong reads it. With key "Pipe" and only Description
                    // "Pipes" given, Description, LongDescription and DescriptionLong all become
                    // "Pipes", and the label becomes "Pipe".
                    if (String.IsNullOrEmpty(kvp.Value.Description))
                    {
                        ctd.Description = kvp.Key;
                    }
                    else
                    {
                        ctd.Description = kvp.Value.Description;
                    }
                    if (String.IsNullOrEmpty(kvp.Value.LongDescription))
                    {
                        ctd.LongDescription = ctd.Description;
                    }
                    else
                    {
                        ctd.LongDescription = kvp.Value.LongDescription;
                    }
                    if (String.IsNullOrEmpty(kvp.Value.DescriptionLabel))
                    {
                        ctd.DescriptionLabel = kvp.Key;
                    }
                    else
                    {
                        ctd.DescriptionLabel = kvp.Value.DescriptionLabel;
                    }
                    if (String.IsNullOrEmpty(kvp.Value.DescriptionLong))
                    {
                        ctd.DescriptionLong = ctd.LongDescription;
                    }
                    else
                    {
                        ctd.DescriptionLong = kvp.Value.DescriptionLong;
                    }
                    
                    // Fully qualified path to the DescriptionImage
                    if (String.IsNullOrEmpty(kvp.Value.DescriptionImage))
                    {
                        ctd.DescriptionImage = String.Empty;
                    }
                    else
                    {
                        // Icons are looked up in the "Icons" folder next to the configuration
                        // file that was read, else next to the configuration name.
                        string imgPath = Path.Combine (Path.GetDirectoryName (Path.GetFullPath (FilePath ?? ConfigurationDefinitionName)), "Icons", kvp.Value.DescriptionImage);
                        if (File.Exists (imgPath))
                        {
                            imgPath = String.Format ("file:///{0}", imgPath.Replace ("\\", "/"));
                        }
                        else
                        {
                            imgPath = null;
                        }
                        ctd.DescriptionImage = imgPath;
                    }
                    ctd.HideCategoryClasses = kvp.Value.HideCategoryClasses;
                    ctd.BlockBasedNotAllowedCategories = kvp.Value.BlockBasedNotAllowedCategories;
                    ctd.DefaultCategory = kvp.Value.DefaultCategory;
                    ctd.ConnectionDefinition = kvp.Value.ConnectionDefinition;
                    ctd.SizeDefinition = kvp.Value.SizeDefinition;
                    ctd.SizeHeightDefinition = kvp.Value.SizeHeightDefinition;
                    ctd.UISpecification = kvp.Value.UISpecification;
                    ctd.IsEnabled = kvp.Value.IsEnabled;

                    // Copied now so that the type's Schema can later resolve its relative
                    // SchemaDefinition without a reference back to this object.
                    ctd.ConfigurationDefinitionPath = ConfigurationDefinitionPath;
                    
                    m_configTypes[kvp.Key] = ctd;
                }
		    }
        }
    }
}
