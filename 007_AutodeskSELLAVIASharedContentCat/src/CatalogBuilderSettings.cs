/*
 * Keeps the catalog builder's startup settings and its list of recent templates as JSON in the
 * user's roaming application data folder. CatalogBuilderStartupSettings wraps a
 * CatalogBuilderStartupSettingsRoot and reads it on construction. Its indexers filter the recent
 * list by model, schema type and name. Set, Remove and SetPosted edit that list in memory, and
 * Save writes it back. Each read from a string drops entries whose template file no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.Script.Serialization;

using Newtonsoft.Json;

using Autodesk.SELLAVIASharedContent.Constants;
using Autodesk.SELLAVIASharedContent.JSONUtils;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class CatalogBuilderStartupSettings : SELLAVIABaseJSON
    {
        private CatalogBuilderStartupSettingsRoot m_croot;
        /// <summary>
        /// Clearing the root first means that, when no settings file exists, the RootData getter
        /// supplies empty defaults.
        /// </summary>
        public CatalogBuilderStartupSettings()
        {
            RootData = null;
            Read(); //fill the root
        }

        private CatalogBuilderStartupSettingsRoot RootData
        {
            get
            {
                // Created lazily so Recent and Settings are non-null before any file is read.
                if (m_croot == null)
                {
                    m_croot = new CatalogBuilderStartupSettingsRoot();
                    m_croot.Settings = new RecentSettings();
                    m_croot.Recent   = new List<RecentTemplate>();
                }
                return m_croot;
            }
            set { m_croot = value; }
        }

        public List<RecentTemplate> Recent
        {
            get { return RootData.Recent; }
            set { RootData.Recent = value; }
        }

        public RecentSettings Settings
        {
            get { return RootData.Settings; }
            set { RootData.Settings = value; }
        }

        public List<string> Models
        {
            get { return this.Recent.Select(item => item.ModelName).Distinct().ToList(); }
        }

        /// <summary>
        /// Returns the distinct schema types recorded for one model.
        /// </summary>
        public List<string> this[string model]
        {
            get { return this.Recent.Where(item => item.ModelName == model).Select(item => item.SchemaType).Distinct().ToList(); }
        }

        public List<RecentTemplate> this[string model, string domain]
        {
            get { return this.Recent.Where(item => (item.ModelName == model) && (item.SchemaType == domain)).ToList(); }
        }

        public RecentTemplate this[string model, string domain, string name]
        {
            get 
            { 
                List<RecentTemplate> templates = this.Recent.Where(item => (item.ModelName == model) && (item.SchemaType == domain) && (item.Name  == name)).ToList();
                // First match, or null when nothing matches.
                return ((templates != null) && (templates.Count > 0)) ? templates[0] : null;
            }
        }

        /// <summary>
        /// Replaces any entry with the same model, domain and name, then puts the new entry at the
        /// front; a null modelName matches only entries whose ModelName is also null.
        /// </summary>
        public RecentTemplate Set(string domain, string name, string filePath, string description, string modelName = null, string modelFilePath = null, bool isPosted = false)
        {
            RecentTemplate newTmpl = new RecentTemplate(name, filePath, description, domain, modelName, modelFilePath);

            RecentTemplate fndTmpl = this[modelName, domain, name];
            if (fndTmpl != null)
                Recent.Remove(fndTmpl);

            SetPosted(newTmpl, isPosted);
            Recent.Insert(0, newTmpl);

            return newTmpl;
        }

        public RecentTemplate Get(string domain, string name, string modelName = null)
        {
            RecentTemplate chgTmpl = this[modelName, domain, name];
            return chgTmpl;
        }

        public void Remove(string domain, string name, string modelName = null)
        {
            RecentTemplate rmvTmpl = this[modelName, domain, name];
            if (rmvTmpl != null)
                Recent.Remove(rmvTmpl);
        }

        public void SetPosted(string model, string domain, string name, bool isPosted = false)
        {
            RecentTemplate chgTmpl = this[model, domain, name];
            SetPosted(chgTmpl, isPosted);
        }

        public void SetPosted(RecentTemplate chgTmpl, bool isPosted = false)
        {
            if (chgTmpl != null)
            {
                chgTmpl.IsPosted = isPosted;
                // Unposting resets LastPosted to the default DateTime, which is DateTime.MinValue.
                chgTmpl.LastPosted = (isPosted) ? DateTime.Now : new DateTime();
            }
        }

        public List<RecentTemplate> QuicklyAccessList
        {
            get 
            { 
                // Sorts a copy by LastAccess, newest first, so Recent keeps its own order. The
                // loop then trims from the end down to QuicklyAccessNumber: with 7 entries and a
                // limit of 5, indexes 6 and 5 are removed.
                List<RecentTemplate> r = new List<RecentTemplate>();
                foreach (var t in Recent)
                    r.Add(t);
                r.Sort((x, y) => y.LastAccess.CompareTo(x.LastAccess));
                for (int i = r.Count; i > Settings.QuicklyAccessNumber; i--)
                    r.Remove(r[i-1]);

                return r;
            }
        }

        #region Serialization Methods
        private static string GetRecentTemplateSettingsFilePath()
        {
            // Builds ApplicationData/Autodesk/<toolset name>/<settings json name>, creating the
            // folder if it does not exist.
            string recentSettingsFolder = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Autodesk", ProductConstants.kMainName_Toolset);
            System.IO.Directory.CreateDirectory(recentSettingsFolder);
            return System.IO.Path.Combine(recentSettingsFolder, HelperUtils.kRecentTemplateSettingsJson);
        }
        public void Read()
        {
            FilePath = GetRecentTemplateSettingsFilePath();
            // With no file, the defaults from RootData stay in place.
            if (File.Exists(FilePath))
                ReadFromFile(FilePath);
        }
        public void Save()
        {
            FilePath = GetRecentTemplateSettingsFilePath();
            WriteToFile(FilePath);
        }

        public override void ReadFromString(string jsonData)
        {
            var serializer = new JavaScriptSerializer();
            // Raises JavaScriptSerializer's length limit to 1.25 times the input when the input
            // exceeds it; e.g. 3,000,000 characters gives a limit of 3,750,000.
            if (jsonData.Length > serializer.MaxJsonLength)
                serializer.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
            m_croot = serializer.Deserialize<CatalogBuilderStartupSettingsRoot>(jsonData);
            
            // Keeps only recent entries whose template file still exists.
            List<RecentTemplate> newRecent = new List<RecentTemplate>();
            foreach (var t in Recent)
                if (System.IO.File.Exists(t.FilePath))
                    newRecent.Add(t);
            
            Recent = newRecent;

            var sorted = QuicklyAccessList;
        }

        public override bool WriteToFile(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                FilePath = GetRecentTemplateSettingsFilePath();
                path = FilePath;
            }

            // Written with Json.NET but read back with JavaScriptSerializer, so the root's shape
            // must stay readable by both serializers.
            string data = JsonConvert.SerializeObject(RootData, Formatting.Indented);
            return base.WriteToFile(path, data);
        }
        #endregion Serialization Methods
    }

    /// <summary>
    /// JSON root holding a Settings object and the Recent list.
    /// </summary>
    public class CatalogBuilderStartupSettingsRoot
    {
        public RecentSettings Settings { get; set; }
        public List<RecentTemplate> Recent;
    }
}
