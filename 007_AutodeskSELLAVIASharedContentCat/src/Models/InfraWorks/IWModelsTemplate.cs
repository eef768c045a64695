/*
 * Describes one model-library entry that ties an InfraWorks model to a catalog.json file, and
 * lazily resolves that catalog's location, parsed index and description. Description depends on
 * ACCatIdx, which depends on ACCatFullPath, which is derived from ModelFilePath, FilePath and
 * ContentLibType. The schema-based properties look up SchemaType in
 * SchemaUtils.ConfigSchemaDefinitions. Resolved values are cached in backing fields, so changing
 * the inputs later doesn't refresh a path or index already computed.
 */
using System;
using System.IO;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks
{
    /// <summary>
    /// This class the source IW models connected to ACC Family content
    /// </summary>
    public class IWModelsTemplate
    {
        public IWModelsTemplate()
        {
            Name = null;
            FilePath = null;
            Description = null;
            SchemaType = null;
            ModelName = null;
            ModelFilePath = null;
            // The parameterless constructor marks the entry Unknown, which makes ACCatFullPath
            // look under the model's ".files" folder. The other constructor marks it ModelLibrary.
            ContentLibType = FilePathUtils.ContentLibType.Unknown;
        }
        public IWModelsTemplate(string? name = null, string? filePath = null, string? description = null,
            string? schemaType = null, string? modelName = null, string? modelPath = null, bool isPosted = false,
            DateTime lastPosted = default(DateTime))
        {
            Name = name;
            FilePath = filePath;
            Description = description;
            SchemaType = schemaType;
            ModelName = modelName;
            ModelFilePath = modelPath;
            ContentLibType = FilePathUtils.ContentLibType.ModelLibrary;
        }

        public FilePathUtils.ContentLibType ContentLibType { get; set; }

        /// <summary>
        ///     The name of model, schema Type Displayname
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        ///     The File Path of the catalog.json
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        ///     The description of the schema
        /// </summary>
        private string? m_Description = null;
        public string? Description
        {
            get
            {
                // Fills the description from the catalog index only when none is set and either a
                // path source is set or an index is already loaded. The ACCatIdx access then
                // creates and caches the index if needed. Once a non-empty description is set, it
                // is kept.
                if (String.IsNullOrEmpty(m_Description)
                    && (m_ACCatIdx != null || ModelFilePath != null || !String.IsNullOrEmpty(m_ACCatFullPath))
                    && ACCatIdx != null)
                {
                    m_Description = ACCatIdx.Description;
                }
                return m_Description;
            }
            set { m_Description = value; }
        }

        /// <summary>
        ///     The full catalog.json path
        /// </summary>
        private String? m_ACCatFullPath = null;
        public String? ACCatFullPath
        {
            get
            {
                // An empty result is not cached, so a path that couldn't be found is looked up
                // again on the next read.
                if (string.IsNullOrEmpty(m_ACCatFullPath))
                {
                    String accPath = Path.GetFullPath(ModelFilePath);
                    if (ContentLibType == FilePathUtils.ContentLibType.Unknown)
                    {
                        accPath = Path.GetFullPath(Path.Combine(Path.ChangeExtension(ModelFilePath, ".files"), "unver", "Content") + FilePath);
                    }
                    else if (ContentLibType == FilePathUtils.ContentLibType.MyPartsLibrary || ContentLibType == FilePathUtils.ContentLibType.LocalLibrary)
                    {
                        // For MyParts and local libraries, FilePath is appended directly to
                        // ModelFilePath. Other types, such as ModelLibrary, keep the full path of
                        // ModelFilePath alone.
                        accPath = Path.GetFullPath(ModelFilePath + FilePath);  //for my parts / cache
                    }

                    // If the first candidate doesn't exist, the same FilePath is tried under
                    // FilePathUtils.ContentLocalLibraryPath. When that fails too, the property
                    // yields null.
                    if (!File.Exists(accPath))
                    {
                        //the file wasnt found in the AutoCAD Offline Folder location, 
                        //see if it exists in the Parts Library location before giving up
                        accPath = Path.GetFullPath(FilePathUtils.ContentLocalLibraryPath + FilePath);
                        if (!File.Exists(accPath))
                        {
                            //give up
                            accPath = null;
                        }
                    }
                    m_ACCatFullPath = accPath;
                }
                return m_ACCatFullPath;
            }
            set
            {
                m_ACCatFullPath = value;
            }
        }


        private CatalogIndex m_ACCatIdx = null;
        /// <summary>
        ///     The ACCatalog.json deseriazled object
        /// </summary>
        public SELLAVIASharedContent.JSONUtils.CatalogIndex.CatalogIndex? ACCatIdx
        {
            get
            {
                // The index is built once from ACCatFullPath and kept even if the path changes
                // later.
                if (m_ACCatIdx == null)
                {
                    m_ACCatIdx = new SELLAVIASharedContent.JSONUtils.CatalogIndex.CatalogIndex(ACCatFullPath);
                }
                return m_ACCatIdx;
            }
        }
        /// <summary>
        ///     SchemaType //The sourceDefType
        /// </summary>
        public string? SchemaType { get; set; }

        /// <summary>
        /// Get long description of the schematype
        /// </summary>
        public string? SchemaDescriptionLong
        {
            get
            {
                // SchemaType must be present in the config definitions. The long description wins
                // when non-empty; otherwise the short one is returned.
                ConfigTypeDefinition definition = SchemaUtils.ConfigSchemaDefinitions![SchemaType];
                if (!String.IsNullOrEmpty(definition.DescriptionLong))
                {
                    return definition.DescriptionLong; ;
                }
                return definition.Description;
            }
        }

        /// <summary>
        ///    The sourceName or model name
        /// </summary>
        public string? ModelName { get; set; }

        public string? ModelFilePath { get; set; }

        public String? DescriptionImage { get { return SchemaUtils.ConfigSchemaDefinitions![SchemaType].DescriptionImage; } }

        public String? ModelFullPath
        {
            get
            {
                if (ModelName != null && ModelFilePath != null)
                {
                    // Treats ModelFilePath as a folder here: "C:\M" with ModelName "Road" gives
                    // "C:\M\Road.sqlite". Returns null when either part is missing.
                    return Path.Combine(ModelFilePath, ModelName + ".sqlite");
                }
                return null;
            }
        }
    }
}
