/*
 * Holds the catalog builder's default settings and stores them as one XML file in the
 * application's base directory. GlobalSettings is the root. Its constructor builds a full default
 * tree: build-catalog options, a metric template set with unit "mm" and an imperial one with unit
 * "in". Each template set carries DataSets for category, port-property and size defaults. Load
 * starts from that default tree and uses the deserialized copy instead only when the file exists
 * and its root element fits the type. ToXml writes the current tree back over the same file.
 * Exceptions in either direction are caught and dropped, so Load always returns an object.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Data;
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    #region defaultsetting
    #region AdvancedSettings
    [Serializable()]
    public class AdvancedSettings
    {
        public DataSet PortPropertyDefaultSettings { get; set; }
        public DataSet SizeDefaultSettings { get; set; }
        public AdvancedSettings()
        {
            // Starts with two empty DataSets rather than null, so a freshly built settings tree
            // has no null members here.
            Init();
        }

        private void Init()
        {
            PortPropertyDefaultSettings = new DataSet();
            SizeDefaultSettings = new DataSet();
        }
    }
    #endregion

    [Serializable()]
    public class TemplateDefaultSettings
    {
        public DataSet CatagorySettings { get; set; }
        public AdvancedSettings AdvancedSettings { get; set; }
        public string Unit { get; set; }
        public TemplateDefaultSettings()
        {
            Init();
            // The parameterless constructor leaves Unit null. XmlSerializer uses it when reading,
            // and the unit then comes from the file.
            Unit = null;
        }
        public TemplateDefaultSettings(string strUnit)
        {
            Init();
            Unit = strUnit;
        }
        private void Init()
        {
            CatagorySettings = new DataSet();
            AdvancedSettings = new AdvancedSettings();
        }
    }

    [Serializable()]
    public class BuildCatalogDefaultSettings
    {
        public bool BCreateLispFiles { get; set; }
        public bool BAutoCreateLongDesc { get; set; }
        public string FamilyLongDescStyle { get; set; }
        public string SizeLongDescStyle { get; set; }
        public BuildCatalogDefaultSettings()
        {
            Init();
        }
        private void Init()
        {
            BCreateLispFiles = false;
            BAutoCreateLongDesc = false;
            FamilyLongDescStyle = String.Empty;
            SizeLongDescStyle = String.Empty;
        }
    }

    [Serializable()]
    public class GlobalSettings
    {
        public BuildCatalogDefaultSettings BuildCatalogDefaults { get; set; }
        public bool BOverrideDefaultValue { get; set; }
        public TemplateDefaultSettings ImperialTemplateSettings { get; set; }
        public TemplateDefaultSettings MetricTemplateSettings { get; set; }
        public GlobalSettings()
        {
            Init();
        }
        private void Init()
        {
            BOverrideDefaultValue = false;
            MetricTemplateSettings = new TemplateDefaultSettings("mm");
            ImperialTemplateSettings = new TemplateDefaultSettings("in");
            BuildCatalogDefaults = new BuildCatalogDefaultSettings();
        }


        /// <summary>
        /// Resolved once, when the type is first used, as the base directory plus
        /// FilePathUtils.kCatalogBuilderBaseName plus ".xml". ToXml and Load share it.
        /// </summary>
        private static string SettingFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, String.Format("{0}.{1}", FilePathUtils.kCatalogBuilderBaseName, "xml"));

        /// <summary>
        /// Store the default settings to xml file
        /// </summary>
        public void ToXml()
        {
            try
            {
                var x = new XmlSerializer(typeof(GlobalSettings));
                // StreamWriter creates or truncates the file, so each save replaces the whole
                // previous contents.
                var xmlfile = new StreamWriter(SettingFileName);
                x.Serialize(xmlfile, this);
                xmlfile.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Load the default setings from xml file
        /// </summary>
        /// <returns></returns>
        public static GlobalSettings Load()
        {
            // Defaults are built first, so a missing, unreadable or foreign file still yields a
            // usable object.
            var globalSettings = new GlobalSettings();
            try
            {
                if (File.Exists(SettingFileName))
                {
                    var reader = new XmlTextReader(SettingFileName);
                    var deserialize = new XmlSerializer(typeof(GlobalSettings));
                    // CanDeserialize checks whether the reader sits on a root element this
                    // serializer recognizes. When it doesn't, the defaults above are returned.
                    // XmlSerializer fills a new GlobalSettings through its parameterless
                    // constructor, so members absent from the file keep their Init values.
                    if (deserialize.CanDeserialize(reader))
                    {
                        globalSettings = (GlobalSettings)deserialize.Deserialize(reader);
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return globalSettings;
        }
    }
    #endregion
}
