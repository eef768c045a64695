/*
 * Finds parametric geometry scripts and their metadata from two sources and serves them as script
 * objects, streams and decoded images. One source is Inventor templates: index.json files under
 * "Shape Templates" give the index, and each script has its own folder holding param.xml and JPEG
 * previews. The other source is P3D: ScriptGroup.xml gives the index, and the data sits in
 * metadata.zip, which stays open once read. Every lookup tries the Inventor source first and falls
 * back to P3D. Both indexes load lazily on first use, and the shared Instance is built on first
 * access unless Initialize has already been called with a content root.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Media.Imaging;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
    public class GeometryTemplateManager : IResolver
    {
        /// <summary>
        /// Canonical engine names that ToScriptEngine maps aliases onto; FindP3dScript always
        /// stamps the first one.
        /// </summary>
        private const string kP3dParametric = "P3dParametric";
        private const string kIptParametric = "IptParametric";
        private const string kIamParametric = "IamParametric";
        private const string IkAssembly = "IAssembly";

        public enum StreamType { ParamXml, DimensionImage, PreviewImage640, PreviewImage200, PreviewImage64, PreviewImage32, DirectoryOnly, InvSource, PartBuilderGeom, Preview, Thumbnail };

        public readonly string ContentRoot;
        public readonly string TemplatesRoot;
        public readonly string MetaDataZipPath;

        /// <summary>
        /// Shared instance; each call to Initialize replaces it, so earlier holders keep the old
        /// manager.
        /// </summary>
        protected static GeometryTemplateManager m_manager = null;
        /// <summary>
        /// metadata.zip, opened read-only on the first P3D stream request and kept open afterwards,
        /// so returned part streams come from this one package.
        /// </summary>
        protected Package m_metaDataZip = null;

        protected ScriptGroupHelper m_p3dScriptGroup = null;
        protected ScriptGroupHelper m_invScriptGroup = null;

        /// <summary>
        /// Folders searched in order for texture files by GetPathName; the first folder that
        /// contains the file wins.
        /// </summary>
        protected List<string> m_texturePaths = null;

        public static GeometryTemplateManager Instance
        {
            get
            {
                if (null == m_manager)
                    Initialize();
                return m_manager;
            }
        }

        /// <summary>
        /// With no argument the root is CommonDocuments\Autodesk\Kameleon, and TemplatesRoot and
        /// MetaDataZipPath are derived from it in the constructor.
        /// </summary>
        public static void Initialize( string contentRoot = null )
        {
            if (null == contentRoot)
                contentRoot = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Autodesk", "Kameleon");

            m_manager = new GeometryTemplateManager(contentRoot);
        }

        /// <summary>
        /// Returns Inventor matches first, then P3D matches. A null list from either group (empty
        /// partType) counts as no matches, and a missing P3D index is skipped through the
        /// null-conditional call.
        /// </summary>
        public string[] GetScripts( string partType, string endType )
        {
            List<string> scriptNames = INVScriptGroup.GetScripts(partType, endType) ?? new List<string>();
            scriptNames.AddRange(P3DScriptGroup?.GetScripts(partType, endType) ?? new List<string>());

            return scriptNames.ToArray();
        }

        public ArrayOfScript.Script FindScript( string scriptName )
        {
            return FindInventorScript(scriptName) ?? FindP3dScript(scriptName);
        }

        public BitmapImage GetPreviewImage(string scriptName)
        {
            return GetImage(scriptName, StreamType.PreviewImage200);
        }

        public BitmapImage GetDimensionImage(string scriptName)
        {
            return GetImage(scriptName, StreamType.DimensionImage);
        }

        /// <summary>
        /// Only the four preview sizes and the dimension image can be decoded; every other stream
        /// type returns null before any stream is opened.
        /// </summary>
        public BitmapImage GetImage( string scriptName, StreamType streamType )
        {
            int decodePixelWidth = 200;
            switch (streamType)
            {
                case StreamType.PreviewImage640:
                    decodePixelWidth = 640;
                    break;
                case StreamType.PreviewImage200:
                    decodePixelWidth = 200;
                    break;
                case StreamType.PreviewImage32:
                    decodePixelWidth = 32;
                    break;
                case StreamType.PreviewImage64:
                    decodePixelWidth = 64;
                    break;
                case StreamType.DimensionImage:
                    decodePixelWidth = 640;
                    break;
                default:
                    return null;
            }

            // The stream is disposed when this block ends; OnLoad caching makes EndInit read the
            // whole image first, so the bitmap stays usable afterwards.
            using (var strm = GetStream(scriptName, streamType))
            {
                if (null == strm)
                    return null;

                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.CacheOption = BitmapCacheOption.OnLoad;
                // Width and height are both set to the same value, so the image is decoded to a
                // square, for example 64x64 for PreviewImage64.
                img.DecodePixelWidth = decodePixelWidth;
                img.DecodePixelHeight = decodePixelWidth;

                img.StreamSource = strm;
                img.EndInit();
                return img;
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; null means neither source has
        /// the item.
        /// </summary>
        public Stream GetStream( string scriptName, StreamType streamType )
        {
            return GetInvMetaDataStream(scriptName, streamType) ?? GetP3dMetaDataStream(scriptName, streamType);
        }

        /// <summary>
        /// The name must exist in the Inventor index; its index entry supplies the engine, and its
        /// param.xml supplies the script body.
        /// </summary>
        public ArrayOfScript.Script FindInventorScript( string scriptName )
        {
            var jss = INVScriptGroup[scriptName];
            if (null == jss)
                return null;

            ArrayOfScript arrayOfScript = null;
            using (var strm = GetInvMetaDataStream(scriptName, StreamType.ParamXml))
            {
                if (null != strm)
                    arrayOfScript = ArrayOfScript.FromStream(strm);
            }

            // Only the first script in param.xml is used; an empty or missing file gives null, so
            // FindScript can fall through to P3D.
            if ((null == arrayOfScript) || (0 == arrayOfScript.Count))
                return null;

            var script = arrayOfScript[0];
            script.ScriptEngine = ToScriptEngine(jss.Engine);
            return script;
        }

        public ArrayOfScript.Script FindP3dScript( string scriptName )
        {
            ArrayOfScript arrayOfScript = null;
            using (var strm = GetP3dMetaDataStream(scriptName, StreamType.ParamXml))
            {
                if (null != strm)
                    arrayOfScript = ArrayOfScript.FromStream(strm);
            }

            if ((null == arrayOfScript) || (0 == arrayOfScript.Count))
                return null;

            var script = arrayOfScript[0];
            // P3D scripts have no engine column to consult here, so the engine is always the P3D
            // constant.
            script.ScriptEngine = kP3dParametric;
            return script;
        }

        protected GeometryTemplateManager(string contentRoot)
        {
            ContentRoot = contentRoot;
            TemplatesRoot = Path.Combine(ContentRoot, "Shape Templates");
            MetaDataZipPath = Path.Combine(ContentRoot, "metadata.zip");

            m_texturePaths = new List<string>();
            // Fixed shared-materials texture folder, searched before the content root's Shape
            // Images folder.
            m_texturePaths.Add(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures");
            m_texturePaths.Add(Path.Combine(ContentRoot, "Shape Images"));
        }

        /// <summary>
        /// While ScriptGroup.xml is missing, this returns null and checks for the file again on
        /// every access; once the file is loaded, the helper is cached.
        /// </summary>
        public ScriptGroupHelper P3DScriptGroup
        {
            get
            {
                // A missing ScriptGroup.xml means no scripts from that source (null).
                if (null == m_p3dScriptGroup && File.Exists(Path.Combine(ContentRoot, "ScriptGroup.xml")))
                {
                    m_p3dScriptGroup = ScriptGroupHelper.FromXml(Path.Combine(ContentRoot, "ScriptGroup.xml"));
                    // FromXml sets no key, and PathOf's Rows.Find needs one on ScriptName.
                    m_p3dScriptGroup.EnsurePrimaryKey();
                }

                return m_p3dScriptGroup;
            }
        }

        public ScriptGroupHelper INVScriptGroup
        {
            get
            {
                if (null == m_invScriptGroup)
                {
                    // The folder is scanned only once; a missing folder gives an empty, non-null
                    // group, so callers may dereference it without a null check.
                    m_invScriptGroup = ScriptGroupHelper.FromIndexJson(TemplatesRoot);
                    m_invScriptGroup.EnsurePrimaryKey();
                }

                return m_invScriptGroup;
            }
        }

        protected Stream GetP3dMetaDataStream( string scriptName, StreamType type )
        {
            ScriptGroupHelper scriptGroup = P3DScriptGroup;
            if (null == scriptGroup)
                return null;

            var relPath = scriptGroup.PathOf(scriptName);
            // Only index paths that start with '*' refer to entries inside metadata.zip; the '*'
            // is stripped and replaced by "/varmain".
            if (string.IsNullOrEmpty(relPath) || ('*' != relPath[0]))
                return null;

            if (!File.Exists(MetaDataZipPath))
                return null;

            switch (type)
            {
                case StreamType.ParamXml:
                    relPath = "/varmain" + relPath.Substring(1) + ".xml";
                    break;
                default:
                    {
                        int idx = relPath.LastIndexOf('/');
                        if (idx < 0)
                            return null;

                        relPath = "/varmain" + relPath.Substring(1, idx) + scriptName;
                        switch (type)
                        {
                            case StreamType.PreviewImage640:
                                relPath += "_640";
                                break;
                            case StreamType.PreviewImage200:
                            case StreamType.Preview:
                                relPath += "_200";
                                break;
                            case StreamType.PreviewImage32:
                                relPath += "_32";
                                break;
                            case StreamType.PreviewImage64:
                                relPath += "_64";
                                break;
                            case StreamType.DimensionImage:
                            case StreamType.Thumbnail:
                                relPath += "_640";
                                break;
                        }
                        // Types not listed above, such as InvSource, get no size suffix, only
                        // ".png".
                        relPath += ".png";
                    }
                    break;
            }

            var uri = new System.Uri(relPath, System.UriKind.Relative);
            Stream result = null;
            // Any failure while opening the package or reading the part gives null instead of an
            // exception, so GetStream and FindP3dScript just report "not found".
            try
            {
                if (null == m_metaDataZip)
                    m_metaDataZip = Package.Open(MetaDataZipPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (m_metaDataZip.PartExists(uri))
                {
                    result = m_metaDataZip.GetPart(uri).GetStream();
                }
            }
            catch
            {
                // swallow
            }

            return result;
        }

        /// <summary>
        /// Inventor script folders are split by name: the first two characters form one directory,
        /// and the rest forms the next. For "ABCDEF" with PreviewImage200, the result is
        /// TemplatesRoot\AB\CDEF\200.jpg. Names shorter than three characters give null.
        /// </summary>
        public string GetInvMetaDataPath( string scriptName, StreamType type = StreamType.DirectoryOnly )
        {
            if (string.IsNullOrEmpty(scriptName) || (scriptName.Length < 3))
                return null;

            var jsonPath = Path.Combine(TemplatesRoot, scriptName.Substring(0, 2), scriptName.Substring(2));

            string postfix = null;
            switch (type)
            {
                case StreamType.PreviewImage640:
                    postfix = "dim.jpg";
                    break;
                case StreamType.PreviewImage200:
                case StreamType.Preview:
                    postfix = "200.jpg";
                    break;
                case StreamType.PreviewImage32:
                    postfix = "32.jpg";
                    break;
                case StreamType.PreviewImage64:
                    postfix = "64.jpg";
                    break;
                case StreamType.DimensionImage:
                case StreamType.Thumbnail:
                    postfix = "dim.jpg";
                    break;
                case StreamType.ParamXml:
                    postfix = "param.xml";
                    break;
                case StreamType.DirectoryOnly:
                case StreamType.InvSource:
                case StreamType.PartBuilderGeom:
                    // An empty postfix makes Path.Combine return the script folder itself.
                    postfix = string.Empty;
                    break;
            }

            return Path.Combine(jsonPath, postfix);
        }

        protected Stream GetInvMetaDataStream( string scriptName, StreamType type )
        {
            // A bare directory has no stream. InvSource and PartBuilderGeom also resolve to the
            // folder, and File.Exists is false for a directory, so they give null as well.
            if (StreamType.DirectoryOnly == type)
                return null;

            var path = GetInvMetaDataPath(scriptName, type);
            // A null path from a short name also fails File.Exists, which gives null.
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read) : null;
        }

        /// <summary>
        /// Maps aliases to canonical names regardless of case, for example "IPT" to IptParametric
        /// and "iassembly" to IamParametric; unknown names are returned unchanged.
        /// </summary>
        protected string ToScriptEngine(string engine)
        {
            switch (engine.ToLowerInvariant())
            {
                case "p3d":
                case "p3dparametric":
                    engine = kP3dParametric;
                    break;
                case "ipt":
                case "iptparametric":
                    engine = kIptParametric;
                    break;
                case "iam":
                case "iamparametric":
                case "iassembly":
                    engine = kIamParametric;
                    break;
            }

            return engine;
        }

        /// <summary>
        /// itemId must be a KeyValuePair&lt;string, string&gt;; its Value is taken as the script
        /// name and looked up through FindScript.
        /// </summary>
        public IContentItem Resolve(object itemId)
        {
            if (null == itemId)
                return null;

            var kvp = itemId as System.Nullable<KeyValuePair<string, string>>;
            return FindScript(kvp.Value.Value);
        }

        public string GetPathName(IContentItem item, bool bRelative)
        {
            if (null == item)
                return null;

            // Textures: the relative form is the stored file name. The absolute form is the first
            // existing file across m_texturePaths; if no folder has the file, the method ends with
            // null.
            if (item is ITexture)
            {
                var fileName = (item as ITexture).FileName;
                if (bRelative)
                    return fileName;

                foreach (var dir in m_texturePaths)
                {
                    var path = Path.Combine(dir, fileName);
                    if (File.Exists(path))
                        return path;
                }
            }
            else if (item is IGeometryTemplate)
            {
                // For geometry templates, the content id is a pair whose Value is the script name,
                // and the Inventor script folder is returned.
                var kvp = item.GetContentItemId() as System.Nullable<KeyValuePair<string, string>>;
                return GetInvMetaDataPath(kvp.Value.Value, StreamType.DirectoryOnly);
            }

            return null;
        }
    }
}
