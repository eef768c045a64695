/*
 * Manages a pipe specification that lives in two files: a package file and a separate SQLite data
 * file. The package holds four XML parts (branch table, part use priorities, notes and spec sheet
 * settings) and an external relationship that names the data file. Factory methods create, copy or
 * open a specification and, when write access is wanted, take an exclusive .lck file beside the
 * package. Holding that handle is what makes the instance writable, and AcceptChanges refuses to
 * commit without it. Each sub-object is saved and loaded through SavePackagePart and
 * LoadPackagePart, keyed by a part URI, a relationship id and a relationship type. Part queries
 * are reordered by the use priorities for a nominal diameter.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.Common;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.IO.Packaging;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    /// <summary>
    /// This class defines the a Pipe Component Specification.
    /// </summary>
    public class PipePartSpecification : PartsRepository
    {
        /* ---------------------------------------------------------------------
         * (1) -- Data Members
         * --------------------------------------------------------------------- */
        #region Data Members

        private string m_packagefilename;
        /// <summary>
        /// Path of the SQLite data file. The package factories derive it from the package name with
        /// the pspc extension, and LoadDataPart resolves it when a package is opened; Load passes
        /// it to OpenRepository.
        /// </summary>
        private string m_datafile;

        /// <summary>
        /// Specification object for dealing with Branch Tables.
        /// </summary>
        private SpecBranchTable m_branchtab;

        /// <summary>
        /// Specification object for dealing with Part Use Priorities.
        /// </summary>
        private PartUsePriorities m_partpriorities;

        /// <summary>
        /// Notes sub-object, serialized into its own package part at SpecNotesUri under the
        /// PkgPlantSpecNotes relationship.
        /// </summary>
        private SpecNotes m_specnotes;

        /// <summary>
        /// Spec sheet display settings, serialized into their own package part at
        /// SpecSheetSettingsUri; the collections it holds report alias changes back through this
        /// specification.
        /// </summary>
        private SpecSheetSettings m_specsheetsettings;

        /// <summary>
        /// Open handle on the .lck file next to the package, opened with FileShare.None. Null means
        /// no lock is held, and IsReadOnly then reports true.
        /// </summary>
        private FileStream m_lckfile;

        #endregion

        /* ---------------------------------------------------------------------
         * (2) -- Local Constants
         * --------------------------------------------------------------------- */
        #region Local Constants

        public static string PkgPlantBranchTable        = "PlantBranchTable";
        /// <summary>
        /// Relationship type paired with the PkgPlantBranchTable relationship id.
        /// GetSpecPackagePart returns the part only when both the id and this type match, so the
        /// two must be changed together.
        /// </summary>
        public static string PkgPlantBranchTableType    = "Plant/Specification/BranchTable";

        /// <summary>
        /// Part URI inside the package. SavePackagePart turns it into a pack part URI before
        /// deleting and recreating the part; the loaders find the part through the relationship
        /// instead of this path.
        /// </summary>
        private static string BranchTableUri						    = @"content\branchtable.xml";

        public static string PkgPlantPartPriorities     = "PlantPartPriorities";
        /// <summary>
        /// Relationship type for the part use priorities part; it is checked on load in the same
        /// way as the branch table type.
        /// </summary>
        public static string PkgPlantPartPrioritiesType = "Plant/Specification/PartPriorities";

        private static string PartPrioritiesUri						    = @"content\PartUsePriorities.xml";

        public static string PkgPlantSpecNotes        = "PlantSpecNotes";
        public static string PkgPlantSpecNotesType    = "Plant/Specification/SpecNotes";

        private static string SpecNotesUri				= @"content\SpecNotes.xml";

        public static string PkgPlantSpecSheetSettings = "PlantSpecSheetSettings";
        public static string PkgPlantSpecSheetSettingsType = "Plant/Specification/SpecSheetSettings";

        private static string SpecSheetSettingsUri = @"content\SpecSheetSettings.xml";

        public static string PkgPlantSpecContent        = "PlantSpecContent";
        /// <summary>
        /// Type of the external relationship that SaveDataPart writes and LoadDataPart checks
        /// before it trusts the relationship.
        /// </summary>
        public static string PkgPlantSpecContentType    = "Plant/Specification/Data";

        /// <summary>
        /// Extension of the data file derived from the package path. For example, a package A.pspx
        /// pairs with the data file A.pspc in the same folder.
        /// </summary>
        public static string DataFileExtension          = "pspc";
        public static string PackageFileExtension       = "pspx";

        /// <summary>
        /// Column that holds the name of the catalog a spec part was copied from.
        /// ReferencedCatalogs and SelectPartIdsByCatalogName query it, and NewPartFromCatalogPart
        /// sets it through CatalogId.
        /// </summary>
        public static string PropCatalogId              = "CatalogId";

        /// <summary>
        /// Key in the hints dictionary read by SelectPartRows. A false value under this key turns
        /// off the priority sort for that query; SelectParts uses it to sort once itself.
        /// </summary>
        private static int HintOrder = 1;
        
        #endregion

        /* ---------------------------------------------------------------------
         * (3) -- Constructor(s)
         * --------------------------------------------------------------------- */
        #region Constructor(s)

        /// <summary>
        /// This is the constructor for the class. It resets all the data member 
        /// variables to their default values.
        /// </summary>
        public PipePartSpecification() : base()
        {
            // Both paths start empty, and the factories or Load fill them before any package call.
            // LockSpec returns at once while the package path is still empty.
            m_packagefilename = string.Empty;
            m_datafile = string.Empty;

            // Each sub-object is built with a back-reference to this specification.
            // SpecSheetSettings passes that reference on to its collections, and alias changes
            // fire events through it.
            m_branchtab         = new SpecBranchTable(this);
            m_partpriorities    = new PartUsePriorities(this);
            m_specnotes			= new SpecNotes(this);
            m_specsheetsettings = new SpecSheetSettings(this);

            m_lckfile = null;
        }//end of constructor

        #endregion

        #region CreateSpecification

        /// <summary>
        /// This method creates a new Plant Specification repository with the specified name 
        /// on the provided data store. If the data store is null, the method creates a new 
        /// SQLite data store in the current directory with the specified name. If a null name is provided, 
        /// the method generates a system unique repository name.
        /// The specification data will be stored on a SQLite database with the file name 
        /// specified name plus "_db" suffix.
        /// </summary>
        /// <param name="name">The name for the new repository, if null a unique name is generated for you</param>
        public static PipePartSpecification CreateSpecification(string name, PnPDatabaseLink dblink, string template)
        {
            // Unlike CreateSpecificationData, this tries to lock at once; with no package file name
            // yet there is nothing to lock, so the specification stays read-only.
            PnPDatabase db = CreateRepositoryDatabase(name, dblink, template,typeof(PipePartSpecification));
            PipePartSpecification spec = new PipePartSpecification();
            spec.InitizeRepository(db, name, typeof(PipePartSpecification).ToString());
            spec.LockSpec();
            return spec;
        }
        /// <summary>
        /// Builds the database and the repository without touching any package file or lock. The
        /// package factories call it and then set the file paths themselves before saving.
        /// </summary>
        internal static PipePartSpecification CreateSpecificationData(string name, PnPDatabaseLink dblink, string template)
        {
            PnPDatabase db = CreateRepositoryDatabase(name, dblink, template, typeof(PipePartSpecification));
            PipePartSpecification spec = new PipePartSpecification();
            spec.InitizeRepository(db, name, typeof(PipePartSpecification).ToString());
            return spec;
        }

        public static PipePartSpecification CreateSpecificationPackage(string name,string packagefile, string template)
        {
            // The data source is a SQLite file next to the package: for a package A.pspx it is
            // A.pspc, and that is the same path stored in m_datafile.
            PnPDatabaseLink dblink = new PnPDatabaseLink();
            dblink.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
            string datafile = Path.ChangeExtension(packagefile,DataFileExtension);
            dblink.Add("Data Source",datafile);

            PipePartSpecification spec = CreateSpecificationData(name, dblink, template);
            // The paths must be set before SavePackage, which opens m_packagefilename, and before
            // LockSpec, which derives the lock name from it.
            spec.m_packagefilename = packagefile;
            spec.m_datafile = datafile;
            // Create mode writes a fresh package, replacing any file with that name, and the lock
            // is then taken on the new package.
            spec.SavePackage(true);
            spec.LockSpec();

            return spec;
        }

        /// <summary>
        /// Same as the overload above, but the caller's link decides where the data lives.
        /// m_datafile is still derived from the package name, so SaveDataPart records A.pspc
        /// whatever the link points to.
        /// </summary>
        public static PipePartSpecification CreateSpecificationPackage(string name,string packagefile, PnPDatabaseLink dblink, string template)
        {
            string datafile = Path.ChangeExtension(packagefile,DataFileExtension);

            PipePartSpecification spec = CreateSpecificationData(name, dblink, template);
            spec.m_packagefilename = packagefile;
            spec.m_datafile = datafile;
            spec.SavePackage(true);
            spec.LockSpec();
            return spec;
        }

        /// <summary>
        /// Copies the source database into a new SQLite file beside packagefile and copies the four
        /// package sub-objects in memory. It then writes the new package and locks it.
        /// </summary>
        public static PipePartSpecification CreateCopy(string name, string packagefile, PipePartSpecification s_spec)
        {
            PnPDatabaseLink dblink = new PnPDatabaseLink();
            dblink.DatabaseEngine = PnPDatabase.SQLiteEngineClass;
            string datafile = Path.ChangeExtension(packagefile, DataFileExtension);
            dblink.Add("Data Source", datafile);

            PnPDatabase database = PnPDatabase.CreateCopy(dblink, s_spec.Database);
            PipePartSpecification spec = new PipePartSpecification();
            spec.InitizeRepository(database, name, typeof(PipePartSpecification).ToString());
            // The sub-objects have to be copied before SavePackage, because SavePackage serializes
            // them into the new package.
            spec.CopyParts(s_spec);
            spec.m_packagefilename = packagefile;
            spec.m_datafile = datafile;
            spec.SavePackage(true);
            spec.LockSpec();
            return spec;
        }

        /// <summary>
        /// Each sub-object copies from its counterpart in s_spec. See SpecSheetSettings.CopyFrom
        /// for which settings members end up shared with the source rather than copied.
        /// </summary>
        private void CopyParts(PipePartSpecification s_spec)
        {
            m_branchtab.CopyFrom(s_spec.BranchTable);
            m_partpriorities.CopyFrom(s_spec.PartPriorities);
            m_specnotes.CopyFrom(s_spec.Notes);
            m_specsheetsettings.CopyFrom(s_spec.SpecSettings);
        }

        /// <summary>
        /// Opens read-write, so a lock is attempted. If another instance holds it, the
        /// specification still opens, but read-only.
        /// </summary>
        public static PipePartSpecification OpenSpecification(string specfile)
        {
            return OpenSpecification(specfile, true);
        }

        /// <summary>
        /// Load throws PartRepositoryException when the package cannot be opened. With bReadWrite
        /// false no lock is attempted and the instance stays read-only for its whole life.
        /// </summary>
        public static PipePartSpecification OpenSpecification(string specfile, bool bReadWrite)
        {
            PipePartSpecification spec = new PipePartSpecification();
            spec.Load(specfile);
            if (bReadWrite)
            {
                spec.LockSpec();
            }
            return spec;
        }

        /// <summary>
        /// The base repository is closed first. The lock file is then released and deleted, so
        /// another instance can open the package for writing.
        /// </summary>
        public override void Close()
        {
            base.Close();
            UnlockSpec();
        }

        public bool IsReadOnly 
        {
            get 
            {
                // A failed LockSpec leaves the handle null, so a package locked elsewhere opens
                // read-only without raising any error.
                return m_lckfile == null;
            }
        }

        /// <summary>
        /// The lock name is the package folder plus the package file name with the lck extension,
        /// so specs\A.pspx gives specs\A.lck. FileShare.None makes a second open fail while this
        /// handle is alive; that exception is swallowed and m_lckfile stays null.
        /// </summary>
        internal void LockSpec()
        {
            string packagefilename = m_packagefilename;
            if (string.IsNullOrEmpty(packagefilename))
                return;
            string folder = Path.GetDirectoryName(packagefilename);
            string filename = Path.GetFileNameWithoutExtension(packagefilename);
            string lcking = Path.Combine(folder, string.Format(@"{0}.{1}", filename, "lck"));
            try
            {
                m_lckfile = File.Open(lcking, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
            }
        }

        internal void UnlockSpec()
        {
            if (m_lckfile != null)
            {
                // The path is read from the handle before it is closed, because the handle is
                // where the name is kept; the file is deleted afterwards.
                string name = m_lckfile.Name;
                m_lckfile.Close();
                m_lckfile.Dispose();
                File.Delete(name);
            }
        }

        internal void Load(string specfile)
        {
            // Cleared first so that LoadDataPart alone decides which file OpenRepository receives.
            // The value stays empty if the package has no data relationship.
            m_datafile = string.Empty;

            // Open failures are swallowed here and reported below as RepositoryDoesNotExist.
            Package package = null;
            try
            {
                package = Package.Open(specfile, FileMode.Open, FileAccess.Read);
            }
            catch
            {
            }
            if (package != null)
            {
                // Recorded only after a successful open, because LoadDataPart's fallback derives
                // the data path from it.
                m_packagefilename = specfile;
                try
                {
                    // The XML parts are loaded first, and LoadDataPart runs last to set
                    // m_datafile. OpenRepository needs that path after the package has been
                    // closed.
                    LoadBranchTablePart(package);
                    LoadPartUsePrioritiesPart(package);
                    LoadSpecNotesPart(package);
                    LoadSpecSheetSettingsPart(package);
                    LoadDataPart(package);
                }
                finally
                {
                    package.Close();
                }
            }
            else
            {
                throw new PartRepositoryException(ErrorStatus.RepositoryDoesNotExist);
            }

            // The data file is opened separately, after the package is closed; from then on the
            // database caches its rows.
            OpenRepository(m_datafile);
            Database.CacheAlways = true;
        }

        #region Save/Load

        /// <summary>
        /// With bCreate true the package file is created or overwritten; with false an existing
        /// file is opened, and a missing one throws. In both cases every XML part is rewritten and
        /// the data relationship is replaced.
        /// </summary>
        private void SavePackage(bool bCreate)
        {
            FileMode mode = FileMode.Open;
            if (bCreate)
            {
                mode = FileMode.Create;
            }

            using (Package package = Package.Open(m_packagefilename,mode))
            {
                SaveBranchTablePart(package);
                SavePartUsePrioritiesPart(package);
                SaveSpecNotesPart(package);
                SaveSpecSheetSettingsPart(package);
                SaveDataPart(package);
            }
        }

        /// <summary>
        /// Re-reads every part from disk into the existing sub-objects. RejectChanges uses it to
        /// drop edits that have not been saved.
        /// </summary>
        private void LoadPackage()
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                LoadBranchTablePart(package);
                LoadPartUsePrioritiesPart(package);
                LoadSpecNotesPart(package);
                LoadSpecSheetSettingsPart(package);
                LoadDataPart(package);
            }
        }

        /// <summary>
        /// Any existing part at the URI is deleted first, because CreatePart fails when a part with
        /// that URI already exists. The sub-object's XML is then written into a new compressed
        /// text/xml part, and the package relationship whose id is name is replaced so it points at
        /// the new part.
        /// </summary>
        private void SavePackagePart(Package package, string name, string type, string uri, SpecificationPackagePart ppart)
        {
            Uri partUriTest = PackUriHelper.CreatePartUri(new Uri(uri, UriKind.Relative));

            package.DeletePart(partUriTest);

            PackagePart packagePartDoc = package.CreatePart(partUriTest, "text/xml",CompressionOption.Normal);

            // Serializing into memory and rewinding to position 0 means CopyStream starts at the
            // beginning of the finished XML.
            using (MemoryStream stream = new MemoryStream())
            {
                ppart.ToStream(stream);
                stream.Position = 0;
                CopyStream(stream,packagePartDoc.GetStream());
            }

            package.DeleteRelationship(name);
            package.CreateRelationship(packagePartDoc.Uri, TargetMode.Internal, type, name);
        }

        /// <summary>
        /// Event firing is turned off while the sub-object reads its part, so loading does not
        /// broadcast operations. The previous setting is restored in finally, even on failure. When
        /// no matching part exists, ppart is left as it was.
        /// </summary>
        private void LoadPackagePart(Package package, string name, string type, string uri, SpecificationPackagePart ppart)
        {
            bool ef = EnableEventFiring;
            EnableEventFiring = false;
            try
            {
                PackagePart packagePartDoc = GetSpecPackagePart(package, name, type);
                if (packagePartDoc != null)
                {
                    ppart.FromStream(packagePartDoc.GetStream());
                }
            }
            finally
            {
                EnableEventFiring = ef;
            }
        }

        private void SaveBranchTablePart(Package package)
        {
            SavePackagePart(package,PkgPlantBranchTable, PkgPlantBranchTableType, BranchTableUri, m_branchtab);
        }
        private void SavePartUsePrioritiesPart(Package package)
        {
            SavePackagePart(package,PkgPlantPartPriorities, PkgPlantPartPrioritiesType, PartPrioritiesUri, m_partpriorities);
        }
        private void SaveSpecNotesPart(Package package)
        {
            SavePackagePart(package, PkgPlantSpecNotes, PkgPlantSpecNotesType, SpecNotesUri, m_specnotes);
        }
        private void SaveSpecSheetSettingsPart(Package package)
        {
            SavePackagePart(package, PkgPlantSpecSheetSettings, PkgPlantSpecSheetSettingsType, SpecSheetSettingsUri, m_specsheetsettings);
        }
        /// <summary>
        /// The data file is recorded as an external relationship that holds only its file name, so
        /// the package refers to a data file in its own folder.
        /// </summary>
        private void SaveDataPart(Package package)
        {
            string dfile = Path.GetFileName(m_datafile);
            string uri = dfile;
            Uri reluri = new Uri(uri, UriKind.RelativeOrAbsolute);
            package.DeleteRelationship(PkgPlantSpecContent);
            package.CreateRelationship(reluri, TargetMode.External, PkgPlantSpecContentType, PkgPlantSpecContent);
        }


        private void LoadBranchTablePart(Package package)
        {
            LoadPackagePart(package, PkgPlantBranchTable, PkgPlantBranchTableType, BranchTableUri,m_branchtab);
        }

        private void LoadPartUsePrioritiesPart(Package package)
        {
            LoadPackagePart(package, PkgPlantPartPriorities, PkgPlantPartPrioritiesType, PartPrioritiesUri,m_partpriorities);
        }

        private void LoadSpecNotesPart(Package package)
        {
            LoadPackagePart(package, PkgPlantSpecNotes, PkgPlantSpecNotesType, SpecNotesUri,m_specnotes);
        }

        private void LoadSpecSheetSettingsPart(Package package)
        {
            LoadPackagePart(package, PkgPlantSpecSheetSettings, PkgPlantSpecSheetSettingsType, SpecSheetSettingsUri, m_specsheetsettings);
        }

        /// <summary>
        /// Without a PkgPlantSpecContent relationship the method returns early, and m_datafile
        /// keeps its value, which Load has cleared to empty. With a relationship of the right type,
        /// the path comes from ResolveDataUri, and an empty result falls back to the package path
        /// with the pspc extension.
        /// </summary>
        private void LoadDataPart(Package package)
        {
            bool ef = EnableEventFiring;
            EnableEventFiring = false;
            try
            {
                if (!package.RelationshipExists(PkgPlantSpecContent))
                {
                    return;
                }

                PackageRelationship datarel = package.GetRelationship(PkgPlantSpecContent);
                if (datarel != null && 
                    string.Compare(datarel.RelationshipType,PkgPlantSpecContentType) == 0)
                {
                    Uri datauri = datarel.TargetUri;
                    m_datafile = ResolveDataUri(datauri);
                }
                if (string.IsNullOrEmpty(m_datafile))
                {
                    m_datafile = Path.ChangeExtension(m_packagefilename,DataFileExtension);
                }
            }
            finally
            {
                EnableEventFiring = ef;
            }
        }

        /// <summary>
        /// The result is built from the package's own full path, not from the relationship target.
        /// For a package A.pspx opened from the current folder, it is the absolute path of A.pspc.
        /// </summary>
        private string ResolveDataUri(Uri datauri)
        {
            string name = datauri.OriginalString;
            string packfullpath = Path.GetFullPath(m_packagefilename);
            return Path.ChangeExtension(packfullpath,DataFileExtension);
        }

        /// <summary>
        /// Returns null when the relationship id is absent, when its type differs from reltype, or
        /// when the target part does not exist. The target URI is resolved against the package root
        /// "/".
        /// </summary>
        internal PackagePart GetSpecPackagePart(Package package, string relid, string reltype)
        {
            Uri partUri = null;
            if (!package.RelationshipExists(relid))
            {
                return null;
            }
            PackageRelationship relbranchtable = package.GetRelationship(relid);
            if ( relbranchtable != null && 
                 string.Compare(relbranchtable.RelationshipType,reltype) == 0)
            {
                Uri target = relbranchtable.TargetUri;
                partUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relbranchtable.TargetUri);
                if (package.PartExists(partUri))
                {
                    return package.GetPart(partUri);
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites only the branch table part. Because of OpenOrCreate, a missing package file is
        /// created.
        /// </summary>
        internal void SaveBranchTable()
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                SaveBranchTablePart(package);
            }
        }
        /// <summary>
        /// Reads only the branch table part, with read-only access. Any failure, such as a missing
        /// package, is swallowed and leaves the in-memory table unchanged.
        /// </summary>
        internal void LoadBranchTable()
        {
            try
            {
                using (Package package = Package.Open(m_packagefilename, FileMode.Open, FileAccess.Read))
                {
                    LoadBranchTablePart(package);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same pattern as SaveBranchTable, applied to the part use priorities part.
        /// </summary>
        internal void SavePartUsePriorities()
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                SavePartUsePrioritiesPart(package);
            }
        }
        /// <summary>
        /// Same pattern as LoadBranchTable: it reads read-only and swallows failures.
        /// </summary>
        internal void LoadPartUsePriorities()
        {
            try
            {
                using (Package package = Package.Open(m_packagefilename, FileMode.Open, FileAccess.Read))
                {
                    LoadPartUsePrioritiesPart(package);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as SaveBranchTable, applied to the notes part.
        /// </summary>
        internal void SaveSpecNotes()
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                SaveSpecNotesPart(package);
            }
        }
        /// <summary>
        /// Same pattern as LoadBranchTable, applied to the notes part.
        /// </summary>
        internal void LoadSpecNotes()
        {
            try
            {
                using (Package package = Package.Open(m_packagefilename, FileMode.Open, FileAccess.Read))
                {
                    LoadSpecNotesPart(package);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called by SpecSheetSettings.AcceptChanges; only the settings part is rewritten.
        /// </summary>
        internal void SaveSpecSheetSettings()
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                SaveSpecSheetSettingsPart(package);
            }
        }
        /// <summary>
        /// Called by SpecSheetSettings.RejectChanges. A failure is swallowed and the current
        /// settings stay in place.
        /// </summary>
        internal void LoadSpecSheetSettings()
        {
            try
            {
                using (Package package = Package.Open(m_packagefilename, FileMode.Open, FileAccess.Read))
                {
                    LoadSpecSheetSettingsPart(package);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets other code read an extra part by its own relationship id, type and URI. Unlike the
        /// Load methods above, an exception from opening the package reaches the caller.
        /// </summary>
        public void LoadXPackagePart(string name, string type, string uri, SpecificationPackagePart ppart)
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.Open, FileAccess.Read))
            {
                LoadPackagePart(package, name, type, uri, ppart);
            }
        }

        /// <summary>
        /// Writes an extra part under the same delete-and-recreate rule as the built-in parts,
        /// creating the package if it is missing.
        /// </summary>
        public void SaveXPackagePart(string name, string type, string uri, SpecificationPackagePart ppart)
        {
            using (Package package = Package.Open(m_packagefilename, FileMode.OpenOrCreate))
            {
                SavePackagePart(package, name, type, uri, ppart);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Attach the provided Pipe Parts database to the specification repository
        /// </summary>
        /// <param name="db"></param>
        internal override void AttachDatabase(PnPDatabase db)
        {
            base.AttachDatabase(db);
        }

        /// <summary>
        /// Parts built from rows of this repository are SpecPart objects, whether built from a row
        /// or from a row id.
        /// </summary>
        internal override Part CreatePart(PnPRow row)
        {
            return new SpecPart(this, row);
        }

        internal override Part CreatePart(int rowid)
        {
            return new SpecPart(this, rowid);
        }

        /// <summary>
        /// Create a new specification part using a catalog part as the template
        /// </summary>
        /// <param name="catpart">The template catalog part, if null the a default part is created</param>
        /// <returns>The newly created specification part</returns>
        public SpecPart NewPartFromCatalogPart(CatalogPart catpart)
        {
            // catpart is used at once, so it must not be null. The new part records the catalog
            // repository name as CatalogId, except for bolt-length parts, which also skip geometry
            // and ports in CopyPart.
            SpecPart part = (SpecPart)NewPart(catpart.PartType);
            if (part.PartType != PartsRepository.StandardBoltLength)
            {
                part.CatalogId = catpart.Repository.Name;
            }
            CopyPart(part, catpart);
            return part;
        }
        
        /// <summary>
        /// Copies the actuator's identity and size values onto the valve, plus the actuator family
        /// and size ids used for 3D valves. When a valve body is given, the valve's long
        /// description is then rebuilt from the actuator's short description, width and height.
        /// </summary>
        public static void SetActuatorProperties(Part Valve, Part Actuator, Part ValveBody)
        {
            Valve[ActuatorType]        = Actuator[ActuatorType];
            Valve[OperatorType]        = Actuator[OperatorType];
            Valve[ActuatorHeight]      = Actuator[ActuatorHeight];
            Valve[ActuatorWidth]       = Actuator[ActuatorWidth];
            Valve[ControlValve]        = Actuator[ControlValve];
            
            //Used for creating 3d valves
            Valve[ActuatorFamilyName]  = Actuator[PartFamilyName];
            Valve[ActuatorFamilyId]    = Actuator[PartFamilyGuid];
            Valve[ActuatorPartSizeId]  = Actuator[PartGuid];

            if (ValveBody != null)
            {
                // UpdateValveLongDesc matches on the ActuatorType value that was copied onto the
                // valve at the top of this method.
                UpdateValveLongDesc(Valve, Convert.ToString(ValveBody[PartsRepository.LongDescription]), Convert.ToString(Actuator["ShortDescription"]),
                                    Convert.ToString(Actuator[PartsRepository.ActuatorWidth]), Convert.ToString(Actuator[PartsRepository.ActuatorHeight]));
            }
        }

        /// <summary>
        /// Splits the valve's long description at commas and finds the first element that equals
        /// the valve's ActuatorType once spaces are removed and case is ignored. Only the elements
        /// before it are kept, and the actuator text is appended. Example: "A,B,Gear Op,C" with
        /// ActuatorType "GearOp" and arguments "Short", "5", "10" gives "A,B, Short, H=10, W=5".
        /// With no match, or a null Valve, nothing changes.
        /// </summary>
        public static void UpdateValveLongDesc(Part Valve, string ValveBodyLongDesc, string ActuatorType, string ActuatorWidth, string ActuatorHeight)
        {
            if (Valve != null)
            {
                string valveId = Valve[PartsRepository.ActuatorType].ToString();
                string[] longDescList = Valve[PartsRepository.LongDescription].ToString().Split(',');
                int startIndex = -1;
                for (int i = 0; i < longDescList.Length; i++)
                {
                    if (longDescList[i].Replace(" ",string.Empty).ToLower() == valveId.ToLower())
                    {
                        startIndex = i;
                        break;
                    }
                }
                if (startIndex < 0)
                    return;
                
                Valve[PartsRepository.LongDescription] = string.Join(",", longDescList,0,startIndex) + ", " + ActuatorType + ", H=" + ActuatorHeight + ", W=" + ActuatorWidth;
            }
        }

        /// <summary>
        /// Creates a pipe specification part of type PipeComponentValve from the given catalog valve body and actuator parts. 
        /// This method updates the new valve with the actuator data and also updates the valve to actuator mapping appropriately.
        /// </summary>
        /// <param name="body">The valve body part to be used as the base for creating the valve.</param>
        /// <param name="actuator">The actuator part to be used to initialize the new valve body part</param>
        /// <returns>The newly created valve part with the actuator properties initialized.</returns>
        public SpecPart CreateValveFromValveBobyActuator(CatalogPart body, CatalogPart actuator)
        {
            // Only a ValveBody catalog part is accepted. The actuator may be null, but when given
            // it must be a ValveActuator.
            if (body == null) throw new NullReferenceException();
            if (PnPDatabase.CompareIdentifiers(body.PartType, ValveBody) != 0)
            {
                throw new PartRepositoryException(ErrorStatus.MustBeValveBody);
            }
            if (actuator != null && PnPDatabase.CompareIdentifiers(actuator.PartType, ValveActuator) != 0)
            {
                throw new PartRepositoryException(ErrorStatus.MustBeValveActuator);
            }

            // Creating valves could need accessing catalog parts from source catalogs. In that case,
            // specification autoaccept needs to remain off until all changes to the specification are done.
            bool oldAutoAccept = AutoAccept; 
            try
            {
                AutoAccept = false;

                // The body's own repository serves as the catalog below, both for the map entries
                // and for any missing actuators.
                PartsRepository      catalog = body.Repository;
                SpecPart             valve   = (SpecPart)NewPart(Valve);
                Guid                 valvebodyfamilyid = (System.Guid)body[PartFamilyGuid];

                valve.CatalogId = catalog.Name;
                CopyPart(valve, body);

                valve[ValveBodyFamilyId] = valvebodyfamilyid;
                valve[ValveBodyPartSizeId] = body[PartGuid];

                // With an actuator, the part guid is combined from the body's size guid and the
                // actuator's family guid; without one, a new random guid is used. Port 0 gets the
                // same guid only when the valve has more than one port.
                string newguid = null;
                if (actuator != null)
                {
                    SetActuatorProperties(valve, actuator, body);
                    newguid = Helpers.CombineGuids(body[PartGuid].ToString(), actuator[PartFamilyGuid].ToString());
                }
                else
                {
                    newguid = Guid.NewGuid().ToString();
                }
                valve[PartGuid] = newguid;
                if (valve.Ports.Count > 1)
                {
                    valve.Ports[0][PartGuid] = newguid;
                }
                
                // Added before the map rows are written. With AutoAccept off, nothing is committed
                // until the end of the method.
                AddPart(valve);

                //Table ValveActuatorMap
                //ValvePartFamilyID = body family id
                //ActuatorPartSizeID = actuator size id
                
                Dictionary<Guid, ValveActuatorMapEntry> bodyMappings = new Dictionary<Guid, ValveActuatorMapEntry>();
                Dictionary<Guid, bool> actuatorSizes = new Dictionary<Guid, bool>();
                
                // Catalog map entries for the body family are compared with the entries already in
                // this specification. An entry counts as present only when both its actuator size
                // id and its body family id match.
                ValveActuatorMapEntry[] partMaps = catalog.SelectValveActuatorMapEntries(valvebodyfamilyid);
                ValveActuatorMapEntry[] existingMaps = SelectValveActuatorMapEntries(valvebodyfamilyid);

                PnPTable mapTable = GetPartTable(ValveActuatorMapTable);
                foreach (ValveActuatorMapEntry mapEntry in partMaps)
                {
                    bool bAdd = false;
                    foreach (ValveActuatorMapEntry existMap in existingMaps)
                    {
                        if (existMap.ActuatorSizeRecordId.CompareTo(mapEntry.ActuatorSizeRecordId) == 0)
                        {
                            if (existMap.ValveBodyFamilyId.CompareTo(mapEntry.ValveBodyFamilyId) == 0)
                            {
                                bAdd = true;
                                break;
                            }
                        }
                    }
                    // Each missing entry gets a new map row with its nominal unit and diameter
                    // range. Its actuator size id is collected once in actuatorSizes for the
                    // actuator steps below.
                    if (!bAdd)
                    {
                        PnPRow row = mapTable.NewRow();
                        row[ValvePartFamilyId] = mapEntry.ValveBodyFamilyId;
                        row[ActuatorPartSizeId] = mapEntry.ActuatorSizeRecordId;
                        //The following properties are permitted to be null!!!
                        row["NominalUnit"] = mapEntry.NdFrom.Units;
                        row[ValveNominalDiameterFrom] = mapEntry.NdFrom.Value;
                        row[ValveNominalDiameterTo] = mapEntry.NdTo.Value;
                        mapTable.Rows.Add(row);
                        if (!actuatorSizes.ContainsKey(mapEntry.ActuatorSizeRecordId))
                        {
                            actuatorSizes.Add(mapEntry.ActuatorSizeRecordId, false);
                        }
                    }
                }

                //Create actuator records
                //if it doesn't exist in our specification
                //then try to take it from catalog
                //otherwise just ignore for now
                if (actuatorSizes.Count > 0)
                {
                    // Actuators already in the specification are removed from the set, matched on
                    // PartGuid through MakeFamilyIdFilter. Whatever remains has to come from the
                    // catalog.
                    string filter = MakeFamilyIdFilter(actuatorSizes);
                    PartQueryResults results = SelectParts(ValveActuator, filter);
                    Part p = null;
                    //First remove the ones that exist in specification
                    while((p = results.NextPart()) != null)
                    {
                        Guid id = (Guid)p[PartGuid];
                        if(actuatorSizes.ContainsKey(id))
                        {
                            actuatorSizes.Remove(id);
                        }
                    }
                }

                if (actuatorSizes.Count > 0)
                {
                    // Each remaining actuator is copied from the catalog. Setting
                    // CatalogPartFamilyId before AddPart makes AddPart enter its family into the
                    // matching part use priority list.
                    string filter = MakeFamilyIdFilter(actuatorSizes);
                    PartQueryResults results = catalog.SelectParts(ValveActuator, filter);
                    CatalogPart p = null;
                    while ((p = results.NextPart() as CatalogPart) != null)
                    {
                        SpecPart newpart = NewPartFromCatalogPart(p);
                        newpart["CatalogPartFamilyId"] = newpart.PartFamilyID;
                        AddPart(newpart);
                    }
                }

                // Commits only if the caller had AutoAccept on. The finally block restores the
                // flag whether or not an exception escaped.
                if (oldAutoAccept)
                    AcceptChanges();

                return valve;
            }
            catch
            {
                throw;
            }
            finally
            {
                AutoAccept = oldAutoAccept;
            }
        }

        /// <summary>
        /// After the base add, a part that carries a non-empty CatalogPartFamilyId is registered in
        /// the part use priorities. Other parts are added unchanged.
        /// </summary>
        public override void AddPart(Part part)
        {
            base.AddPart(part);

            string id = null;
            if (part.PropertyNames.Contains("CatalogPartFamilyId"))
            {
                id = part["CatalogPartFamilyId"].ToString();
            }
            if (!string.IsNullOrEmpty(id))
            {
                UpdatePartUsePriority(part);
            }
        }

        /// <summary>
        /// Touches only an existing priority entry for the part's type and nominal diameter; it
        /// never creates an entry. The family is appended to the end of the use order only if no
        /// reference with the same family id is there, so calling it twice for one family changes
        /// nothing the second time.
        /// </summary>
        public void UpdatePartUsePriority(Part part)
        {
            string type = part.PartType;
            NominalDiameter nd = part.NominalDiameter;
            string famid = part.PartFamilyID;
            string famname = part[PartsRepository.PartFamilyName].ToString();
            
            PartUsePriorityCollection col = PartPriorities.PartUsePriorites;
            if (col.Contains(type, nd))
            {
                PartTypeUsePriority pol = col[type, nd];
                bool found = false;
                foreach (SpecPartReference refer in pol.PartFamilyUseOrder)
                {
                    if (refer.PartFamilyId == famid)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    SpecPartReference refer = new SpecPartReference(type, famname, famid);
                    pol.PartFamilyUseOrder.Add(refer);
                }
            }
        }

        /// <summary>
        /// Builds a SQL filter on the PartGuid column from the dictionary keys, each rendered by
        /// ToSQLLiteral; the bool values are ignored. Example: two keys give "&lt;PartGuid&gt; in
        /// (lit1,lit2)". Both callers here pass a non-empty dictionary.
        /// </summary>
        string
        MakeFamilyIdFilter(Dictionary<Guid, bool> map)
        {
            StringBuilder filter = new StringBuilder(1024);
            filter.Append(PartGuid);
            filter.Append(" in (");
            bool bComma = false;
            foreach (Guid id in map.Keys)
            {
                if (bComma)
                {
                    filter.Append(",");
                }
                filter.Append(PnPDatabase.ToSQLLiteral(id));
                bComma = true;
            }
            filter.Append(")");
            return filter.ToString();
        }

        /// <summary>
        /// Copies each source property that the target also has, but skips properties with no
        /// definition for the target's type and those defined as expressions. A failure on one
        /// property is ignored and copying goes on. Except for bolt-length parts, geometry, version
        /// and every port are copied as well.
        /// </summary>
        private void CopyPart(Part part, Part src)
        {
            //Copy properties
            foreach (string pn in src.PropertyNames)
            {
                try 
                {
                    if (part.PropertyNames.Contains(pn))
                    {
                        //We don't copy expressions.
                        PartProperty pp = GetPartProperty(part.PartType, pn, false);
                        if (pp == null || pp.IsExpression == true)
                            continue;
                        
                        part[pn] = src[pn];
                    }
                } catch { /* Just ignore... */ }
                
            }

            if (part.PartType != PartsRepository.StandardBoltLength)
            {
                //Copy Geometry information
                part.Geometry.Domain = src.Geometry.Domain;
                part.Geometry.Name = src.Geometry.Name;
                part.Geometry.Definition = src.Geometry.Definition;
                part.Version = src.Version;

                //Copy Port information
                foreach (Port sport in src.Ports)
                {
                    // Each port is created on the target by name, filled with the properties both
                    // ports share, and then added to the target's ports.
                    Port tgtport = part.NewPort(sport.Name);
                    foreach (string pn in sport.PropertyNames)
                    {
                        if (tgtport.PropertyNames.Contains(pn))
                        {
                            try
                            {
                                tgtport[pn] = sport[pn];
                            }
                            catch { /* Just ignore... */ }
                        }
                    }
                    part.Ports.Add(tgtport);
                }
            }
        }

        /// <summary>
        /// Runs a distinct query of CatalogId over the engineering items table and returns each
        /// non-null value. Any query failure is swallowed and returns the names read so far,
        /// possibly none.
        /// </summary>
        public StringCollection ReferencedCatalogs
        {
            get
            {
                StringCollection referencedcatalogs = new StringCollection();

                PnPTableQuerySpecification propquery = new PnPTableQuerySpecification(
                    EngineeringItemsTableName
                    ); 
                StringCollection pset = new StringCollection();
                pset.Add(PropCatalogId);

                StringCollection pdistinct = new StringCollection();
                pdistinct.Add(PropCatalogId);
                
                PnPQueryDefinition query = new PnPQueryDefinition(pset, propquery, null, pdistinct, null);

                PnPQuery pquery = null;
                PnPQueryResults allrows = null;

                try
                {
                    pquery = new PnPQuery(Database, query);
                    pquery.Prepare();
                    allrows = pquery.Execute();
                    while (allrows.Next())
                    {
                        PnPRow row = allrows.CurrentRow;

                        if (!row.IsNull(PropCatalogId)) 
                        {
                            referencedcatalogs.Add((string)row[PropCatalogId]);
                        }
                    } 
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The results are disposed before the query that produced them.
                    if (allrows != null) allrows.Dispose();
                    if (pquery != null) pquery.Dispose();
                }

                return referencedcatalogs;
            }
        }

        /// <summary>
        /// Selects the rows of the partType table whose CatalogId equals catalog and returns their
        /// row ids. partSizeIdFilter receives a PartGuid in-list of the distinct non-null guids of
        /// those rows. Example: three rows with guids g1, g1 and g2 give "&lt;PartGuid&gt; in
        /// (g1,g2)" as SQL literals; with no guid at all the filter is empty.
        /// </summary>
        public PnPRowIdArray SelectPartIdsByCatalogName(string partType, string catalog, out string partSizeIdFilter)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            try
            {
                partSizeIdFilter = string.Empty;
                PnPTable t = Database.Tables[partType];
                string filter = string.Format("{0}={1}",
                    PropCatalogId,
                    PnPDatabase.ToSQLLiteral(catalog));
                PnPRow[] rows = t.Select(filter, null, false);
                bool bAppend = false;
                Dictionary<Guid, int> map = new Dictionary<Guid, int>();
                foreach (PnPRow row in rows)
                {
                    // The prefix is written on the first row only. If no row has a guid, the check
                    // after the loop resets the filter to empty.
                    if (string.IsNullOrEmpty(partSizeIdFilter))
                    {
                        partSizeIdFilter += string.Format("{0} in (", PartGuid);
                    }
                    if (!row.IsNull(PartGuid))
                    {
                        Guid partId = (Guid)row[PartGuid];
                        if (!map.ContainsKey(partId))
                        {
                            if (bAppend)
                            {
                                partSizeIdFilter += ",";
                            }
                            bAppend = true;
                            partSizeIdFilter += string.Format("{0}", PnPDatabase.ToSQLLiteral(partId));
                            map.Add(partId, 0);
                        }
                    }
                    ids.AddLast(row.RowId);
                }
                if (!bAppend)
                {
                    partSizeIdFilter = string.Empty;
                    return ids;
                }

                partSizeIdFilter += ")";
            }
            finally
            {
                // Runs on every exit, including the early return when no guid was found.
                Database.ReleaseRows(ids);
            }
            return ids;
        }


        /// <summary>
        /// Provides access to the plant specification's branch table object.
        /// </summary>
        public SpecBranchTable BranchTable 
        {
            get 
            {
                return m_branchtab;
            }
        }

        /// <summary>
        /// Provides access to the plant specification's part use priorities object.
        /// </summary>
        public PartUsePriorities PartPriorities
        {
            get
            {
                return m_partpriorities;
            }
        }

        public SpecNotes Notes
        {
            get
            {
                return m_specnotes;
            }
        }

        public SpecSheetSettings SpecSettings
        {
            get
            {
                return m_specsheetsettings;
            }
        }

        /// <summary>
        /// This method commits all the changes made in the repository to the data store.
        /// </summary>
        public override void AcceptChanges()
        {
            // A specification opened without the lock cannot commit anything.
            if (IsReadOnly)
            {
                throw new PartRepositoryException(ErrorStatus.ReadOnlySpecification);
            }

            // The package is rewritten in Open mode, so the file must already exist. This happens
            // before the database commit.
            SavePackage(false);

            base.AcceptChanges();
        }

        /// <summary>
        /// This method discards all changes made to the repository on the data store since being opened or created, or since
        /// the last AcceptChanges() was called.
        /// </summary>
        public override void RejectChanges()
        {
            // Database edits are dropped first. The XML parts are then re-read from disk,
            // replacing any in-memory edits made since the last save.
            Database.RejectChanges();
            LoadPackage();
        }


        /// <summary>
        /// Runs the filter with the order hint set to false so it is not sorted twice. Unless
        /// orderBy was given or the result is not a single-table result, every part's row is
        /// collected and sorted here with hasND true. That orders rows by the use priority of the
        /// first row's diameter, or else by row id. Rows of the valve-actuator map table keep their
        /// query order.
        /// </summary>
        public override PartQueryResults SelectParts(string partclass, string filter, string portfilter, PnPRowIdArray rowids, List<PnPSortItem> orderBy)
        {
            PartQueryResults pqresults = null;
            PartsFilter ppfilter = null;
            try
            {
                ppfilter = new PartsFilter(this, partclass, filter, portfilter, orderBy);
                ppfilter.SetHint(HintOrder,(object)false);
                ppfilter.Prepare();
                pqresults = ppfilter.Execute(rowids);
            }
            finally
            {
                if (ppfilter != null)
                {
                    // The filter is disposed even if Prepare or Execute throws; the results are
                    // used after it is gone.
                    ppfilter.Dispose();
                }
            }
            if (orderBy != null)
            {
                return pqresults;
            }
            PartQueryResultsSingle single = pqresults as PartQueryResultsSingle;
            if (single == null)
            {
                return pqresults;
            }

            ArrayList pparts = new ArrayList();
            Part part = null;
            while ((part = single.NextPart()) != null)
            {
                PnPRow row = part.Row;
                pparts.Add(row);
            }
            PnPRow[] rows = (PnPRow[])pparts.ToArray(typeof(PnPRow));
            
            if (ValveActuatorMapTable != partclass)
            {
                rows = SortSpecQueryResults(partclass, rows, true);
            }
            // The original result is disposed once its rows have been copied into the new result.
            single.Dispose();
            return new PartQueryResultsSingle(rows, null, null, this);
        }

        internal override PartQueryResults SelectParts(PnPSelectFilter sfilter, PnPRowIdArray rids)
        {
            PnPRow[] rows = SelectPartRows(sfilter, rids, null);
            return new PartQueryResultsSingle(rows, null, null, this);
        }

        /// <summary>
        /// Sorts the filtered rows unless the filter has its own OrderBy or the hints map HintOrder
        /// to false. A missing hint, or a hint that is not a bool, leaves sorting on. hasND tells
        /// the sort whether the filter pins NominalDiameter to a single value.
        /// </summary>
        internal override PnPRow[] SelectPartRows(PnPSelectFilter sfilter, PnPRowIdArray rids, Dictionary<int, object> hints)
        {
            PnPQryNode node = sfilter.Expression;
            string parttype = sfilter.Table.Name;
            bool hasND = false;
            if (node != null)
            {
                hasND = HasNDExpression(node);
            }

            object hintvalue = null;
            bool bHintOrder = true;
            if (hints != null)
            {
                hints.TryGetValue(HintOrder, out hintvalue);
            }
            if (hintvalue != null)
            {
                try
                {
                    bHintOrder = (bool)hintvalue;
                }
                catch { }
            }

            PnPRow[] rows = sfilter.Execute(rids, false);

            if (sfilter.OrderBy == null && bHintOrder)
            {
                rows = SortSpecQueryResults(parttype, rows, hasND);
            }
            return rows;
        }

        /// <summary>
        /// Only two or more rows are sorted. If the query did not pin a diameter, the rows are
        /// checked first: the first row's diameter must have a priority entry for parttype, and
        /// every row must share that diameter. Only then is that entry's order used; otherwise rows
        /// go in row-id order. Example: three rows at one listed diameter follow priority order,
        /// while rows at two diameters fall back to row-id order.
        /// </summary>
        private PnPRow[] SortSpecQueryResults(string parttype, PnPRow[] res, bool hasND)
        {
            if (res != null && res.Length > 1)
            {
                bool orderBySet = false;
                if (!hasND)
                {
                    hasND = true;
                    NominalDiameter nd0;
                    nd0 = new NominalDiameter();
                    for (int i = 0; i < res.Length; i++)
                    {
                        NominalDiameter nd1 = new NominalDiameter(res[i]);
                        if (i == 0)
                        {
                            if (!PartPriorities.PartUsePriorites.Contains(parttype, nd1))
                            {
                                hasND = false;
                                break;
                            }
                            nd0 = nd1;
                        }
                        else
                        {
                            if (nd1.CompareTo(nd0) != 0)
                            {
                                hasND = false;
                                break;
                            }
                        }
                    }
                }
                // Even when the caller passed hasND true, a first-row diameter with no priority
                // entry falls through to the row-id sort.
                if (hasND)
                {
                    NominalDiameter nd = new NominalDiameter(res[0]);
                    if (PartPriorities.PartUsePriorites.Contains(parttype, nd))
                    {
                        PartTypeUsePriority priority = PartPriorities.PartUsePriorites[parttype, nd];
                        priority.Sort(res);
                        orderBySet = true;
                    }
                }
                if (!orderBySet)
                {
                    ArrayList array = new ArrayList();
                    foreach (PnPRow row in res)
                    {
                        array.Add(row);
                    }
                    array.Sort(RowIdComparer.Default);
                    res = (PnPRow[])array.ToArray(typeof(PnPRow));
                }
            }
            return res;
        }

        /// <summary>
        /// Walks only And nodes and equality nodes. It returns true when some equality compares the
        /// NominalDiameter column, on either side, with a constant or distin node. Any other node
        /// type, including Or, gives false.
        /// </summary>
        bool HasNDExpression(PnPQryNode n)
        {
            bool has = false;
            if (n.Type() == EQryNodeType.eqntAnd)
            {
                PnPQryAnd and = (PnPQryAnd)n;
                PnPQryNode left = and.Left;
                has = HasNDExpression(left);
                if (!has)
                {
                    PnPQryNode right = and.Right;
                    has = HasNDExpression(right);
                }
            }
            else if (n.Type() == EQryNodeType.eqntEqual)
            {
                PnPQryEq eq = (PnPQryEq)n;
                PnPQryNode left = eq.Left;
                PnPQryNode right = eq.Right;
                PnPQryObjectRef objref = null;
                PnPQryNode other = null;
                if (left.Type() == EQryNodeType.eqntObject)
                {
                    objref = (PnPQryObjectRef)left;
                    other = right;
                }
                if (objref == null && right.Type() == EQryNodeType.eqntObject)
                {
                    objref = (PnPQryObjectRef)right;
                    other = left;
                }
                if (objref != null)
                {
                    if (objref.Name.Name.Equals(new PnPIdent(NominalDiameter)))
                    {
                        if (other.Type() == EQryNodeType.eqntConstant ||
                            other.Type() == EQryNodeType.eqntDistin)
                        {
                            has = true;
                        }
                    }
                }
            }
            return has;
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0. Neither stream is rewound or closed
        /// here.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
                target.Write(buf, 0, bytesRead);
        }

        /// <summary>
        /// Deserializes a recorded operation. Payloads written by
        /// FireSpecificationOperationOccurred produce PipeSpecOperationOccurredEventArgs; any other
        /// payload produces the base event args.
        /// </summary>
        public override RepositoryOperationOccurredEventArgs RevertOperation(byte[] buffer)
        {
            MemoryStream mstream = new MemoryStream(buffer);
            RepositoryOperationSerializer obj = (RepositoryOperationSerializer)m_formatter.Deserialize(mstream);
            if (obj is SpecOperationSerializer)
            {
                return new PipeSpecOperationOccurredEventArgs(obj.OperationCode, buffer, null);
            }
            return new RepositoryOperationOccurredEventArgs(obj.OperationCode, buffer, null);
        }

        /// <summary>
        /// Does nothing while events are off, for example during LoadPackagePart. The payload is
        /// serialized at once, so it captures the object's state at the moment of the call.
        /// GetBuffer hands over the stream's whole internal array.
        /// </summary>
        internal void FireSpecificationOperationOccurred(short opcode, object obj)
        {
            if (!IsFiringEvents) return;

            MemoryStream mstream = new MemoryStream(256);
            m_formatter.Serialize(mstream, new SpecOperationSerializer(opcode, obj));
            FireOperationOccurred(new PipeSpecOperationOccurredEventArgs(opcode, mstream.GetBuffer(), obj));
        }

        /// <summary>
        /// Typed entry points, so each sub-object reports its own item type. All of them share the
        /// same serialization path.
        /// </summary>
        internal void 
        FireNotesOperationOccurred(short opcode, GroupNote notes)
        {
            FireSpecificationOperationOccurred(opcode, notes);
        }
        internal void 
        FireBranchTableOperationOccurred(short opcode, BranchTableItem item)
        {
            FireSpecificationOperationOccurred(opcode, item);
        }

        internal void
        FirePartUsePrioritiesOperationOccurred(short opcode, PartTypeUsePriority item)
        {
            FireSpecificationOperationOccurred(opcode, item);
        }

        internal void
        FireAliasNameOperationOccurred(short opcode, AliasName item)
        {
            FireSpecificationOperationOccurred(opcode, item);
        }

    }//end of PipePartSpecification class


}
