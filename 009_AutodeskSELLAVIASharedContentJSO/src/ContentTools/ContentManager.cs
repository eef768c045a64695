using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;

namespace Autodesk.Infrastructure.ContentTools
{
    /// <summary>
    /// The content library operations of the catalog builder. A content folder holds a catalog index
    /// at Parts/&lt;domain&gt;/&lt;catalog&gt;.ACCat, the families it lists at their Uri
    /// (Parts/&lt;domain&gt;/&lt;class&gt;/&lt;id&gt;.ACItem), the files those reference at their Uri and
    /// the geometry templates they name at Parts/Templates/&lt;AB&gt;/&lt;rest&gt;/ (in the templates
    /// folder: &lt;AB&gt;/&lt;rest&gt;/). A model's content folder is &lt;model&gt;.files/unver/Content;
    /// a library or drafts catalog folder is its own content folder.
    /// </summary>
    public static class ContentManager
    {
        const string kTemplatesUri = "/Parts/Templates/";
        static readonly List<string> s_Libraries = new List<string>();

        public static void Initialize()
        {
            s_Libraries.Clear();
        }

        public static void Push(string libraryPath)
        {
            string path = Path.GetFullPath(libraryPath);
            if (!s_Libraries.Contains(path)) s_Libraries.Add(path);
        }

        /// <summary>The content folder of a model file, a model's ".files" folder or a library folder.</summary>
        static string ContentFolder(string modelOrFolder)
        {
            string path = modelOrFolder.TrimEnd('/', '\\');
            if (!Directory.Exists(path) && Path.HasExtension(path)) path = Path.ChangeExtension(path, ".files");
            return path.EndsWith(".files", StringComparison.OrdinalIgnoreCase) ? Path.Combine(path, "unver", "Content") : path;
        }

        static string UriPath(string root, string uri)
        {
            return Path.Combine(root, uri.TrimStart('/'));
        }

        static void CopyFile(string from, string to, bool replace)
        {
            if (File.Exists(to) && (!replace || HelperUtils.FileCompare(from, to))) return;
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
        }

        /// <summary>
        /// Copies the families the index lists from one content folder to another, with the files
        /// they reference and the templates they name; a family or file already at the target is
        /// replaced only when replace is set and it differs, a template file never.
        /// </summary>
        static void CopyContents(CatalogIndex index, string fromRoot, string toRoot, string fromTemplates, string toTemplates, bool replace)
        {
            foreach (CatalogContentDefinition content in index.Contents)
            {
                string familyFile = UriPath(fromRoot, content.Uri);
                CopyFile(familyFile, UriPath(toRoot, content.Uri), replace);
                JSONPartFamily family = new JSONPartFamily();
                family.ReadFromFile(familyFile);
                IEnumerable references = family.GetPropertyValue(ACItem.kReferences) as IEnumerable ?? new ArrayList();
                foreach (IDictionary<string, object> reference in references)
                {
                    string uri = reference["Uri"].ToString();
                    if (uri.StartsWith(kTemplatesUri))
                    {
                        string template = Path.Combine(fromTemplates, uri.Substring(kTemplatesUri.Length));
                        if (!Directory.Exists(template)) continue;
                        foreach (string file in Directory.GetFiles(template, "*", SearchOption.AllDirectories))
                            CopyFile(file, Path.Combine(toTemplates, uri.Substring(kTemplatesUri.Length), file.Substring(template.Length).TrimStart('/', '\\')), false);
                    }
                    else if (File.Exists(UriPath(fromRoot, uri)))
                    {
                        CopyFile(UriPath(fromRoot, uri), UriPath(toRoot, uri), replace);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a posted catalog out of a model's or library's content folder into
        /// &lt;destinationFolder&gt;/&lt;catalog&gt; (replacing older drafts), its templates into
        /// templatesPath, and returns the path of the copied index.
        /// </summary>
        public static string CheckOutCatalog(string modelFilePath, string catalogFile, string destinationFolder, string templatesPath)
        {
            string indexFile = catalogFile;
            if (!File.Exists(indexFile))
            {
                IEnumerable<string> roots = modelFilePath != null ? new[] { ContentFolder(modelFilePath) } : s_Libraries.Select(ContentFolder);
                indexFile = roots.Select(r => UriPath(r, catalogFile)).FirstOrDefault(File.Exists) ?? catalogFile;
            }
            string domainFolder = Path.GetDirectoryName(Path.GetFullPath(indexFile));
            string fromRoot = Path.GetDirectoryName(Path.GetDirectoryName(domainFolder));
            string name = Path.GetFileNameWithoutExtension(indexFile);
            string toRoot = Path.Combine(destinationFolder, name);

            CatalogIndex index = new CatalogIndex(indexFile);
            CopyContents(index, fromRoot, toRoot, Path.Combine(fromRoot, "Parts", "Templates"), templatesPath, true);
            string target = Path.Combine(toRoot, "Parts", Path.GetFileName(domainFolder), Path.GetFileName(indexFile));
            index.WriteToFile(target);
            return target;
        }

        /// <summary>The family files that the catalog indexes of a domain folder list.</summary>
        static HashSet<string> ListedFamilies(string domainFolder, string root)
        {
            if (!Directory.Exists(domainFolder)) return new HashSet<string>();
            return new HashSet<string>(Directory.GetFiles(domainFolder, "*.ACCat")
                .SelectMany(f => new CatalogIndex(f).Contents).Select(c => Path.GetFullPath(UriPath(root, c.Uri))));
        }

        /// <summary>
        /// Copies a catalog index (to catalogUri) and the families, files and templates it lists
        /// from the drafts folder into the content folder of checkInPath. Families at the target
        /// are replaced only with upgradeParts; with deleteObsolete the families of the domain
        /// that no catalog index there lists, neither before nor after the new index is written,
        /// are removed (a caller may still write a merged index naming the earlier ones). False
        /// when the target cannot be written.
        /// </summary>
        public static bool CheckInCatalog(string tmpIndexFile, string checkInPath, string catalogUri, string draftsLibPath, string templatesPath, bool upgradeParts, bool deleteObsolete)
        {
            string toRoot = ContentFolder(checkInPath);
            string target = UriPath(toRoot, catalogUri);
            CatalogIndex index = new CatalogIndex(tmpIndexFile);
            try
            {
                CopyContents(index, draftsLibPath, toRoot, templatesPath, Path.Combine(toRoot, "Parts", "Templates"), upgradeParts);
                string domainFolder = Path.GetDirectoryName(target);
                HashSet<string> listed = deleteObsolete ? ListedFamilies(domainFolder, toRoot) : null;
                index.WriteToFile(target);
                if (deleteObsolete)
                {
                    listed.UnionWith(ListedFamilies(domainFolder, toRoot));
                    foreach (string file in Directory.GetFiles(domainFolder, "*.ACItem", SearchOption.AllDirectories))
                    {
                        if (!listed.Contains(Path.GetFullPath(file))) DeleteFileItem(file, toRoot);
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Removes one family file of a catalog folder, and its class folder once empty.</summary>
        public static void DeleteFileItem(string file, string catalogFolder)
        {
            string path = Path.GetFullPath(file);
            if (!path.StartsWith(Path.GetFullPath(catalogFolder)) || !File.Exists(path)) return;
            File.Delete(path);
            string folder = Path.GetDirectoryName(path);
            if (!Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
        }

        /// <summary>The content domains for which the folder (or model) holds part catalogs.</summary>
        public static List<string> GetPartContentDomains(string modelOrFolder)
        {
            string parts = Path.Combine(ContentFolder(modelOrFolder), "Parts");
            if (!Directory.Exists(parts)) return new List<string>();
            return Directory.GetDirectories(parts).Where(d => Directory.GetFiles(d, "*.ACCat").Length > 0).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// The catalogs of one content domain of the folder (or model): name and index Uri
        /// (/Parts/&lt;domain&gt;/&lt;catalog&gt;.ACCat, below the content folder).
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetPartCatalogList(string modelOrFolder, string domain)
        {
            string folder = Path.Combine(ContentFolder(modelOrFolder), "Parts", domain);
            if (!Directory.Exists(folder)) return new List<KeyValuePair<string, string>>();
            return Directory.GetFiles(folder, "*.ACCat").Select(f => new KeyValuePair<string, string>(Path.GetFileNameWithoutExtension(f), "/Parts/" + domain + "/" + Path.GetFileName(f))).ToList();
        }
    }
}
