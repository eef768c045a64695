/*
 * Works out the folders and files the catalog builder reads and writes: per-user and shared data
 * folders, library roots taken from the application settings, catalog index (.ACCat) and part
 * family (.ACItem) locations under a drafts folder, and culture-specific resource files. Several
 * getters create the folder they return. The catalog and item lookups move files from older
 * layouts by copying them to the new place and renaming the old file with a .bak suffix.
 * GetPartsLibType classifies a path and feeds getIcbtFileName and
 * getCatalogNameFromIcbtACCatPathName. Other helpers compare UTC write times, copy files and
 * trees, and read installed content folders from the registry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Configuration;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.Constants;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class FilePathUtils
    {
        // Win32 error codes (the low word of an IO exception's HResult).
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_SHARING_VIOLATION = 32;
        public const int ERROR_LOCK_VIOLATION = 33;
        public const int ERROR_NETWORK_ACCESS_DENIED = 65;
        public static string kCatalogBuilderBaseName = HelperUtils.GetCurrentExeFileName(false);
        public const string kSizeEditingPropertySettings = "SizeEditingPropertySettings.json";
        /// <summary>
        /// A settable static, not a constant; in this class only getACCatFileName reads it, while
        /// GetPartsLibType, getCatalogNameFromIcbtACCatPathName and GetCatalogUri use the literal
        /// ".ACCat".
        /// </summary>
        public static string CatalogIndexFileExtension = ".ACCat";
        public const string kExternalEdit = "ExternalEdit";
        public const string kFileExtension_XlsXExtension = "xlsx";
        public const string kFileDotExtension_XlsXExtension = "." + kFileExtension_XlsXExtension;
        public const string kCatalogBuilderRecentFileStoreExtension = "xml";
        private const string kFileExtension_PartEditorTemplate = "icbt"; //Part Template
        public const string kFileDotExtension_PartEditorTemplate = "." + kFileExtension_PartEditorTemplate;
        public const string PartFamilyTemplateExtension = "icbt"; // replaced by kFileExtension_PartEditorTemplate
        public const string PartFamilyFileExtension = ".ACItem";
        public const string A2DSectionFileExtension = ".A2DSections";

        /// <summary>
        /// Relative fragment joined with the platform separator, which GetPartsLibType looks for
        /// anywhere in a path, ignoring case, to mark ModelLibrary; a path written with forward
        /// slashes will not contain it.
        /// </summary>
        private static string m_modelCheckSubPath = Path.Combine(".files", "unver", "Content", "Parts");

        [DllImport("shlwapi.dll", EntryPoint = "PathIsNetworkPath")]
        private static extern bool PathIsNetworkPath(string pszPath);

        /// <summary>
        /// GetPartsLibType returns LocalLibrary, MyPartsLibrary, ModelLibrary, WorkLibrary or
        /// Unknown; CustomizedLibrary and CivilLibrary are not produced in this class.
        /// </summary>
        public enum ContentLibType
        {
            ModelLibrary,
            LocalLibrary,
            MyPartsLibrary,
            WorkLibrary,
            CustomizedLibrary,
            CivilLibrary,
            Unknown
        };


        /// <summary>
        /// Per-user roaming application-data folder plus vendor and product subfolders; each read
        /// creates it if missing, so callers such as the MyPartsLibraryPath fallback can write into
        /// it at once.
        /// </summary>
        public static string RoamingFolder
        {
            get
            {
                string roamingAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string roamingFolder = Path.Combine(roamingAppDataDir, "Autodesk", ProductConstants.kMainName_Toolset);
                if (!Directory.Exists(roamingFolder))
                    Directory.CreateDirectory(roamingFolder);
                return roamingFolder;
            }
        }

        /// <summary>
        /// Built on the shared public Documents folder (SpecialFolder.CommonDocuments) with the
        /// same subfolders as RoamingFolder; unlike RoamingFolder it is not created here.
        /// </summary>
        public static string CommonAppData
        {
            get
            {
                string commonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                return Path.Combine(commonAppDataDir, "Autodesk", ProductConstants.kMainName_Toolset);
            }
        }

        /// <summary>
        /// Ends with a directory separator, as TemplatesPath does, so a file name can be appended
        /// by plain string concatenation.
        /// </summary>
        public static string TexturePath
        {
            get
            {
                return Path.Combine(CommonAppData, "Shape Images") + Path.DirectorySeparatorChar;
            }
        }

        public static string TestDLLsPath
        {
            get
            {
                return Path.Combine(HelperUtils.GetCurrentExeFilePath(), "TestDLLs");
            }
        }

        public static string TestResultsPath
        {
            get
            {
                return Path.Combine(HelperUtils.GetCurrentExeFilePath(), "TestResults");
            }
        }

        public static string TestResultsFilePath
        {
            get
            {
                return Path.Combine(TestResultsPath, "AdiCtCatalogBuilderTestResults.json");
            }
        }

        public static string TemplatesPath
        {
            get
            {
                return Path.Combine(CommonAppData, "Shape Templates") + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Returned with forward slashes and a trailing '/'. Trace: if ContentLocalLibraryFullPath
        /// is C:\Lib\, Path.Combine gives C:\Lib\Parts\_Schema and the result is
        /// C:/Lib/Parts/_Schema/.
        /// </summary>
        public static string DomainSchemasPath
        {
            get
            {
                string schemasFullPath = Path.Combine(ContentLocalLibraryFullPath, "Parts", "_Schema").Replace('\\', '/');
                if (!schemasFullPath.EndsWith("/"))
                {
                    schemasFullPath += "/";
                }
                return schemasFullPath;
            }
        }

        public static string DomainSchemasFullPath
        {
            get
            {
                return Path.GetFullPath(DomainSchemasPath);
            }
        }

        /// <summary>
        /// Reads the app setting on every access, expands environment variables, switches to
        /// forward slashes and ensures a trailing '/'; e.g. %PUBLIC%\Lib becomes &lt;public
        /// folder&gt;/Lib/. A missing setting reaches ExpandEnvironmentVariables as null, which
        /// throws ArgumentNullException. The folder is not created.
        /// </summary>
        public static string ContentLocalLibraryPath
        {
            get
            {
                string contentLocalLibraryPath = Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["ContentLocalLibraryPath"]).Replace('\\', '/');
                if (!contentLocalLibraryPath.EndsWith("/"))
                {
                    contentLocalLibraryPath += "/";
                }
                return contentLocalLibraryPath;
            }
        }

        public static string ContentLocalLibraryFullPath
        {
            get
            {
                return Path.GetFullPath(ContentLocalLibraryPath);
            }
        }

        /// <summary>
        /// An empty or missing setting falls back to RoamingFolder\MyPartsLibrary, which is
        /// created; a configured path is not created. Either way it is expanded and normalized like
        /// ContentLocalLibraryPath.
        /// </summary>
        public static string MyPartsLibraryPath
        {
            get
            {
                string userSpecifiedPath = ConfigurationManager.AppSettings["MyPartsLibraryPath"];
                if (string.IsNullOrEmpty(userSpecifiedPath))
                {
                    userSpecifiedPath = Path.Combine(RoamingFolder, "MyPartsLibrary");
                    Directory.CreateDirectory(userSpecifiedPath);
                }
                string myPartsLibraryPath = Environment.ExpandEnvironmentVariables(userSpecifiedPath).Replace('\\', '/');
                if (!myPartsLibraryPath.EndsWith("/"))
                {
                    myPartsLibraryPath += "/";
                }
                return myPartsLibraryPath;
            }
        }

        public static string MyPartsLibraryFullPath
        {
            get
            {
                return Path.GetFullPath(MyPartsLibraryPath);
            }
        }

        private static string m_defaultFolderToStoreCatalog = null;
        /// <summary>
        /// Computed on first read as a vendor and product subfolder of the user's Documents folder,
        /// then cached. The setter overrides it, and assigning null makes the next read compute the
        /// default again. The folder is not created.
        /// </summary>
        public static string defaultFolderToStoreCatalog
        {
            get
            {
                if (m_defaultFolderToStoreCatalog == null)
                {
                    m_defaultFolderToStoreCatalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Autodesk", ProductConstants.kMainName_Toolset);
                }
                return m_defaultFolderToStoreCatalog;
            }
            set
            {
                m_defaultFolderToStoreCatalog = value;
            }
        }

        public static string GetTemplateFolder()
        {
            return defaultFolderToStoreCatalog;
        }

        /// <summary>
        /// Returns false and leaves fileLastWriteTime as default(DateTime) when the file is
        /// missing. Otherwise it returns the UTC time, so comparisons between results are not
        /// shifted by time zone or daylight-saving changes.
        /// </summary>
        public static bool GetFileLastWriteTimeUtc(string filepath, out DateTime fileLastWriteTime)
        {
            // Microsoft Developer Network says do not use File.GetLastWriteTime, as it returns the local time.
            bool result = false;
            fileLastWriteTime = new DateTime();

            if (File.Exists(filepath))
            {
                fileLastWriteTime = File.GetLastWriteTimeUtc(filepath);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// True when the destination is missing, whether or not the source exists, or when both
        /// exist and the source's UTC write time is strictly later; e.g. source 10:05 and
        /// destination 10:00 give true. Equal times give false, as does a missing source with an
        /// existing destination.
        /// </summary>
        public static bool IsFileNewer(string sourceFile, string destinationFile)
        {
            bool isFileNewer = false;
            if (File.Exists(destinationFile) && File.Exists(sourceFile))
            {
                DateTime sourceFileLastWriteTime = new DateTime();
                GetFileLastWriteTimeUtc(sourceFile, out sourceFileLastWriteTime);

                DateTime destinationFileLastWriteTime = new DateTime();
                if (GetFileLastWriteTimeUtc(destinationFile, out destinationFileLastWriteTime))
                {
                    if (sourceFileLastWriteTime > destinationFileLastWriteTime)
                    {
                        isFileNewer = true;
                    }
                }
            }
            else if (!File.Exists(destinationFile))
            {
                isFileNewer = true;
            }

            return isFileNewer;
        }

        /// <summary>
        /// True only when the file exists and either saveTime is default(DateTime), treated as
        /// never saved, or the file's UTC write time is strictly later. saveTime must be UTC,
        /// because DateTime comparison ignores Kind.
        /// </summary>
        public static bool IsSavedFileNewer(string filepath, DateTime saveTime)
        {
            bool result = false;
            if (File.Exists(filepath))
            {
                DateTime fileLastWriteTime = new DateTime();
                if (saveTime.Equals(fileLastWriteTime))
                {
                    //DB Case 28: Unsaved template and then user installs the content got the overwrite dialog popped up.
                    result = true;
                }
                else if (GetFileLastWriteTimeUtc(filepath, out fileLastWriteTime))
                {
                    if (fileLastWriteTime > saveTime)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tries a read-write open with shared access and treats any exception as read-only,
        /// including a set read-only attribute, missing permission, or another process holding the
        /// file without write sharing. A path that does not exist, including an empty one, gives
        /// false.
        /// </summary>
        public static bool isFileReadOnly(string strFileName)
        {
            bool bReadOnly = true;
            FileStream fileStream = null;

            try
            {
                if (File.Exists(strFileName))
                {
                    // If it can be opened no exception will be thrown
                    using (fileStream = File.Open(strFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        // If we got here, the file at least not readonly
                        bReadOnly = false;
                    }
                }
                else
                {
                    // Returns false when filename is empty
                    bReadOnly = false;
                }
            }
            catch (Exception)
            { }
            return bReadOnly;
        }

        public static bool IsFileTypePresentInDirectory(string folderPath, string fileTypeExtensionPattern)
        {
            bool isFilePresent = Directory.GetFiles(folderPath, fileTypeExtensionPattern).Length > 0 ? true : false;
            return isFilePresent;
        }

        /// <summary>
        /// Renames a.ACItem to a.ACItem.bak, first deleting an older backup because File.Move
        /// throws if the target exists; afterwards the original path is gone. A missing file is
        /// left alone.
        /// </summary>
        public static void CreateBakFile(string FileName)
        {
            if (File.Exists(FileName))
            {
                string bakFileName = FileName + ".bak";
                if (File.Exists(bakFileName))
                {
                    File.Delete(bakFileName);
                }
                File.Move(FileName, bakFileName);
            }
        }

        public static string SanitizeFileName(string fileName)
        {
            return JSONUtils.HelperUtils.SanitizeFileName(fileName);
        }

        /// <summary>
        /// Only a path that does not exist is rewritten: it is re-rooted onto the current template
        /// folder whatever user profile it was saved under. The result is kept only if that file
        /// exists; otherwise the input comes back unchanged.
        /// </summary>
        public static string convertDocumentsFolder(string fileName)
        {
            string returnString = fileName;
            if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
            {
                try
                {
                    // The backslash doubling runs after the user name is swapped for [^\]*, so the
                    // class also becomes the valid [^\\]*. Trace with template folder
                    // C:\Users\newuser\Documents\X: the pattern is
                    // ^C:\\Users\\[^\\]*\\Documents\\X, and C:\Users\olduser\Documents\X\a.icbt
                    // becomes C:\Users\newuser\Documents\X\a.icbt.
                    string tmpStr = ("^" + GetTemplateFolder().Replace(System.Environment.UserName, @"[^\]*")).Replace(@"\", @"\\");
                    // A pattern the Regex constructor rejects throws ArgumentException, which the
                    // catch turns into returning the input unchanged.
                    Regex r = new Regex(tmpStr, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
                    returnString = r.Replace(fileName, GetTemplateFolder());
                    if (!File.Exists(returnString))
                    {
                        returnString = fileName;
                    }
                }
                catch (ArgumentException)
                { }
            }
            return returnString;
        }

        /// <summary>
        /// Checks in this order: under the local library's Parts folder, under the My Parts
        /// library's Parts folder, containing m_modelCheckSubPath, then by extension, where .ACCat
        /// and .icbt give WorkLibrary. The first three set only cName and leave bPath null. Any
        /// other extension gives Unknown with both outputs null. The prefix tests use GetFullPath
        /// results with backslashes, so filePath must be a full backslash path to match them.
        /// </summary>
        public static ContentLibType GetPartsLibType(string filePath, out string bPath, out string cName)
        {
            ContentLibType type = ContentLibType.Unknown;
            bPath = null;
            cName = null;
            if (filePath.StartsWith(Path.Combine(ContentLocalLibraryFullPath, "Parts"), StringComparison.CurrentCultureIgnoreCase))
            {
                cName = Path.GetFileNameWithoutExtension(filePath);
                type = ContentLibType.LocalLibrary;
            }
            else if (filePath.StartsWith(Path.Combine(MyPartsLibraryFullPath, "Parts"), StringComparison.CurrentCultureIgnoreCase))
            {
                cName = Path.GetFileNameWithoutExtension(filePath);
                type = ContentLibType.MyPartsLibrary;
            }
            else if (filePath.IndexOf(m_modelCheckSubPath, StringComparison.OrdinalIgnoreCase) > -1)
            {
                cName = Path.GetFileNameWithoutExtension(filePath);
                type = ContentLibType.ModelLibrary;
            }
            else
            {
                string extension = Path.GetExtension(filePath);
                if (string.Equals(extension, ".ACCat", StringComparison.InvariantCultureIgnoreCase))
                {
                    string icbt = System.IO.Path.ChangeExtension(filePath, kFileDotExtension_PartEditorTemplate);
                    icbt = System.IO.Path.GetFullPath(icbt);
                    // Trace for D:\Drafts\Cat1\Parts\Pipes\Cat1.ACCat: "Parts" sits at index 3, so
                    // the join keeps D:\Drafts\Cat1, the catalog folder. Without a "Parts"
                    // segment, D:\X\foo.ACCat keeps D:\X. The "Parts" match is exact and
                    // case-sensitive.
                    string[] parts = icbt.Split(new char[] { Path.DirectorySeparatorChar });
                    const string icbtTemplateSubFolder = "Parts";
                    // the parent folder of "Parts" folder is the parent folder of the template file
                    if (parts.Contains(icbtTemplateSubFolder))
                        icbt = String.Join(Path.DirectorySeparatorChar.ToString(), parts, 0, parts.ToList().IndexOf(icbtTemplateSubFolder));
                    else
                        icbt = String.Join(Path.DirectorySeparatorChar.ToString(), parts, 0, parts.Length - 1);

                    // A folder supplies its name as the catalog name, and a file has its extension
                    // dropped. If GetAttributes throws, for example because the path does not
                    // exist, the last segment is used. In the trace, cName is Cat1 and bPath is
                    // D:\Drafts.
                    try
                    {
                        FileAttributes attr = File.GetAttributes(icbt);
                        if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            cName = Path.GetFileName(icbt);
                        }
                        else
                        {
                            cName = Path.GetFileNameWithoutExtension(icbt);
                        }
                    }
                    catch (Exception)
                    {
                        cName = Path.GetFileName(icbt);
                    }
                    bPath = Path.GetDirectoryName(icbt);
                    type = ContentLibType.WorkLibrary;
                }
                else if (string.Equals(extension, kFileDotExtension_PartEditorTemplate, StringComparison.InvariantCultureIgnoreCase))
                {
                    cName = Path.GetFileNameWithoutExtension(filePath);
                    bPath = Path.GetDirectoryName(filePath);
                    type = ContentLibType.WorkLibrary;
                }
            }
            return type;
        }

        /// <summary>
        /// Return the path of the folder containing .ACCat files of a given catalog
        /// </summary>
        /// <param name="draftsFolder"></param>
        /// <param name="catalogName"></param>
        /// <returns></returns>
        public static string getACCatFolder(string draftsFolder, string catalogName, string contentDomain = null)
        {
            // Gives <draftsFolder>\<catalogName>\Parts\<domain>, taking the schema's domain only
            // when contentDomain is null; an empty string is used as given. The folder is created,
            // so mere lookups create it too.
            string catFolder = Path.Combine(draftsFolder, catalogName, "Parts", contentDomain ?? SchemaUtils.ActualSchema.ContentDomain);
            if (!Directory.Exists(catFolder))
            {
                Directory.CreateDirectory(catFolder);
            }
            return catFolder;
        }

        /// <summary>
        /// If &lt;catalog folder&gt;\&lt;catalogName&gt;.ACCat is missing, an older index is moved
        /// into place. The fixed legacy name at the catalog root is tried first, then trailing
        /// pieces of catalogDefinitionFile. The path is returned whether or not a file ends up
        /// there.
        /// </summary>
        public static string getACCatFileName(string draftsFolder, string catalogName, string contentDomain = null, string catalogDefinitionFile = null)
        {
            string catFileName = Path.Combine(getACCatFolder(draftsFolder, catalogName, contentDomain), catalogName + CatalogIndexFileExtension);
            if (!File.Exists(catFileName))
            {
                string oldCatFileName = Path.Combine(draftsFolder, catalogName, "AutoDesk Shared Content Catalog Index.ACCat");
                if (File.Exists(oldCatFileName))
                {
                    updateFileFolderOldNew(oldCatFileName, catFileName);
                }
                else if (!string.IsNullOrEmpty(catalogDefinitionFile))
                {
                    string[] parts = catalogDefinitionFile.Split(new char[] { Path.DirectorySeparatorChar });
                    // Probes suffixes shortest first. For Parts\Pipes\Cat1.ACCat, i=0 probes the
                    // catalog root itself, a folder, so File.Exists is false. Then i=1 probes
                    // Cat1.ACCat, i=2 Pipes\Cat1.ACCat and i=3 the whole path. The bound i <=
                    // parts.Length keeps the start index at zero or above. An absolute definition
                    // is probed as itself last, since Path.Combine drops parts before a rooted
                    // one.
                    for (int i = 0; i <= parts.Length; i++)
                    {
                        oldCatFileName = Path.Combine(draftsFolder, catalogName, string.Join(Path.DirectorySeparatorChar.ToString(), parts, parts.Length - i, i));
                        if (File.Exists(oldCatFileName))
                        {
                            updateFileFolderOldNew(oldCatFileName, catFileName);
                            break;
                        }
                    }
                }
            }
            return catFileName;
        }

        public static string getACItemFolder(string draftsFolder, string catalogName, string className, string contentDomain = null)
        {
            string item = Path.Combine(getACCatFolder(draftsFolder, catalogName, contentDomain), className);
            if (!Directory.Exists(item))
            {
                Directory.CreateDirectory(item);
            }
            return item;
        }

        /// <summary>
        /// An empty className is recovered first. It comes from the second-to-last segment of uri,
        /// so /Parts/Pipes/ClassA/abc gives ClassA, and a uri without '/' throws
        /// IndexOutOfRangeException. Failing that, the catalog tree is searched for
        /// &lt;pfamId&gt;.ACItem and ClassName is read from the first file found; the method
        /// returns null if there is none.
        /// </summary>
        public static string getACItemFileName(string draftsFolder, string catalogName, string className, string pfamId, out bool updPFam, string contentDomain = null, string uri = null)
        {
            updPFam = false;  //Didn't find the .ACItem in the _Catalogs folder
            // className check added to be compatible with previous catalog creation
            // no hexified names should be used as child folder names
            if (string.IsNullOrEmpty(className))
            {
                if (!string.IsNullOrEmpty(uri))
                {
                    string[] words = uri.Split('/');
                    className = words[words.Length - 2];
                }
                else
                {
                    string[] files = Directory.GetFiles(Path.Combine(draftsFolder, catalogName), pfamId + PartFamilyFileExtension, SearchOption.AllDirectories);
                    if (files != null && files.Length > 0)
                    {
                        JSONUtils.PartFamily.JSONPartFamily pFamJson = new JSONUtils.PartFamily.JSONPartFamily();
                        ((JSONUtils.SELLAVIABaseJSON)pFamJson).ReadFromFile(files[0]);
                        className = pFamJson.ClassName;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            string cItemPath = getACItemFolder(draftsFolder, catalogName, className, contentDomain);
            string pFamFileName = Path.Combine(cItemPath, pfamId + PartFamilyFileExtension);

            // A missing target is filled from the old flat layout at the catalog root: the file is
            // copied, the old one becomes .bak, updPFam is set and the current template is marked
            // modified. This needs CurrentCatalogTemplate.Template to be set.
            if (!File.Exists(pFamFileName))
            {
                // Check for opFam
                string opFamFilePath = Path.Combine(draftsFolder, catalogName, pfamId + PartFamilyFileExtension);
                if (File.Exists(opFamFilePath))
                {
                    updateFileFolderOldNew(opFamFilePath, pFamFileName);
                    updPFam = true;
                    CurrentCatalogTemplate.Template.IsModified = true;
                }
            }

            return pFamFileName;
        }

        /// <summary>
        /// File.Copy without overwrite throws IOException if the target exists, so callers invoke
        /// this only after finding the target missing. Renaming the source to .bak afterwards keeps
        /// the old data.
        /// </summary>
        private static void updateFileFolderOldNew(string opFamFilePath, string pFamFileName)
        {
            string pFamFolder = Path.GetDirectoryName(pFamFileName);
            if (!Directory.Exists(pFamFolder))
            {
                Directory.CreateDirectory(pFamFolder);
            }
            File.Copy(opFamFilePath, pFamFileName);
            CreateBakFile(opFamFilePath);
        }

        public static void copyFile(string source, string dest)
        {
            if (String.Equals(source, dest, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (File.Exists(dest))
            {
                // Attributes are cleared first because File.Copy will not overwrite, and
                // File.Delete will not remove, a read-only file. The final SetAttributes leaves
                // the copy writable even when the source was read-only.
                File.SetAttributes(dest, FileAttributes.Normal);
                string bakFile = dest + ".bak";
                if (File.Exists(bakFile))
                {
                    File.SetAttributes(bakFile, FileAttributes.Normal);
                    File.Delete(bakFile);
                }
                File.Copy(dest, bakFile, true);
            }
            File.Copy(source, dest, true);
            File.SetAttributes(dest, FileAttributes.Normal);
        }

        /// <summary>
        /// Copies every file in the sourceDir tree whose extension equals fileExtension exactly
        /// into destDir; the comparison includes the dot and is case-sensitive. Same-named files
        /// from different subfolders overwrite each other, and copyFile keeps the previous one as
        /// .bak. Each level has its own try, so an error skips the rest of that level but not
        /// sibling calls. A missing destDir makes every copy fail silently.
        /// </summary>
        public static void fileCopyFromSourceDirToFlatDestination(string sourceDir, string destDir, string fileExtension)
        {
            try
            {
                // flat copy of files
                foreach (var file in Directory.GetFiles(sourceDir).Where(fileName => { return Path.GetExtension(fileName) == fileExtension; }))
                {
                    var sourceFileName = Path.GetFileName(file);
                    if (sourceFileName != null)
                        copyFile(file, Path.Combine(destDir, sourceFileName));
                }
                // recursive call copy of subsequent directories
                foreach (var directory in Directory.GetDirectories(sourceDir))
                {
                    fileCopyFromSourceDirToFlatDestination(directory, destDir, fileExtension);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Depth-first search for the first folder whose name equals subDirNameAsDestination under
        /// ordinal, case-sensitive comparison. It returns that folder when includeSubDir is true,
        /// otherwise its parent, and null if none is found. E.g. root D:\tmp with target Parts and
        /// tree D:\tmp\x\Cat1\Parts gives D:\tmp\x\Cat1. A rootDir ending in a separator has an
        /// empty name and never matches itself.
        /// </summary>
        public static string DirectoryContainingSpecificFolder(string rootDir, string subDirNameAsDestination, bool includeSubDir = false)
        {
            //leaf case
            var rootDirName = Path.GetFileName(rootDir);
            if (rootDirName != null && rootDirName.Equals(subDirNameAsDestination))
            {
                if (includeSubDir)
                    return rootDir; //return rootdir, child folder is included in the path.
                else
                    return Path.GetDirectoryName(rootDir); //return parent dir, caller will append child folder name to create destination.
            }
            //recursive case
            try
            {
                // A hit is searched twice, once to test and once to return, and includeSubDir
                // passes down unchanged. If listing rootDir throws, this level returns null; inner
                // calls catch their own errors.
                foreach (string subDir in Directory.GetDirectories(rootDir))
                {
                    // for extracting the BIM360 downloaded catalog having the custom drafts name
                    if (includeSubDir)
                    {
                        if (DirectoryContainingSpecificFolder(subDir, subDirNameAsDestination, true) != null)
                            return DirectoryContainingSpecificFolder(subDir, subDirNameAsDestination, true);
                    }
                    else
                    {
                        if (DirectoryContainingSpecificFolder(subDir, subDirNameAsDestination) != null)
                            return DirectoryContainingSpecificFolder(subDir, subDirNameAsDestination);
                    }
                }
            }
            catch (Exception)
            { }

            //No Directory exist
            return null;

        }

        /// <summary>
        /// WorkLibrary gives &lt;bPath&gt;\&lt;cName&gt;.icbt, Unknown gives definition plus .icbt
        /// in defaultFolderToStoreCatalog, and library-classified paths come back unchanged. E.g.
        /// D:\Drafts\Cat1\Parts\Pipes\Cat1.ACCat gives D:\Drafts\Cat1.icbt.
        /// </summary>
        public static string getIcbtFileName(string definition)
        {
            string fileName = definition;
            string extension = Path.GetExtension(definition);
            string bPath = null;
            string cName = null;
            ContentLibType libType = GetPartsLibType(definition, out bPath, out cName);

            if (libType == ContentLibType.WorkLibrary)
            {
                fileName = Path.Combine(bPath,  cName + kFileDotExtension_PartEditorTemplate);
            }
            else if (libType == ContentLibType.Unknown)
            {
                // Path.Combine keeps only the second part when definition is rooted, so an
                // absolute unrecognized path just gains the .icbt suffix.
                fileName = Path.Combine(defaultFolderToStoreCatalog, definition + kFileDotExtension_PartEditorTemplate);
            }

            return fileName;
        }

        /// <summary>
        /// A .icbt path gives its own file name. A .ACCat path goes through getIcbtFileName, so the
        /// drafts example gives Cat1 from the catalog folder, while one under the local or My Parts
        /// library keeps its own name. Anything else gives an empty string.
        /// </summary>
        public static string getCatalogNameFromIcbtACCatPathName(string filepath)
        {
            string catalogName = string.Empty;
            if (string.Equals(Path.GetExtension(filepath), kFileDotExtension_PartEditorTemplate, StringComparison.CurrentCultureIgnoreCase))
            {
                catalogName = Path.GetFileNameWithoutExtension(filepath);
            }
            else if (string.Equals(Path.GetExtension(filepath), ".ACCat", StringComparison.CurrentCultureIgnoreCase))
            {
                catalogName = Path.GetFileNameWithoutExtension(getIcbtFileName(filepath));
            }
            return catalogName;
        }

        /// <summary>
        /// Get the localized file path if available for the current culture else the path is in US Culture.
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string getLocalizedFilePath(string basePath, string fileName)
        {
            string fullPath = null;

            if (string.IsNullOrEmpty(basePath))
                basePath = HelperUtils.GetCurrentExeFilePath();

            List<string> roots = new List<string> { App.CurrentCultureName, System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "en-US" };

            foreach (string root in roots)
            {
                fullPath = Path.GetFullPath(Path.Combine(basePath, root, fileName));

                if (File.Exists(fullPath))
                    return fullPath;
            }

            fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (File.Exists(fullPath))
                return fullPath;

            return null;
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the sub dirs part for the specific directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overwrite off, an existing file of the same name throws IOException and
                // stops the copy partway; files already copied stay.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, keep on recursively by copying them to the destination
            // directory.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Keys are file names without extension, so a\Pipe.ACItem and b\Pipe.json share the key
        /// Pipe and only the first enumerated is kept. Existing entries win, and key comparison
        /// follows the dictionary's comparer.
        /// </summary>
        public static void FilesListToDictionary(string directoryName, string searchPattern, SearchOption searchOption, Dictionary<string, string> filesDictionary)
        {
            if (!Directory.Exists(directoryName))
                return;

            var files = Directory.EnumerateFiles(directoryName, searchPattern, searchOption);
            //Add files to dictionary excluding duplicate files
            foreach (string file in files.Where(fileName => !filesDictionary.ContainsKey(Path.GetFileNameWithoutExtension(fileName))))
            {
                filesDictionary.Add(Path.GetFileNameWithoutExtension(file), file);
            }
        }

        /// <summary>
        /// For each of two product subkeys under the current user's vendor key, stores the
        /// customized content folder value keyed by subkey name. An absent key is skipped, and a
        /// key without the value maps to null. Any exception, including a missing vendor key,
        /// returns what was collected so far.
        /// </summary>
        public static Dictionary<string, string> GetInfraworksCustomizedContentFolders()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                RegistryKey autodeskRegistry = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Autodesk");
                // Loop through the multiple versions we may have for Infraworks apps - Usually 1 instance exist for PI and ICM, and From 2016 + 2 instances for Rolling sandbox and Rolling release.
                string[] subKeyNames = autodeskRegistry.GetSubKeyNames();
                string[] appNames = new string[] { "InfraWorks", "InfraWorks Rolling Sandbox" };
                foreach (string productName in appNames)
                {
                    RegistryKey iwRegistry = autodeskRegistry.OpenSubKey(productName);
                    if (iwRegistry == null)
                        continue;
                    result[productName] = (string)iwRegistry.GetValue("Drainage_CustomizedContentFolder");
                }
            }
            catch (Exception) { }
            return result;
        }

        public static string GetCatalogUri(string catalogName)
        {
            return string.Format("/{0}/{1}/{2}{3}",
                "Parts",
                SchemaUtils.ActualSchema.ContentDomain,
                SanitizeFileName(catalogName),
                ".ACCat");
        }

        public static string GetCatalogFullPath(string libraryRoot, string catalogName)
        {
            string catalogRelativePath = GetCatalogUri(catalogName);
            // The leading '/' must go because Path.Combine treats /Parts/... as rooted and would
            // drop libraryRoot. E.g. D:\Lib, domain Pipes and catalog Cat1 give
            // D:/Lib/Parts/Pipes/Cat1.ACCat if sanitizing leaves Cat1 unchanged.
            if (catalogRelativePath.StartsWith("/"))
                catalogRelativePath = catalogRelativePath.TrimStart(new char[] { '/' });
            return Path.Combine(libraryRoot, catalogRelativePath).Replace("\\", "/");
        }

        //Get supported Civil3D versions, it is same for Google protobuf release and Json release.
        public static List<Civil3DVersion> GetInstalledCivil3DVersions()
        {
            // Release subkeys matching sAcadReleaseRegex, which is unanchored and ignores case,
            // are opened. Each child matching the unanchored product-code pattern is kept only if
            // it has all three named values and its install folder holds the executable. A missing
            // base key gives an empty list.
            List<Civil3DVersion> listCivil3DVersions = new List<Civil3DVersion>();
            RegistryKey registryAcad = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD");
            if (registryAcad == null)
                return listCivil3DVersions;

            string sAcadProductCodeRegex = @"ACAD-[0-9A-Za-z][0-9A-Za-z]00:\d{3,}";
            string sAcadReleaseRegex = @"R[2-9]\d";
            foreach (string subKey in registryAcad.GetSubKeyNames())
            {
                if (Regex.IsMatch(subKey, sAcadReleaseRegex, RegexOptions.IgnoreCase))
                {
                    RegistryKey registryAcadRelease = registryAcad.OpenSubKey(subKey);
                    if (registryAcadRelease == null)
                        continue;
                    foreach (string subRelease in registryAcadRelease.GetSubKeyNames())
                    {
                        if (!Regex.IsMatch(subRelease, sAcadProductCodeRegex))
                            continue;
                        RegistryKey registrySubRelease = registryAcadRelease.OpenSubKey(subRelease);
                        if (registrySubRelease == null)
                            continue;

                        List<string> lstValues = new List<string>(registrySubRelease.GetValueNames());
                        if (lstValues.Contains("ProductName") && lstValues.Contains("AcadLocation") && lstValues.Contains("AECCContent_Dir"))
                        {
                            string sAcadLocation = registrySubRelease.GetValue("AcadLocation").ToString();
                            string sAcadExePath = Path.Combine(sAcadLocation, "acad.exe");
                            if (File.Exists(sAcadExePath))
                            {
                                string sProductName = registrySubRelease.GetValue("ProductName").ToString();
                                string sAECCContent_Dir = registrySubRelease.GetValue("AECCContent_Dir").ToString();

                                Civil3DVersion cv3dVersion = new Civil3DVersion(sProductName, sAECCContent_Dir);
                                listCivil3DVersions.Add(cv3dVersion);
                            }
                        }
                    }
                }
            }

            return listCivil3DVersions;
        }

        public class Civil3DVersion
        {
            public Civil3DVersion(string productName, string contentRoot)
            {
                ProductName = productName;
                ContentRoot = contentRoot;
            }
            public string ProductName { get; private set; }
            //Product content folder, e.g C:\ProgramData\Autodesk\C3D 2011
            private string ContentRoot { get; set; }
            //Pressure pipe content folder, e.g C3D2011: C:\ProgramData\Autodesk\C3D 2011\Pressure Pipes Catalog
            public string PressurePipeContentRoot
            {
                get
                {
                    if (string.IsNullOrEmpty(ContentRoot))
                        return string.Empty;
                    return Path.Combine(ContentRoot, "Pressure Pipes Catalog");
                }
            }
            //Gravity pipe content folder, e.g :C3D2011: C:\ProgramData\Autodesk\C3D 2011\Pipes Catalog
            public string GravityPipeContentRoot
            {
                get
                {
                    if (string.IsNullOrEmpty(ContentRoot))
                        return string.Empty;
                    return Path.Combine(ContentRoot, "Pipes Catalog");
                }
            }
            //Gravity pipe template content folder: C3D2011: C:\ProgramData\Autodesk\C3D 2011\ContentLibrary
            public string GravityPipeTemplateRoot
            {
                get
                {
                    if (string.IsNullOrEmpty(ContentRoot))
                        return string.Empty;
                    return Path.Combine(ContentRoot, "ContentLibrary");
                }
            }
        };

        public static string GetIwLogPath()
        {
            return Path.Combine(CurrentCatalogTemplate.Template.DraftsFolder, CurrentCatalogTemplate.Template.CatalogName + ".PostReport.log");
        }

        /// <summary>
        /// Network paths come back unchanged; any other path has each backslash turned into '/',
        /// e.g. C:\Lib\a.json becomes C:/Lib/a.json.
        /// </summary>
        public static string GetUnixFormatPath(string path)
        {
            return PathIsNetworkPath(path) ? path : path.Replace("\\", "/");
        }
    }
}
