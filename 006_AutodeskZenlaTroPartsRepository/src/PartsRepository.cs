using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Autodesk.ZenlaTro.DataObjects;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects.Expression;


namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// This class is the PnP Engineering Parts Repository. It represents a PnPDatabase
    /// and contains a PnPDataBaseLink. It understands how to talk to a specific database
    /// template and PnP. Any Core engineering level function that deals with filtering, selecting,
    /// copying or making new parts of engineering items should go through this class.
    /// </summary>
    public class PartsRepository
        : IDisposable
    {

        #region Constructors
        internal PartsRepository()
        {
            // -1 marks "no descriptor row". RepositoryDescriptorRow treats any id of 0 or less as
            // disposed.
            m_rid = -1;
            m_db = null;
            m_stringTable = null;
            m_stringTableModified = false;
            m_bAttached = false;
            // Part class names are matched case-insensitively in every per-class cache.
            m_partdesc = new Dictionary<string, PartDescriptor>(StringComparer.OrdinalIgnoreCase);
            m_bAutoAccept = true;
            m_ndfilters = new Dictionary<string, PnPSelectFilter>(StringComparer.OrdinalIgnoreCase);
            m_pffilters = new Dictionary<string, PnPSelectFilter>(StringComparer.OrdinalIgnoreCase);
            m_pfndfilters = new Dictionary<string, PnPSelectFilter>(StringComparer.OrdinalIgnoreCase);
            m_pfidfilters = new Dictionary<string, PnPSelectFilter>(StringComparer.OrdinalIgnoreCase);
            m_pfidndfilters = new Dictionary<string, PnPSelectFilter>(StringComparer.OrdinalIgnoreCase);
            m_eiguidfilters = null;

            // this formatter holds no state, and is re-entrant
            StreamingContext ctx = new StreamingContext(StreamingContextStates.CrossProcess, this);
            // The streaming context carries this repository to objects being serialized or
            // deserialized.
            m_formatter = new BinaryFormatter(null, ctx);

            // default nd context specific objects
            m_ndunits = Units.Undefined;
            m_sizemap = new Dictionary<int, string>();
            m_portIndex = new Dictionary<Guid, int>();
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose of this repository by calling Close.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose only closes. An attached repository therefore leaves its database open.
            Close();
        }

        #endregion

        #region Statics
        /// <summary>
        /// Create a new PartRepository Database.  DCF will call this before opening a new DCF to
        /// do any initialization that a particular repository might require.  For the base Part Repository, 
        /// there isn't anythning required above and beyond the template's PnPBase and RepositoryDescriptor.
        /// </summary>
        /// <param name="name">The Name that will be entered in the repository descriptor.</param>
        /// <param name="dblink">The PnPDatabaseLink to use to open the database.</param>
        /// <param name="template">The Database Template.</param>
        /// <param name="reptype">The Repository type object associated with this repository type.</param>
        internal static PnPDatabase CreateRepositoryDatabase(string name, PnPDatabaseLink dblink, string template, Type reptype)
        {
            string ext = System.IO.Path.GetExtension(template);
            PnPDatabase sourceDB = null;

            if (string.Compare(ext, ".dcfx", true) == 0)
            {
                using (System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(template, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    System.IO.Packaging.PackagePart dcfPart = null;
                    Uri dcfUri = null;
                    // The data cache part is found through a package-level relationship with a
                    // fixed id and type. The stream is read while the package is still open,
                    // inside the using block.
                    System.IO.Packaging.PackageRelationship pr = package.GetRelationship(DataCacheRelationshipID);
                    if (pr != null && string.Compare(pr.RelationshipType, DataCacheRelationshipType) == 0)
                    {
                        Uri relTargetUri = pr.TargetUri;

                        // Package-level relationship targets are resolved against the package root
                        // "/".
                        dcfUri = System.IO.Packaging.PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), pr.TargetUri);
                        dcfPart = package.GetPart(dcfUri);
                        sourceDB = PnPDatabase.Open(template, dcfPart.GetStream());
                    }
                }
            }
            else
            {
                sourceDB = PnPDatabase.Open(template);
            }


            bool isPartRepository = true;

            // A template is accepted only when it has a descriptor table, at least one descriptor
            // row, and a Type in the first row equal to reptype.FullName, compared
            // case-sensitively.
            if (sourceDB.Tables.Contains(RepositoryDescriptorTableName) == false)
                isPartRepository = false;

            PnPRow[] rows = null;
            if (isPartRepository)
            {
                PnPTable tab = sourceDB.Tables[RepositoryDescriptorTableName];
                rows = tab.Select(null, null, true);
                if (rows == null || rows.Length == 0)
                    isPartRepository = false;
            }

            if (isPartRepository)
            {
                PnPRow row = rows[0];
                string rt = (string)row[RepositoryDescriptorType];
                // When the Type column is null, the cast above yields null and the comparison
                // fails, so the template is rejected.
                if (row.IsNull(RepositoryDescriptorType) || string.Compare(rt, reptype.FullName) != 0)
                    isPartRepository = false;
            }

            PnPDatabase dbase = null;
            // The source database is closed whether or not the copy succeeds. The template is
            // therefore never left open, and the invalid-template exception is thrown only after
            // it is closed.
            try
            {
                if (isPartRepository)
                {
                    dbase = PnPDatabase.CreateCopy(dblink, sourceDB);
                }
            }
            finally
            {
                sourceDB.Close();
            }

            if (isPartRepository == false)
                throw new PartRepositoryException(ErrorStatus.InvalidDatabaseTemplate);

            return dbase;
        }

        /// <summary>
        /// Opens a specific repository type from the specified database.
        /// </summary>
        /// <param name="filename">The database to open.</param>
        public static PartsRepository Open(string filename)
        {
            // we don't know what kind of repsitory this is going to be, 
            // so we have to open the file to see what type it is.
            PnPDatabase db = PnPDatabase.Open(filename);
            try
            {
                if (db.Tables.Contains(RepositoryDescriptorTableName) == false)
                    throw new PartRepositoryException(ErrorStatus.DatabaseNotPartRepository);
                PnPTable rdtab = db.Tables[RepositoryDescriptorTableName];
                PnPRow[] rows = rdtab.Select(null, null, false);
                if (rows == null || rows.Length < 1)
                    throw new PartRepositoryException(ErrorStatus.MissingRepositoryDescriptor);
                PnPRow row = rows[0];
                string ptype = (string)row[RepositoryDescriptorType];
                // Type.GetType resolves a name without an assembly only in the calling assembly or
                // the core library. Other repository types must store an assembly-qualified name
                // in the descriptor.
                Type t = System.Type.GetType(ptype);
                if (t == null)
                    throw new PartRepositoryException(ErrorStatus.WrongRepositoryType);

                // we build an instance of the RepositoryType using reflection. It would be nice if
                // they were singletons, but they are much more useful in their current form, so we are
                // stuck with this ugly approach.
                ConstructorInfo ci = t.GetConstructor(((BindingFlags)(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)), null, System.Type.EmptyTypes, null);
                if (ci == null)
                    throw new PartRepositoryException(ErrorStatus.WrongRepositoryType);

                // The cast throws when the descriptor names a type not derived from
                // PartsRepository. The catch below then closes the database.
                PartsRepository rep = (PartsRepository)ci.Invoke(null);
                rep.AttachDatabase(db);
                return rep;
            }
            catch (Exception e)
            {
                // Any failure after opening closes and disposes the database, so the file is not
                // held open.
                db.Close();
                db.Dispose();
                throw e;
            }
        }

        /// <summary>
        /// The repository that is currently attached to this PnPDatabase
        /// </summary>
        /// <param name="db"></param>
        /// <param name="bCheckDescriptor"></param>
        public static PartsRepository AttachedRepository(PnPDatabase db, bool bCheckDescriptor)
        {
            PartsRepository repos = new PartsRepository();
            repos.Database = db;
            if (bCheckDescriptor)
            {
                PnPTable descrTab = repos.RepositoryDescriptorTable;
                if (descrTab != null)
                {
                    PnPRow[] rows = descrTab.Select(null, null, false);
                    if (rows == null || rows.Length < 1)
                        throw new PartRepositoryException(ErrorStatus.MissingRepositoryDescriptor);
                    else
                        repos.m_rid = rows[0].RowId;
                }
                else
                    throw new PartRepositoryException(ErrorStatus.MissingRepositoryDescriptor);
            }
            // Attached repositories do not own the database. Close then leaves it open, and the
            // descriptor properties return empty values.
            repos.m_bAttached = true;
            repos.AddDatabaseEventHandler();
            return repos;
        }

        internal void OpenRepository(string filename)
        {
            PnPDatabase db = PnPDatabase.Open(filename);
            this.AttachDatabase(db);

        	//read all table of the DB: the database is kept shared, preventing anyone 
            //from modifying the file while it is actively used in the session
            PnPTable ioTab = db.Tables[PnPDatabase.PnPBase];
			ioTab.Select(null, null, true);
        	
        }

        internal virtual void AttachDatabase(PnPDatabase db)
        {
            this.Database = db;
            PnPTable descrTab = this.RepositoryDescriptorTable;
            PnPRow[] rows = descrTab.Select(null, null, false);
            if (rows == null || rows.Length < 1)
                throw new PartRepositoryException(ErrorStatus.MissingRepositoryDescriptor);
            else
                m_rid = rows[0].RowId;

            AddDatabaseEventHandler();
        }
        #endregion

        #region Constants

        //repository descriptor table
        internal const string DataCacheRelationshipID = "DataCacheFile";
        internal const string DataCacheRelationshipType = "http://schemas.autodesk.com/opc/2006/Project/DataCache";
        internal const string RepositoryDescriptorTableName = "RepositoryDescriptor";
        internal const string RepositoryDescriptorName = "Name";
        internal const string RepositoryDescriptorID = "RepositoryID";
        internal const string RepositoryDescriptorDescription = "Description";
        internal const string RepositoryDescriptorType = "Type";
        internal const string RepositoryDescriptorContentType = "ContentType";
        internal const string RepositoryVersion = "Version";

        internal const string RepositoryOriginalVersion = "OriginalVersion";
        internal const string PnPClassName = "PnPClassName";/* DO NOT LOCALIZE */   

        //engineering items table
        public const string EngineeringItemsTableName = "EngineeringItems";
        public const string PipeRunComponentTableName = "PipeRunComponent";
        public const string FastenersTableName = "Fasteners";
        public const string PipeBendGroupTableName = "PipeBendGroup";
        public const string SizePropertyName = "Size";
        public const string TOPPropertyName = "TOP";
        public const string BOPPropertyName = "BOP";
        public const string CutLengthPropertyName = "CutLength";
        public const string PipeBendGroupRelationship = "PipeBendGroupRelationship";
        public const string PipeBendGroupRole = "PipeBendGroup";
        public const string PipeBendPartRole = "Part";

        // port table
        internal const string PortTableName = "Port";
        internal const string PortNameProperty = "PortName";

        // engineering items
        public const string PartFamilyName = "PartFamilyLongDesc";
        public const string PartFamilyGuid = "PartFamilyId";
        public const string PartGuid = "SizeRecordId";
        public const string NominalDiameter = "NominalDiameter";
        public const string NominalUnit = "NominalUnit";
        public const string EndCondition = "EndType";
        public const string Reducer = "Reducer";			// is an actual table name
        public const string BoltSet = "BoltSet";			// is an actual table name
        public const string StandardBoltLength = "StandardBoltLength";		// is an actual table name
        public const string BoltCompatibleStd = "BoltCompatibleStd";		// standard for this entry
        public const string BoltSize = "BoltSize";		// bolt size
        public const string StandardLength = "StandardLength";	// the length is stored here
        public const string LengthUnit = "LengthUnit";		// and this is the unit of the bolt length.
        public const string UnitMetric = "Metric";
        public const string UnitImperial = "Imperial";
        public const string UnitDefaultDesc = "Default";
        public const string Weight = "Weight";
        public const string WeightUnit = "WeightUnit";
        public const string LinearWeight = "LinearWeight";
        public const string LinearWeightUnit = "LinearWeightUnit";
        public const string WeightUnitMetric = "KG";
        public const string WeightUnitImperial = "LB";
        public const string LinearWeightUnitMetric = "KG/M";
        public const string LinearWeightUnitImperial = "LB/FT";

        // for finding the ports at the end of the part.
        public const string PartPortRelationship = "PartPort";
        public const string PartRole = "Part";
        public const string PortRole = "Port";
        public const string RelNameProperty = "Name";

        // valve actuator table
        public const string ValveActuatorMapTable = "ValveActuatorMap";
        public const string ValvePartFamilyId = "ValvePartFamilyId";
        public const string ActuatorPartSizeId = "ActuatorPartSizeId";
        public const string MapNominalUnits = "NominalUnit";
        public const string ValveNominalDiameterFrom = "ValveNominalDiameterFrom";
        public const string ValveNominalDiameterTo = "ValveNominalDiameterTo";

        // valve part type
        public const string Valve = "Valve";
        public const string ValveBody = "ValveBody";
        public const string ValveActuator = "ValveActuator";
        public const string ValveBodyType = "ValveBodyType";
        public const string ValveAlignment = "ValveAlignment";
        public const string LongDescription = "PartSizeLongDesc";
        public const string ValveBodyFamilyId = "ValveBodyFamilyId";
        public const string ValveBodyPartSizeId = "ValveBodyPartSizeId";

        // valve actuator part type
        public const string ActuatorType = "ActuatorType";
        public const string OperatorType = "OperatorType";
        public const string ActuatorHeight = "ActuatorHeight";
        public const string ActuatorWidth = "ActuatorWidth";
        public const string ControlValve = "ControlValve";
        public const string ActuatorFamilyName = "ActuatorFamilyName";
        public const string ActuatorFamilyId = "ActuatorFamilyId";

        // the version this program understands
        public const string CURRENT_VERSION = "4_0";

        #endregion Constants

        #region Fields

        private static string s_ndfilter = null;
        private RepositoryOperationOccurredEventHandler m_operationOccurred;
        private Dictionary<string, PnPSelectFilter> m_ndfilters;
        private Dictionary<string, PnPSelectFilter> m_pffilters;
        private Dictionary<string, PnPSelectFilter> m_pfndfilters;
        private Dictionary<string, PnPSelectFilter> m_pfidfilters;
        private Dictionary<string, PnPSelectFilter> m_pfidndfilters;
        private PnPSelectFilter m_findport;
        private PnPSelectFilter m_vamapfilter;
        private PnPSelectFilter m_sbloofilter;
        private PnPSelectFilter m_sblsofilter;
        private PnPSelectFilter m_sblssfilter;
        private PnPSelectFilter m_sblssulfilter;
        private PnPSelectFilter m_sblosulfilter;
        private PnPSelectFilter m_sblooulfilter;
        private PnPSelectFilter m_eiguidfilters;

        private PnPDatabase m_db = null;
        private int m_rid = -1;
        private bool m_bAttached = false;
        private bool m_bAutoAccept = true;
        private Dictionary<string, PartDescriptor> m_partdesc;
        private AppStringTableReader m_stringTable = null;
        private bool m_stringTableModified = false;
        private Units m_ndunits;
        private Dictionary<int, string> m_sizemap;
        protected BinaryFormatter m_formatter;
        private Dictionary<Guid, int> m_portIndex;
        private bool m_enableEvents = true;
        #endregion Fields

        #region Properties


        /// <summary>
        /// The underlying PnPDatabase
        /// </summary>
        public Autodesk.ZenlaTro.DataObjects.PnPDatabase Database
        {
            get
            {
                // m_db is null after Close, so every later access to the database throws.
                if (m_db == null)
                    throw new ObjectDisposedException(typeof(PnPDatabase).ToString());
                return m_db;
            }
            internal set
            {
                m_db = value;
            }
        }

        /// <summary>
        /// The localized string collection for this repository.
        /// </summary>
        public AppStringTableReader StringTable
        {
            get
            { return m_stringTable; }
            set
            {
                m_stringTable = value;
                StringTableModified = false;
                // Descriptors hold strings from the table, so they are dropped and rebuilt on
                // demand. The modified flag is reset, so edits pending on the previous table are
                // no longer tracked.
                m_partdesc.Clear();
                // strings are specific to object types.
            }
        }

        /// <summary>
        /// Indicates whether or not the string table has been modified.
        /// </summary>
        public bool StringTableModified
        {
            get { return m_stringTableModified; }
            internal set { m_stringTableModified = value; }
        }


        #region RepositoryDescriptor Properties

        private PnPTable RepositoryDescriptorTable
        {
            get
            {
                return Database.Tables[RepositoryDescriptorTableName];
            }
        }

        private PnPRow RepositoryDescriptorRow
        {
            get
            {
                // Attached repositories do not own a descriptor row. The row is null, so the
                // descriptor getters return empty strings and the setters do nothing. Otherwise
                // m_rid is -1 after Close or before a descriptor was read, and any id of 0 or less
                // is reported as a disposed object.
                if (m_bAttached)
                    return null;
                if (m_rid <= 0)
                    throw new ObjectDisposedException(typeof(PnPRow).ToString());
                PnPTable tab = RepositoryDescriptorTable;
                PnPRow row = tab.Rows.Find(m_rid);
                if (row == null)
                    throw new PartRepositoryException(ErrorStatus.MissingRepositoryDescriptor);
                return row;
            }
        }

        /// <summary>
        /// The name of this repository as it appears in the repository table.
        /// </summary>
        public string Name
        {
            get
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return string.Empty;
                return (string)row[RepositoryDescriptorName];
            }
            set
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row != null)
                    row[RepositoryDescriptorName] = value;
            }
        }

        /// <summary>
        /// The ID of this repository.
        /// </summary>
        public string ID
        {
            get
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return string.Empty;
                if (!row.IsNull(RepositoryDescriptorID))
                    return (string)row[RepositoryDescriptorID];
                return string.Empty;
            }
        }

        /// <summary>
        /// The description of this repository as it appears in the repository table.
        /// </summary>
        public string Description
        {
            get
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return string.Empty;
                if (!row.IsNull(RepositoryDescriptorDescription))
                    return (string)row[RepositoryDescriptorDescription];
                return string.Empty;
            }
            set
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return;
                row[RepositoryDescriptorDescription] = value;
                // With AutoAccept on, only the descriptor row is accepted, not other pending
                // edits.
                if (AutoAccept)
                {
                    PnPRowIdArray array = new PnPRowIdArray();
                    array.AddLast(row.RowId);
                    Database.AcceptChanges(array);
                }
            }
        }

        /// <summary>
        /// Returns the type of this repository - as it appears in the repository table
        /// </summary>
        public string Type
        {
            get
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return string.Empty;
                if (!row.IsNull(RepositoryDescriptorType))
                    return (string)row[RepositoryDescriptorType];
                return string.Empty;
            }
        }

        /// <summary>
        /// The ContentType of this repository as it appears in the repository table. This is
        /// used by the DCF to open the correct repository type and for binding purposes.
        /// </summary>
        public string ContentType
        {
            get
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return string.Empty;
                if (!row.IsNull(RepositoryDescriptorContentType))
                    return (string)row[RepositoryDescriptorContentType];
                return string.Empty;
            }
            set
            {
                PnPRow row = RepositoryDescriptorRow;
                if (row == null)
                    return;
                row[RepositoryDescriptorContentType] = value;
                if (AutoAccept)
                {
                    PnPRowIdArray array = new PnPRowIdArray();
                    array.AddLast(row.RowId);
                    Database.AcceptChanges(array);
                }
            }
        }

        private string GetVersion(string what)
        {
            PnPRow row = RepositoryDescriptorRow;
            if (row == null)
                return string.Empty;
            // Any failure reading the column, such as a descriptor table without it, yields an
            // empty string.
            try
            {
                if (!row.IsNull(what))
                    return (string)row[what];
            }
            catch
            {
            }
            return string.Empty;
        }

        private void SetVersion(string what, string val)
        {
            PnPRow row = RepositoryDescriptorRow;
            if (row == null)
                return;

            // Write failures are ignored, and the version is then left unchanged.
            try
            {
                row[what] = val;
                if (AutoAccept)
                {
                    PnPRowIdArray array = new PnPRowIdArray();
                    array.AddLast(row.RowId);
                    Database.AcceptChanges(array);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The data version of this repository -- as it appears in the repository table.
        /// </summary>
        public string Version
        {
            get { return GetVersion(RepositoryVersion); }
            set { SetVersion(RepositoryVersion, value); }
        }

        /// <summary>
        /// The original data version of this repository -- as it appears in the repository table.
        /// </summary>
        public string OriginalVersion
        {
            get { return GetVersion(RepositoryOriginalVersion); }
            set { SetVersion(RepositoryOriginalVersion, value); }
        }
        #endregion RepositoryDescriptorProperties


        #region Context Specific
        /// <summary>
        /// Allows an object to set the size units for this instance of the repository.
        /// </summary>
        /// <remarks>Each instance of a parts repository can be set to return
        /// sizes (strings, aggregates) in Metric, Imperial or the Default units.
        /// This property is not saved in the repository and has to be set
        /// every time a repository is opened.</remarks>
        public Units SizeUnits
        {
            get
            {
                return m_ndunits;
            }
            set
            {
                if (m_ndunits != value)
                {
                    m_ndunits = value;
                    // Cached size strings were formatted in the old units, so they are dropped
                    // whenever the units actually change.
                    m_sizemap.Clear();
                }
                // if same as current do nothing else;
            }
		}
       #endregion


        #endregion Properties

        #region Operations

        #region Database functions


        /// <summary>
        /// Accepts any changes made to the underlying database.
        /// </summary>
        public virtual void AcceptChanges()
        {
            // The database is accepted first. If that throws, the string tables are neither saved
            // nor marked clean.
            Database.AcceptChanges();
            if (StringTable != null && StringTableModified == true)
            {
                StringTable.SaveStringTables();
                StringTableModified = false;
            }
        }

        /// <summary>
        /// Rejects any changes made to the underlying database.
        /// </summary>
        public virtual void RejectChanges()
        {
            Database.RejectChanges();
            if (StringTable != null && StringTableModified == true)
            {
                StringTable.CancelStringTablesEdit();
                StringTableModified = false;
            }
        }

        /// <summary>
        /// True if changes are automatically accepted, False otherwise for this PartsRepository.
        /// </summary>
        /// <remarks>Changes are accepted by default</remarks>
        public bool AutoAccept
        {
            get { return m_bAutoAccept; }
            set
            {
                m_bAutoAccept = value;
                // Switching AutoAccept on commits every pending change at once.
                if (m_bAutoAccept == true)
                    AcceptChanges();
            }
        }

        #endregion Database functions

        #region Close
        /// <summary>
        /// Close this DCF and free any resources used. Unsaved changes will be lost with no warning.
        /// </summary>
        public virtual void Close()
        {
            // Prepared filters are disposed before the event handlers are removed and the database
            // is closed.
            DisposeFilters(m_ndfilters);
            DisposeFilters(m_pffilters);
            DisposeFilters(m_pfndfilters);
            DisposeFilters(m_pfidfilters);
            DisposeFilters(m_pfidfilters);
            DisposeFilters(m_pfidndfilters);
            if (m_findport != null)
                m_findport.Dispose();
            if (m_eiguidfilters != null)
                m_eiguidfilters.Dispose();
            if (m_vamapfilter != null)
                m_vamapfilter.Dispose();

            m_eiguidfilters = null;
            RemoveDatabaseEventHandler();
            // Only a repository that owns its database closes it. An attached one just drops its
            // reference.
            if (!m_bAttached)
            {
                if (m_db != null)
                    m_db.Close();
            }
            // After this, Database throws ObjectDisposedException and the descriptor row reports
            // disposed.
            m_db = null;
            m_rid = -1;
        }

        /// <summary>
        /// Filters are disposed, then removed, so no disposed filter stays cached.
        /// </summary>
        private void DisposeFilters(Dictionary<string, PnPSelectFilter> filters)
        {
            foreach (KeyValuePair<string, PnPSelectFilter> pair in filters)
            {
                pair.Value.Dispose();
            }
            filters.Clear();
        }

        #endregion Close

        #region Standard bolt length operations
        private static void SetStandardBoltParameters(PnPSelectFilter f, string bStd, string bSize, string blUnit)
        {
            f.Parameters["BUNIT"].ParamType = typeof(string);
            f.Parameters["BUNIT"].Value = blUnit ?? string.Empty;
            // BUNIT is always bound, with null becoming an empty string. BSTD and BSIZE are bound
            // only when non-empty, because only then does the filter text reference them. For
            // empty values the filter uses "Is Null" instead.
            if (!string.IsNullOrEmpty(bStd))
            {
                f.Parameters["BSTD"].ParamType = typeof(string);
                f.Parameters["BSTD"].Value = bStd;
            }
            if (!string.IsNullOrEmpty(bSize))
            {
                f.Parameters["BSIZE"].ParamType = typeof(string);
                f.Parameters["BSIZE"].Value = bSize;
            }
        }

        public bool hasStandardBoltLengthEntry(string bStd, string bSize, double bLength, string blUnit)
        {
            bool result = false;
            PnPTable tab = this.GetPartTable(StandardBoltLength);
            string strStdSearch;
            if (string.IsNullOrEmpty(bStd))
            {
                strStdSearch = "BoltCompatibleStd Is Null";
            }
            else
            {
                strStdSearch = "BoltCompatibleStd=:BSTD";
            }

            string strSizeSearch;
            if (string.IsNullOrEmpty(bSize))
            {
                strSizeSearch = "BoltSize Is Null";
            }
            else
            {
                strSizeSearch = "BoltSize=:BSIZE";
            }

            // The filter text depends on which inputs are empty, so it is prepared on every call
            // instead of being cached. For example, a null standard and size "M16" give
            // "LengthUnit=:BUNIT and BoltCompatibleStd Is Null and BoltSize=:BSIZE and
            // StandardLength=:BLEN".
            string filter = string.Format("LengthUnit=:BUNIT and {0} and {1} and StandardLength=:BLEN", strStdSearch, strSizeSearch);
            PnPSelectFilter f = tab.PrepareFilter(filter, null);
            SetStandardBoltParameters(f, bStd, bSize, blUnit);
            f.Parameters["BLEN"].ParamType = typeof(double);
            // The length is matched by exact double equality.
            f.Parameters["BLEN"].Value = bLength;
            PnPRow[] rows = f.Execute(null, false);
            if (rows != null && rows.Length != 0)
            {
                result = true;
            }
            return result;
        }

        public DataTable GetStandardBoltStdDefinitions()
        {
            List<PnPSortItem> sitems = new List<PnPSortItem>();
            sitems.Add(new PnPSortItem(BoltCompatibleStd, ListSortDirection.Ascending));

            PnPTable tab = this.GetPartTable(PartsRepository.StandardBoltLength);
            StringCollection columns = new StringCollection();
            columns.Add(BoltCompatibleStd);
            columns.Add(LengthUnit);
            DataTable dt = tab.SelectDistinct(columns, null, null as PnPRowIdArray);
            // SelectDistinct returns rows without an order, so the sort is applied through the
            // view. Ascending items get no suffix, giving "BoltCompatibleStd", and ToTable returns
            // a sorted copy.
            dt.DefaultView.Sort = string.Join(",", sitems.ConvertAll(s => s.SortColumn + (s.SortDirection == ListSortDirection.Descending ? " DESC" : "")).ToArray());
            return dt.DefaultView.ToTable();
        }

        public PnPRow[] GetStandardBoltLengthEntrys(string bStd, string blUnit)
        {
            PnPTable tab = this.GetPartTable(StandardBoltLength);

            string strStdSearch;
            if (string.IsNullOrEmpty(bStd))
            {
                strStdSearch = "BoltCompatibleStd Is Null";
            }
            else
            {
                strStdSearch = "BoltCompatibleStd=:BSTD";
            }

            string filter = string.Format("LengthUnit=:BUNIT and {0}", strStdSearch);
            List<PnPSortItem> sitems = new List<PnPSortItem>();
            sitems.Add(new PnPSortItem(BoltSize, ListSortDirection.Ascending));
            sitems.Add(new PnPSortItem(StandardLength, ListSortDirection.Ascending));

            PnPSelectFilter f = tab.PrepareFilter(filter, sitems);
            SetStandardBoltParameters(f, bStd, null, blUnit);
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }

        public PnPRow[] GetStandardBoltLengthEntrys(string bStd, string bSize, string blUnit)
        {
            PnPTable tab = this.GetPartTable(StandardBoltLength);

            string strStdSearch;
            if (string.IsNullOrEmpty(bStd))
            {
                strStdSearch = "BoltCompatibleStd Is Null";
            }
            else
            {
                strStdSearch = "BoltCompatibleStd=:BSTD";
            }

            string strSizeSearch;
            if (string.IsNullOrEmpty(bSize))
            {
                strSizeSearch = "BoltSize Is Null";
            }
            else
            {
                strSizeSearch = "BoltSize=:BSIZE";
            }

            string filter = string.Format("LengthUnit=:BUNIT and {0} and {1}", strStdSearch, strSizeSearch);
            List<PnPSortItem> sitems = new List<PnPSortItem>();
            sitems.Add(new PnPSortItem(BoltCompatibleStd, ListSortDirection.Ascending));
            sitems.Add(new PnPSortItem(BoltSize, ListSortDirection.Ascending));

            PnPSelectFilter f = tab.PrepareFilter(filter, sitems);
            SetStandardBoltParameters(f, bStd, bSize, blUnit);
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }
        public PnPRow[] FindStandardBoltLengthEntry(double bLength, string blUnit)
        {
            // The prepared filter is kept for the repository's lifetime. Only the values are
            // rebound on each call.
            PnPSelectFilter f = m_sblooulfilter;
            if (f == null)
            {
                PnPTable tab = this.GetPartTable(StandardBoltLength);
                string filter = string.Format("{0} IS NULL and {1} IS NULL and {2}=:BUNIT and {3}=:BLEN", BoltSize, BoltCompatibleStd, LengthUnit, StandardLength);
                f = tab.PrepareFilter(filter);
                f.Parameters["BUNIT"].ParamType = typeof(string);
                f.Parameters["BLEN"].ParamType = typeof(double);
                m_sblooulfilter = f;
            }
            f.Parameters["BLEN"].Value = bLength;
            f.Parameters["BUNIT"].Value = blUnit;
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }

        public PnPRow[] FindStandardBoltLengthEntry(string bSize, double bLength, string blUnit)
        {
            PnPRow[] rows = null;
            if (!string.IsNullOrEmpty(bSize))
            {
                PnPSelectFilter f = m_sblosulfilter;
                if (f == null)
                {
                    PnPTable tab = this.GetPartTable(StandardBoltLength);
                    string filter = string.Format("{0}=:BSIZE and {1} IS NULL and {2}=:BUNIT and {3}=:BLEN", BoltSize, BoltCompatibleStd, LengthUnit, StandardLength);
                    f = tab.PrepareFilter(filter);
                    f.Parameters["BSIZE"].ParamType = typeof(string);
                    f.Parameters["BUNIT"].ParamType = typeof(string);
                    f.Parameters["BLEN"].ParamType = typeof(double);
                    m_sblosulfilter = f;
                }
                f.Parameters["BSIZE"].Value = bSize;
                f.Parameters["BLEN"].Value = bLength;
                f.Parameters["BUNIT"].Value = blUnit;
                rows = f.Execute(null, false);
            }
            else
            {
                rows = FindStandardBoltLengthEntry(bLength, blUnit);
            }
            return rows;
        }

        public PnPRow[] FindStandardBoltLengthEntry(string bStd, string bSize, double bLength, string blUnit)
        {
            PnPRow[] rows = null;

            // An empty standard falls back to a search with a null standard. An empty size then
            // falls back to a search with both standard and size null.
            if (!string.IsNullOrEmpty(bStd))
            {
                PnPSelectFilter f = m_sblssulfilter;
                if (f == null)
                {
                    PnPTable tab = this.GetPartTable(StandardBoltLength);
                    string filter = string.Format("{0}=:BSIZE and {1}=:BSTD and {2}=:BUNIT and {3}=:BLEN", BoltSize, BoltCompatibleStd, LengthUnit, StandardLength);
                    f = tab.PrepareFilter(filter);
                    f.Parameters["BSIZE"].ParamType = typeof(string);
                    f.Parameters["BSTD"].ParamType = typeof(string);
                    f.Parameters["BUNIT"].ParamType = typeof(string);
                    f.Parameters["BLEN"].ParamType = typeof(double);
                    m_sblssulfilter = f;
                }
                f.Parameters["BSIZE"].Value = bSize;
                f.Parameters["BSTD"].Value = bStd;
                f.Parameters["BLEN"].Value = bLength;
                f.Parameters["BUNIT"].Value = blUnit;
                rows = f.Execute(null, false);
            }
            else
            {
                rows = FindStandardBoltLengthEntry(bSize, bLength, blUnit);
            }
            return rows;
        }

        public Part CreatePartFromRow(PnPRow row)
        {
            return CreatePart(row);
        }

        public PnPRow[] SelectStandardBoltLengthEntry(string bStd, string bSize)
        {
            PnPSelectFilter f = m_sblssfilter;
            if (f == null)
            {
                PnPTable tab = this.GetPartTable(StandardBoltLength);
                string filter = string.Format("{0}=:BSIZE and {1}=:BSTD", BoltSize, BoltCompatibleStd);
                f = tab.PrepareFilter(filter);
                f.Parameters["BSIZE"].ParamType = typeof(string);
                f.Parameters["BSTD"].ParamType = typeof(string);
                m_sblssfilter = f;
            }
            f.Parameters["BSIZE"].Value = bSize;
            f.Parameters["BSTD"].Value = bStd;
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }

        public PnPRow[] SelectStandardBoltLengthEntry(string bSize)
        {
            PnPSelectFilter f = m_sblsofilter;
            if (f == null)
            {
                PnPTable tab = this.GetPartTable(StandardBoltLength);
                string filter = string.Format("{0}=:BSIZE and {1} IS NULL", BoltSize, BoltCompatibleStd);
                f = tab.PrepareFilter(filter);
                f.Parameters["BSIZE"].ParamType = typeof(string);
                m_sblsofilter = f;
            }
            f.Parameters["BSIZE"].Value = bSize;
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }

        public PnPRow[] SelectStandardBoltLengthEntry()
        {
            PnPSelectFilter f = m_sbloofilter;
            if (f == null)
            {
                PnPTable tab = this.GetPartTable(StandardBoltLength);
                string filter = string.Format("{0} IS NULL and {1} IS NULL", BoltSize, BoltCompatibleStd);
                f = tab.PrepareFilter(filter);
                m_sbloofilter = f;
            }
            PnPRow[] rows = f.Execute(null, false);
            return rows;
        }

        #endregion

        #region Repository operations
        internal virtual Part CreatePart(PnPRow row)
        {
            // Any constructor failure yields null, so every caller must check the result.
            try
            {
                return new Part(this, row);
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal virtual Part CreatePart(int rowid)
        {
            try
            {
                return new Part(this, rowid);
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal PnPRow FindPortRowBySizeId(string sizeid)
        {
            // GuidFromString returns DBNull.Value for input it cannot use. That case yields null
            // without touching the cache or the database.
            object osize = Helpers.GuidFromString(sizeid);
            if (osize == DBNull.Value)
                return null;
            int rowid = 0;
            PnPRow prow = null;
            // m_portIndex caches the row id found for each size guid. The row is fetched again
            // because it may no longer exist. On a miss the filter runs and the first match is
            // recorded.
            if (m_portIndex.TryGetValue((Guid)osize, out rowid))
            {
                prow = Database.GetRow(rowid);
                if (prow != null)
                    return prow;
            }
            if (m_findport == null)
            {
                PnPTable tab = this.GetPortTable();
                string filter = string.Format("{0}=:SR", PartGuid);
                m_findport = tab.PrepareFilter(filter);
                m_findport.Parameters["SR"].ParamType = typeof(Guid);
            }
            m_findport.Parameters["SR"].Value = (Guid)osize;
            PnPRow[] rows = m_findport.Execute(null, true);
            if (rows == null || rows.Length == 0)
                return null;
            prow = rows[0];
            m_portIndex[(Guid)osize] = prow.RowId;
            return prow;
        }

        /// <summary>
        /// Creates a new part for the part class.
        /// </summary>
        /// <param name="partclass">The engineering item part class.</param>
        /// <returns>A part.</returns>
        /// <remarks>The part has the default port setup. If the filter parameters
        /// are set, then the new part is initialized with values where possible.</remarks>
        public Part NewPart(string partclass)
        {
            PnPTable tab = GetPartTable(partclass);
            // The row is only created, not added to the table. AddPart stores it.
            PnPRow row = tab.NewRow();
            Part newpart = this.CreatePart(row);
            if (newpart != null) 
            {
                // initialize the part type properties.
                // does not include any derived properties.
                PartDescriptor pd = GetPartDescriptor(partclass);
                // Defaults are set for non-expression properties only. A default that cannot be
                // set is ignored and the property keeps the new row's value.
                foreach (string pname in pd.PropertyNames)
                {
                    PartProperty pp = pd.GetPartProperty(pname, false);
                    try
                    {
                        if (pp.IsExpression == false)
                            newpart[pname] = pp.DefaultValue;
                    }
                    catch 
                    {
                    }
                }
                // New parts are stamped with the version this code understands. Copies made by
                // NewPart(Part, ...) then overwrite it with the source's version.
                newpart.Version = CURRENT_VERSION;
            }

            return newpart;
        }

        /// <summary>
        /// Insert a new engineering item (Part) into the database.
        /// </summary>
        /// <param name="part"></param>
        public virtual void AddPart(Part part)
        {
            // The add, the part's own commit and EndEdits run as one edit. On any failure the edit
            // is cancelled and the exception is rethrown with its stack trace intact.
            Database.BeginEdits();
            try
            {
                PnPTable tab = this.GetPartTable(part.PartType);
                tab.Rows.Add(part.Row);
                // PartId is taken from the row after it is added to the table and before Row is
                // cleared below.
                part.PartId = part.Row.RowId;
                part.AcceptChanges();
                Database.EndEdits();
                // Row is cleared only after EndEdits succeeds. A part whose add failed keeps its
                // row and can be retried.
                part.Row = null;
            }
            catch
            {
                Database.CancelEdits();
                throw;
            }
        }

        /// <summary>
        /// Finds a part (of any type) using the rows part id. 
        /// </summary>
        /// <param name="partid"></param>
        /// <returns></returns>
        public Part FindPart(int partid)
        {
            try
            {
                PnPRow row = Database.GetRow(partid);
                if (row != null)
                    return CreatePart(row);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public Part FindPart(Guid guid)
        {
            try
            {
                // The guid filter is prepared once and reused. Only the first matching row becomes
                // a part.
                if (m_eiguidfilters == null)
                {
                    PnPTable tab = this.GetPartTable(EngineeringItemsTableName);
                    string cs = string.Format("{0}=:GUID", PartGuid);
                    m_eiguidfilters = tab.PrepareFilter(cs);
                    m_eiguidfilters.Parameters["GUID"].ParamType = typeof(Guid);
                }
                m_eiguidfilters.Parameters["GUID"].Value = guid;
                PnPRow[] ra = m_eiguidfilters.Execute(null, false);
                if (ra != null && ra.Length > 0)
                    return CreatePart(ra[0]);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public Part FindPart(string guid)
        {
            // new Guid throws FormatException for a malformed string, outside the catch, so this
            // overload can throw where the Guid overload returns null.
            return FindPart(new Guid(guid));
        }
        #endregion Repository operations

        #region Part lookup and query operations

        /// <summary>
        /// Returns the subclasses of engr:EngineeringItem.
        /// </summary>
        /// <returns></returns>
        public StringCollection PrincipalPartTypes
        {
            get
            {
                PnPTable tab = GetPartTable(EngineeringItemsTableName);
                return tab.DerivedTables;
            }
        }

        /// <summary>
        /// Returns the derived tables of a given engineering item.
        /// </summary>
        /// <param name="partname">The part class name.</param>
        /// <returns></returns>
        public StringCollection GetSubparts(String partname)
        {
            PnPTable tab = GetPartTable(partname);
            return tab.DerivedTables;
        }

        /// <summary>
        /// Tests if one part part is a kind of another.
        /// </summary>
        /// <param name="part"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsTypeOfPart(string part, string type)
        {
            PnPTable tab = GetPartTable(part);
            return tab.IsKindOf(type);
        }

        /// <summary>
        /// Returns true if the given type is the reducer type or a 
        /// type inherited from the reducer type. False otherwise.
        /// </summary>
        /// <param name="parttype"></param>
        /// <returns></returns>
        public bool IsReducingPart(string parttype)
        {
            // A type derived from Reducer is enough. Otherwise every part of the class is read and
            // checked port by port.
            if (IsTypeOfPart(parttype, PartsRepository.Reducer))
                return true;
            else
            {
                using (PartQueryResults rs = SelectParts(parttype, null, null as PnPRowIdArray, null))
                {
                    return ContainsReducingPart(rs);
                }
            }
        }

        /// <summary>
        /// Does Part Family contain a reducing part
        /// </summary>
        /// <param name="parttype"></param>
        /// <param name="pfguid"></param>
        /// <returns></returns>
        public bool IsReducingPartFamily(string parttype, string pfguid)
        {
            using (PartQueryResults rs = SelectPartsByFamilyGuid(parttype, pfguid))
            {
                return ContainsReducingPart(rs);
            }
        }

        public bool ContainsReducingPart(PartQueryResults res)
        {
            bool fRet = false;
            if (res != null)
            {
                for (Part p = res.NextPart(); p != null; p = res.NextPart())
                {
                    NominalDiameter cur = p.NominalDiameter;
                    foreach (Port port in p.Ports)
                    {
                        // A part counts as reducing as soon as any port's nominal diameter differs
                        // from the part's own. The scan stops at the first such part.
                        if (cur.CompareTo(port.NominalDiameter) != 0)
                        {
                            fRet = true;
                            break;
                        }
                    }
                    if (fRet)
                        break;
                }
            }
            return fRet;
        }

        /// <summary>
        /// Returns the PnPTable object that represents the table of the given part.
        /// </summary>
        /// <param name="partname">Name of the parts family</param>
        /// <returns></returns>
        public PnPTable GetPartTable(string partname)
        {
            return Database.Tables[partname];
        }

        /// <summary>
        /// Tests if a parts table with the given name exists.
        /// </summary>
        /// <param name="partname">Name of the parts family.</param>
        /// <returns></returns>
        public bool PartTypeExists(string partname)
        {
            return Database.Tables.Contains(partname);
        }

        /// <summary>
        /// Returns the PnPTable object that represents the Port Table.
        /// </summary>
        /// <returns></returns>
        public PnPTable GetPortTable()
        {
            return Database.Tables[PartsRepository.PortTableName];
        }

        /// <summary>
        /// Returns the PnPRelationShipType object that represents the relationship between
        /// a part and a port.
        /// </summary>
        /// <returns></returns>
        public PnPRelationshipType GetPortPortRelationshipType()
        {
            return Database.RelationshipTypes[PartsRepository.PartPortRelationship];
        }

        private static void SetNominalDiameterParameter(PnPSelectFilter sfilter, NominalDiameter nd)
        {
            NominalDiameter ndc = nd.GetAlternativeND(null);
            sfilter.Parameters["NDV"].Value = nd.Value;
            sfilter.Parameters["NDU"].Value = nd.Units;
            // Without an alternative diameter, the alternative parameters repeat the primary value
            // and unit. The "or" branch of the filter then becomes the same test as the first
            // branch and cannot match a different row.
            if (ndc.IsNull)
            {
                ndc = nd;
            }
            sfilter.Parameters["ANDV"].Value = ndc.Value;
            sfilter.Parameters["ANDU"].Value = ndc.Units;
        }

        private static void DefineNominalDiameterParameters(PnPSelectFilter sfilter)
        {
            sfilter.Parameters["NDV"].ParamType = typeof(System.Double);
            sfilter.Parameters["NDU"].ParamType = typeof(System.String);
            sfilter.Parameters["NDU"].Length = 32;
            sfilter.Parameters["ANDV"].ParamType = typeof(System.Double);
            sfilter.Parameters["ANDU"].ParamType = typeof(System.String);
            sfilter.Parameters["ANDU"].Length = 32;
        }

        private static string NominalDiameterFilter
        {
            get
            {
                if (s_ndfilter == null)
                {
                    // The filter relies on "and" binding tighter than "or". It reads (ND=:NDV and
                    // Unit=:NDU) or (ND=:ANDV and Unit=:ANDU), so a row matches when it is stored
                    // either in the requested units or in their alternative. Callers that add
                    // further conditions must wrap it in parentheses, as the callers below do;
                    // otherwise the extra condition attaches only to the alternative branch. The
                    // text holds only parameter names, so it is built once and shared by all
                    // instances.
                    s_ndfilter = string.Format("{0}=:NDV and {1}=:NDU or {2}=:ANDV and {3}=:ANDU",
                        NominalDiameter, /* DO NOT LOCALIZE */
                        NominalUnit,     /* DO NOT LOCALIZE */
                        NominalDiameter, /* DO NOT LOCALIZE */
                        NominalUnit);    /* DO NOT LOCALIZE */
                }
                return s_ndfilter;
            }
        }

        /// <summary>
        /// Selects all rows for a given class of engineering item and returns them sorted.
        /// </summary>
        /// <param name="partclass">The class of part to select</param>
        /// <param name="filter"></param>
        /// <param name="orderby">The colum names to sort by, in desceding order of importance.</param>
        /// <param name="mustSort">Indicates whether the returned data must be sorted or not.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, string filter, string orderby, bool mustSort)
        {
            if (mustSort)
            {
                // orderby must not be null when mustSort is true. Each comma-separated item is a
                // column optionally followed by ASC or DESC in any case. For example,
                // "NominalDiameter DESC, PartFamilyLongDesc" sorts by diameter descending, then by
                // family name ascending. An unknown qualifier leaves the direction ascending.
                string[] stitems = orderby.Split(new char[] { ',' });
                int arraysize = stitems.Length;

                List<PnPSortItem> sortitems = new List<PnPSortItem>(arraysize);

                foreach (string curSortItem in stitems)
                {
                    // a sort item is a column with an optional (loosely) ASC or DESC qualifier (delimited by space)
                    string sortdef = curSortItem.Trim();
                    string[] scitems = sortdef.Split(new char[] { ' ' });
                    System.ComponentModel.ListSortDirection dir = ListSortDirection.Ascending; // default.
                    if (scitems.Length > 1)
                    {
                        // Only the last space-separated token is read as the direction, and only
                        // the first token as the column, so extra spaces between them are
                        // tolerated.
                        string ascdesc = scitems[scitems.Length - 1].ToUpper().Trim();
                        if (ascdesc.Equals("ASC"))
                            dir = ListSortDirection.Ascending;
                        else if (ascdesc.Equals("DESC"))
                            dir = ListSortDirection.Descending;
                    }
                    string sortcol = scitems[0].Trim();
                    sortitems.Add(new PnPSortItem(sortcol, dir));
                }
                return SelectParts(partclass, filter, sortitems);
            }
            else
                return SelectParts(partclass, filter, null);
        }

        /// <summary>
        /// Selects all rows for a certain part class (and subclasses).
        /// </summary>
        /// <param name="partclass">The engineering item class to select.</param>
        /// <param name="filter">An (PnP filter string), or null to select all.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, string filter)
        {
            return SelectParts(partclass, filter, null);
        }

        /// <summary>
        /// Selects all rows for a certain part class (and subclasses).
        /// </summary>
        /// <param name="partclass">The engineering item class to select.</param>
        /// <param name="filter">An (PnP filter string), or null to select all.</param>
        /// <param name="orderBy">An ordered list of PnPSortItems, or null to not sort.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, string filter, List<PnPSortItem> orderBy)
        {
            return SelectParts(partclass, filter, null, orderBy);
        }

        /// <summary>
        /// Selects all rows for a certain part class (and subclasses).
        /// </summary>
        /// <param name="partclass">The engineering item class to select.</param>
        /// <param name="filter">An (PnP filter string), or null to select all.</param>
        /// <param name="rowids">A LinkedList of rowids to select from, or Null to scan the entire table.</param>
        /// <param name="orderBy">An ordered list of PnPSortItems, or null to not sort.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, string filter, PnPRowIdArray rowids, List<PnPSortItem> orderBy)
        {
            return SelectParts(partclass, filter, null, rowids, orderBy);
        }

        public virtual PartQueryResults SelectParts(string partclass, string filter, string portfilter, PnPRowIdArray rowids, List<PnPSortItem> orderBy)
        {
            PartsFilter pf = null;
            try
            {
                // The filter is disposed even when Execute succeeds, so the returned results must
                // stand on their own.
                pf = new PartsFilter(this, partclass, filter, portfilter, orderBy);
                pf.Prepare();
                return pf.Execute(rowids);
            }
            finally
            {
                if (pf != null)
                    pf.Dispose();
            }
        }

        internal virtual PartQueryResults SelectParts(PnPSelectFilter sfilter, PnPRowIdArray rids)
        {
        	// Used with cached filters, so the parameter values set by the caller are the ones
        	// executed.
        	PnPRow[] rows = sfilter.Execute(rids, false);
           return new PartQueryResultsSingle(rows, null, null, this); 
        }

        internal virtual PnPRow[] SelectPartRows(PnPSelectFilter sfilter, PnPRowIdArray rids, Dictionary<int, object> hints)
        {
            return sfilter.Execute(rids, false);
        }

        /// <summary>
        /// Select all engineering items from the repository grouped by class and family
        /// </summary>
        /// <returns>Result set: all engineering itemrs grouped by class and family</returns>
        public PartQueryResults SelectPartsGroupByPartClassAndFaimlyId()
        {
            PartQueryResults prs = null;
            if (Database == null)
                return prs;

            const string tablename = PipeRunComponentTableName;
            if (!Database.Tables.Contains(tablename))
                return prs;

            // Rows of class ValveActuator are excluded. Returns null rather than empty results
            // when the table is missing or nothing matches.
            PnPTableQuerySpecification sql = new PnPTableQuerySpecification(tablename, PnPClassName + " <> 'ValveActuator'");
            StringCollection qcols = new StringCollection();
            qcols.Add(PnPDatabase.PnPID);//must be first column
            qcols.Add(PnPClassName);
            qcols.Add(PartFamilyGuid);
            qcols.Add(PartFamilyName);
            StringCollection gcols = new StringCollection();
            gcols.Add(PnPClassName);
            gcols.Add(PartFamilyName);
            gcols.Add(PartFamilyGuid);
            List<PnPSortItem> sort = new List<PnPSortItem>();
            sort.Add(new PnPSortItem(PnPClassName, ListSortDirection.Ascending));
            sort.Add(new PnPSortItem(PartFamilyName, ListSortDirection.Ascending));
            sort.Add(new PnPSortItem(PartFamilyGuid, ListSortDirection.Ascending));
            PnPQueryDefinition querydefinition = new PnPQueryDefinition(qcols, sql, null, null/*aggregate self reference*/, gcols, sort);

            PnPQuery pnpquery = new PnPQuery(Database, querydefinition);
            pnpquery.Prepare();
            PnPDataView dv = new PnPDataView(pnpquery);

            if (dv.Count > 0)
            {
                ArrayList parts = new ArrayList();
                foreach (Autodesk.ZenlaTro.DataObjects.PnPRowView rv in dv)
                {
                    int rowId = rv.RowId;
                    Autodesk.ZenlaTro.DataObjects.PnPRow row = Database.GetRow(rowId);
                    parts.Add(row);
                }
                PnPRow[] prows = (PnPRow[])parts.ToArray(typeof(PnPRow));
                prs = new PartQueryResultsSingle(prows, null, null, this);
            }

            return prs;
        }

        /// <summary>
        /// Selects all rows for a given class of engineering with the indicated nominal diameter.
        /// </summary>
        /// <param name="nd">Nominal diameter to select for.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, NominalDiameter nd)
        {
            PnPSelectFilter f = null;
            // Filters are cached per part class with case-insensitive keys, so "Valve" and "VALVE"
            // share one prepared filter. Parameter types are fixed when the filter is prepared,
            // and only the values change per call.
            if (m_ndfilters.TryGetValue(partclass, out f) == false)
            {
                PnPTable tab = GetPartTable(partclass);
                f = tab.PrepareFilter(PartsRepository.NominalDiameterFilter);
                DefineNominalDiameterParameters(f);
                m_ndfilters.Add(partclass, f);
            }
            SetNominalDiameterParameter(f, nd);
            return SelectParts(f, null as PnPRowIdArray);
        }

        /// <summary>
        /// Selects all rows for a given class of engineering with the indicated nominal diameter
        /// and end type.
        /// </summary>
        /// <param name="partclass">Part class to seelct for.</param>
        /// <param name="nd">Nominal diameter to select for.</param>
        /// <param name="endtype">End type to select for.</param>
        /// <returns></returns>
        public PartQueryResults SelectParts(string partclass, NominalDiameter nd, string endtype)
        {
            PnPTable tab = GetPartTable(partclass);
            string csearch = string.Format("({0}) and {1}=:ETY", NominalDiameterFilter, EndCondition);
            // Prepared per call because the end type condition is combined with the diameter
            // filter. It is disposed when the using block ends, after the rows are fetched.
            using (PnPSelectFilter filter = tab.PrepareFilter(csearch))
            {
                DefineNominalDiameterParameters(filter);
                filter.Parameters["ETY"].ParamType = typeof(string);
                filter.Parameters["ETY"].Length = 255;
                SetNominalDiameterParameter(filter, nd);
                filter.Parameters["ETY"].Value = endtype;
                return SelectParts(filter, null as PnPRowIdArray);
            }
        }

        /// <summary>
        /// Selects all rows for a given class of engineering with the indicated part family name.
        /// </summary>
        /// <param name="partclass">Part class to select for.</param>
        /// <param name="partfamilyname">Part family name to select for.</param>
        /// <returns></returns>
        public PartQueryResults SelectPartsByFamilyName(string partclass, string partfamilyname)
        {
            PnPSelectFilter f = null;
            if (m_pffilters.TryGetValue(partclass, out f) == false)
            {
                PnPTable tab = GetPartTable(partclass);
                string csearch = string.Format("{0}=:PFM", PartsRepository.PartFamilyName);
                f = tab.PrepareFilter(csearch);
                f.Parameters["PFM"].ParamType = typeof(string);
                f.Parameters["PFM"].Length = 255;
                m_pffilters.Add(partclass, f);
            }
            f.Parameters["PFM"].Value = partfamilyname;
            return SelectParts(f, null as PnPRowIdArray);
        }

        /// <summary>
        /// Selects all rows for a given class of engineering with the indicated part family id.
        /// </summary>
        /// <param name="partclass">Part class to select for.</param>
        /// <param name="partfamilyguid">Part family ID to select for.</param>
        /// <returns></returns>
        public PartQueryResults SelectPartsByFamilyGuid(string partclass, string partfamilyguid)
        {
            PnPSelectFilter f = null;
            if (m_pfidfilters.TryGetValue(partclass, out f) == false)
            {
                PnPTable tab = GetPartTable(partclass);
                string csearch = string.Format("{0}=:{1}", PartsRepository.PartFamilyGuid, /* DO NOT LOCALIZE */ "PFM"); /* DO NOT LOCALIZE */
                f = tab.PrepareFilter(csearch);
                f.Parameters["PFM"].ParamType = typeof(Guid);
                m_pfidfilters.Add(partclass, f);
            }
            // A family id GuidFromString cannot use is bound as DBNull.Value.
            f.Parameters["PFM"].Value = Helpers.GuidFromString(partfamilyguid);
            return SelectParts(f, null as PnPRowIdArray);
        }

        /// <summary>
        /// Selects all rows for a certain class of engineering item (and subclasses) with a specific 
        /// part family id and nominal diameter.
        /// </summary>
        /// <param name="partclass">Part class to select for.</param>
        /// <param name="partfamilyguid">Part family id to select for.</param>
        /// <param name="nd">Nominal diameter to select for. </param>
        /// <returns></returns>
        public PartQueryResults SelectPartByFamilyGuidNominalDiameter(string partclass, string partfamilyguid, NominalDiameter nd)
        {
            PnPSelectFilter f = null;
            if (m_pfndfilters.TryGetValue(partclass, out f) == false)
            {
                PnPTable tab = GetPartTable(partclass);
                string csearch = string.Format("{0}=:PFM and ({1})", PartsRepository.PartFamilyGuid, PartsRepository.NominalDiameterFilter);
                f = tab.PrepareFilter(csearch);
                DefineNominalDiameterParameters(f);
                f.Parameters["PFM"].ParamType = typeof(Guid);
                m_pfndfilters.Add(partclass, f);
            }
            f.Parameters["PFM"].Value = Helpers.GuidFromString(partfamilyguid);
            SetNominalDiameterParameter(f, nd);
            return SelectParts(f, null as PnPRowIdArray);
        }


        /// <summary>
        /// Selects all rows for a certain class of engineering item (and subclasses) with a specific 
        /// part family id and nominal diameter.
        /// </summary>
        /// <param name="partclass">Part class to select for.</param>
        /// <param name="partfamilyname">Part family name to select for.</param>
        /// <param name="nd">Nominal diameter to select for. </param>
        /// <returns></returns>
        public PartQueryResults SelectPartByFamilyNameNominalDiameter(string partclass, string partfamilyname, NominalDiameter nd)
        {
            PnPSelectFilter f = null;
            if (m_pfidndfilters.TryGetValue(partclass, out f) == false)
            {
                PnPTable tab = GetPartTable(partclass);
                string csearch = string.Format("{0}=:PFM and ({1})", PartsRepository.PartFamilyName, PartsRepository.NominalDiameterFilter);
                f = tab.PrepareFilter(csearch);
                DefineNominalDiameterParameters(f);
                f.Parameters["PFM"].ParamType = typeof(string);
                f.Parameters["PFM"].Length = 255;
                m_pfidndfilters.Add(partclass, f);
            }
            f.Parameters["PFM"].Value = partfamilyname;
            SetNominalDiameterParameter(f, nd);
            return SelectParts(f, null as PnPRowIdArray);
        }

        public PnPDataView CreateDataView(string partType, StringCollection partprops, StringCollection portprops, string filter, string portfilter, int nPorts)
        {
            // The row source reads the part and port properties listed. nPorts is passed through
            // unchanged.
            PartsRowSource prs = new PartsRowSource(this, partType, partprops, portprops, filter, portfilter, null, nPorts);
            return new PnPDataView(prs);
        }

        #endregion Part lookup and query operations

        #region Port lookup and query operations

        /// <summary>
        /// Selects port that are applicable for a given valve body part family
        /// </summary>
        /// <param name="valveBodyFamilyId">Valve body part family Id</param>
        /// <returns>Results: array of applicable valve actuator mappings</returns>
        public ValveActuatorMapEntry[] SelectValveActuatorMapEntries(Guid valveBodyFamilyId)
        {
            PnPSelectFilter f = m_vamapfilter;
            if (f == null)
            {
                PnPTable tab = GetPartTable(ValveActuatorMapTable);
                string csearch = string.Format("{0}=:{1}", ValvePartFamilyId, /* DO NOT LOCALIZE */ "VPFID"); /* DO NOT LOCALIZE */
                f = tab.PrepareFilter(csearch);
                f.Parameters["VPFID"].ParamType = typeof(Guid);
                m_vamapfilter = f;
            }
            f.Parameters["VPFID"].Value = valveBodyFamilyId;
            PnPRow[] rows = f.Execute(null, false);
            return CollectValveActuatorMapEntries(rows);
        }

        /// <summary>
        /// Load the complete valve-actuator mapping table
        /// </summary>
        /// <returns>Results: array of valve-actuator mappings</returns>
        public ValveActuatorMapEntry[] SelectValveActuatorMapEntries()
        {
            PnPTable tab = GetPartTable(ValveActuatorMapTable);
            PnPRow[] rows = tab.Select(null, null, false);
            return CollectValveActuatorMapEntries(rows);
        }

        /// <summary>
        /// Load valve-actuator mapping entries from a collection of valve_actuator_map rows
        /// </summary>
        /// <param name="rows">Collection of valve_actuator_map rows</param>
        /// <returns>Results: array of valve-actuator mappings</returns>
        internal ValveActuatorMapEntry[] CollectValveActuatorMapEntries(PnPRow[] rows)
        {
            System.Collections.ArrayList retVal = new System.Collections.ArrayList();
            foreach (PnPRow row in rows)
            {
                // These casts throw when a map row has a null family or actuator id, and the whole
                // collection then fails.
                Guid valveFamilyId = (Guid)row[ValvePartFamilyId];
                Guid actuatorSizeId = (Guid)row[ActuatorPartSizeId];
                NominalDiameter ndFrom = new NominalDiameter(ValveNominalDiameterFrom, MapNominalUnits, row);
                NominalDiameter ndTo = new NominalDiameter(ValveNominalDiameterTo, MapNominalUnits, row);
                // A missing upper diameter turns the entry into a single size: From..From.
                if (ndTo.IsNull)
                    ndTo = ndFrom;
                ValveActuatorMapEntry entry = new ValveActuatorMapEntry(valveFamilyId, actuatorSizeId, ndFrom, ndTo);
                retVal.Add(entry);
            }
            return (ValveActuatorMapEntry[])retVal.ToArray(typeof(ValveActuatorMapEntry));
        }

        #endregion Port lookup and query operations

        #region Parts and port additions

        /// <summary>
        /// Adds a port to the EngineeringItem - provides local cache creation.
        /// </summary>
        /// <param name="port">Port to commit.</param>
        /// <remarks>This method automatically changes dirty status - external code may not know
        /// that PnPDatabase.DataChange occurred - UI may not want to present prompts about
        /// unsaved changes.</remarks>
        public void CommitPort(Port port)
        {
            //Port family in incorporated into EngineeringItem
            PnPTable tab = GetPortTable();
            tab.Rows.Add(port.Row);
            int newid = port.Row.RowId;
            PnPRowIdArray arr = new PnPRowIdArray();
            arr.AddLast(newid);
            // Only the port's own row is accepted, independent of AutoAccept and of other pending
            // edits.
            m_db.AcceptChanges(arr);
            port.PortId = newid;
            // The row is cleared after PortId is set.
            port.Row = null; // makes it immutable.
        }

        #endregion Parts and port additions

        #endregion Operations

        #region Helper operations

        /// <summary>
        /// Returns the display name of the part type localized to the current language
        /// table. If no localized name exists, the actual part type is returned.
        /// </summary>
        /// <param name="parttype">The part type for which to get the display name.</param>
        /// <returns>The localized display name or the part type name.</returns>
        public string GetPartTypeDisplayName(string parttype)
        {
            if (StringTable == null)
                return parttype;
            string val = string.Empty;
            // Falls back to the part type itself when there is no string table or no localized
            // entry.
            if (StringTable.FindLocalizedString(AppStringTableReader.StringTableType.EngineeringItem, parttype, string.Empty, out val))
                return val;
            return parttype;
        }


        /// <summary>
        /// Returns properties of the part that do not include derived properties.
        /// </summary>
        /// <param name="partclass"></param>
        /// <param name="bLocal"></param>
        /// <returns></returns>
        public StringCollection GetPartPropertyNames(string partclass, bool bLocal)
        {
            return GetPartPropertyNames(partclass, bLocal, false);
        }

        public StringCollection GetPartPropertyNames(string partclass, bool bLocal, bool bExcludeHidden)
        {
            // Returns null for a class with no table.
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd != null)
            {
                StringCollection names = new StringCollection();
                if (bLocal)
                {
                    foreach (string pname in pd.LocalPropertyNames)
                    {

                        if (bExcludeHidden)
                        {
                            PartProperty pp = pd.GetPartProperty(pname, bLocal);
                            if (!pp.IsHidden)
                            {
                                names.Add(pname);
                            }
                        }
                        else
                        {
                            names.Add(pname);
                        }
                    }
                }
                else
                {
                    foreach (string pname in pd.PropertyNames)
                    {
                        if (bExcludeHidden)
                        {
                            PartProperty pp = pd.GetPartProperty(pname, bLocal);
                            if (!pp.IsHidden)
                            {
                                names.Add(pname);
                            }
                        }
                        else
                        {
                            names.Add(pname);
                        }
                    }
                }
                return names;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the port properties of a given part class
        /// </summary>
        /// <param name="partclass"></param>
        /// <returns></returns>
        public StringCollection GetPortPropertyNames(string partclass)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd != null)
            {
                return pd.PortPropertyNames;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the port properties of a given part class
        /// </summary>
        /// <param name="partclass"></param>
        /// <returns></returns>
        public StringCollection GetPortPropertyNames(string partclass, bool bExcludeHidden)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd != null)
            {
                StringCollection names = new StringCollection();
                foreach (string pname in pd.PortPropertyNames)
                {
                    if (bExcludeHidden)
                    {
                        PartProperty pp = pd.GetPortProperty(pname);
                        if (!pp.IsHidden)
                        {
                            names.Add(pname);
                        }
                    }
                    else
                    {
                        names.Add(pname);
                    }
                }
                return names;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the part property using the given parameters.
        /// </summary>
        /// <param name="partclass">Appropriate parts class of the property.</param>
        /// <param name="propname">The name of the property.</param>
        /// <param name="bLocal">Indicates whether to search locally or also in base parts family.</param>
        /// <returns></returns>
        public PartProperty GetPartProperty(string partclass, string propname, bool bLocal)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd != null)
            {
                return pd.GetPartProperty(propname, bLocal);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the port property using the given parameters.
        /// </summary>
        /// <param name="partclass">Parts class of the port.</param>
        /// <param name="propname">The name of the property.</param>
        /// <returns></returns>
        public PartProperty GetPortProperty(string partclass, string propname)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd != null)
            {
                return pd.GetPortProperty(propname);
            }
            else
                return null;
        }

        /// <summary>
        /// Adds a property to the descriptor for the artifact class.
        /// </summary>
        /// <param name="partclass">Parts class to update.</param>
        /// <param name="propdef">The PartProperty instance to add.</param>
        /// <remarks>Class level property addition not transactioned.</remarks>
        public void AddPartProperty(string partclass, PartProperty propdef)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd == null)
            {
                throw new PartRepositoryException(ErrorStatus.PartTypeNotExists);
            }
            pd.AddPartProperty(propdef);
            // The whole descriptor cache is cleared, since descriptors of derived classes may
            // include this class's properties.
            m_partdesc.Clear();
        }

        /// <summary>
        /// Removes the local property from the class.
        /// </summary>
        /// <param name="partclass">Parts class to update.</param>
        /// <param name="name">Name of the property to remove.</param>
        public void RemovePartProperty(string partclass, string name)
        {
            PartDescriptor pd = GetPartDescriptor(partclass);
            if (pd == null)
            {
                throw new PartRepositoryException(ErrorStatus.PartTypeNotExists);
            }
            pd.RemovePartProperty(name);
            m_partdesc.Clear();
        }

        /// <summary>
        /// Returns the pn pcolumn for the given part's property.
        /// </summary>
        /// <param name="partclass">Part class.</param>
        /// <param name="propname">The property.</param>
        /// <returns></returns>
        /// <remarks>Does not check local or derived.</remarks>
        public PnPColumn GetPartColumn(string partclass, string propname)
        {
            // Returns null rather than throwing when the class or column does not exist.
            if (Database.Tables.Contains(partclass))
            {
                PnPTable tab = this.GetPartTable(partclass);
                if (tab.AllColumns.Contains(propname))
                {
                    return tab.AllColumns[propname];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the port column for the given property name.
        /// </summary>
        /// <param name="propname"></param>
        /// <returns></returns>
        public PnPColumn GetPortColumn(string propname)
        {
            PnPTable tab = GetPortTable();
            if (tab.AllColumns.Contains(propname))
            {
                return tab.AllColumns[propname];
            }
            return null;
        }


        /// <summary>
        /// Returns the distinct list of Nominal Diameters of all the engineering items in the repository.
        /// </summary>
        /// <returns></returns>
        public NominalDiameter[] GetNominalSizes()
        {
            return GetPartTypeNominalSizes(EngineeringItemsTableName);
        }

        /// <summary>
        /// Returns the distinct list of Nominal Diameters of all the engineering items of a given part type.
        /// </summary>
        /// <param name="parttype">The part type.</param>
        /// <returns></returns>
        public NominalDiameter[] GetPartTypeNominalSizes(string parttype)
        {
            PnPTable tab = GetPartTable(parttype);

            StringCollection cols = new StringCollection();
            cols.Add(PartsRepository.NominalDiameter);
            cols.Add(PartsRepository.NominalUnit);

            // Distinct pairs of diameter and unit are returned, so the same size stored in two
            // units appears twice. Rows with a null diameter are dropped, and the rest are sorted
            // by NominalDiameter's own ordering.
            DataTable res = tab.SelectDistinct(cols, null, null as PnPRowIdArray);
            ArrayList retvals = new ArrayList();

            foreach (DataRow row in res.Rows)
            {
                if (!row.IsNull(PartsRepository.NominalDiameter))
                    retvals.Add(new NominalDiameter(row));
            }

            retvals.Sort();

            return (NominalDiameter[])retvals.ToArray(typeof(NominalDiameter));
        }

        public static ValveSubTypeInfo BuildValveSubTypeInfo(string strSubType)
        {
            if (string.IsNullOrEmpty(strSubType))
            {
                return null;
            }

            string strValveBodyType = string.Empty;
            string strValveAlignment = string.Empty;
            string strTargetToken = "::::";

            int nIndex = strSubType.IndexOf(strTargetToken);
            if (nIndex == -1)
            {
                strValveBodyType = strSubType;
            }
            else
            {
                strValveBodyType = strSubType.Substring(0, nIndex);
                // nIndex + 4 skips the four-character separator. For example, "Gate::::Inline"
                // gives body type "Gate" and alignment "Inline". "Gate" alone gives an empty
                // alignment.
                strValveAlignment = strSubType.Remove(0, nIndex + 4);
            }

            return new ValveSubTypeInfo(strValveBodyType, strValveAlignment);
        }

        public static List<ValveSubTypeInfo> BuildValveSubTypeInfos(StringCollection strSubTypes)
        {
            // Returns null, not an empty list, for null or empty input. Null entries and entries
            // that are empty strings are dropped.
            if (strSubTypes == null || strSubTypes.Count <= 0)
            {
                return null;
            }

            List<ValveSubTypeInfo> infos = new List<ValveSubTypeInfo>();
            foreach (string each in strSubTypes)
            {
                ValveSubTypeInfo info = BuildValveSubTypeInfo(each);
                if (info != null)
                {
                    infos.Add(info);
                }
            }

            return infos;
        }
        private bool IsValveSizeValid(List<ValveSubTypeInfo> infos, System.Data.DataRow row)
        {
            bool bValid = false;
            if (row == null)
            {
                return bValid;
            }

            // A null or empty info list means no filtering, so every row passes.
            if (infos == null || infos.Count <= 0)
            {
                return true;
            }

            // DBNull.ToString returns an empty string. A null column therefore matches an info
            // whose body type or alignment is empty. Both comparisons ignore case.
            string strValveBodyType = row[PartsRepository.ValveBodyType].ToString();
            string strValveAlignment = row[PartsRepository.ValveAlignment].ToString();

            foreach (ValveSubTypeInfo each in infos)
            {
                if (each == null)
                {
                    continue;
                }

                string strInfoValveBodyType = each.ValveBodyType;
                string strInfoValveAlignment = each.ValveAlignment;
                if (string.Compare(strInfoValveBodyType, strValveBodyType, true) == 0
                        && string.Compare(strInfoValveAlignment, strValveAlignment, true) == 0)
                {
                    bValid = true;
                    break;
                }
            }

            return bValid;
        }
        public NominalDiameter[] GetValveNominalSizes(StringCollection strSubTypes)
        {
            PnPTable tab = GetPartTable(Valve);

            StringCollection cols = new StringCollection();
            cols.Add(PartsRepository.NominalDiameter);
            cols.Add(PartsRepository.NominalUnit);
            cols.Add(PartsRepository.ValveBodyType);
            cols.Add(PartsRepository.ValveAlignment);

            List<ValveSubTypeInfo> infos = BuildValveSubTypeInfos(strSubTypes);
            DataTable res = tab.SelectDistinct(cols, null, null as PnPRowIdArray);
            ArrayList retvals = new ArrayList();

            foreach (DataRow row in res.Rows)
            {
                if (!row.IsNull(PartsRepository.NominalDiameter))
                {
                    // Filtering.
                    if (!IsValveSizeValid(infos, row))
                    {
                        continue;
                    }

                    retvals.Add(new NominalDiameter(row));
                }
            }

            retvals.Sort();

            return (NominalDiameter[])retvals.ToArray(typeof(NominalDiameter));
        }


        /// <summary>
        /// Returns the distinct list of Nominal Diameters of all the engineering items of a given part type.
        /// </summary>
        /// <param name="parttype">The part type.</param>
        /// <param name="partFamilyId">The part family id</param>
        /// <returns></returns>
        public NominalDiameter[] GetPartTypePartFamilyIDNominalSizes(string parttype, string partFamilyId)
        {
            PnPTable tab = GetPartTable(parttype);

            StringCollection cols = new StringCollection();
            cols.Add(PartsRepository.NominalDiameter);
            cols.Add(PartsRepository.NominalUnit);
            string filter = string.Format("{0}={1}",
                                            PartFamilyGuid,/* DO NOT LOCALIZE */
                PnPDatabase.ToSQLLiteral(new Guid(partFamilyId)));

            DataTable res = tab.SelectDistinct(cols, filter, null as PnPRowIdArray);
            ArrayList retvals = new ArrayList();
            foreach (DataRow row in res.Rows)
            {
                if (!row.IsNull(PartsRepository.NominalDiameter))
                    retvals.Add(new NominalDiameter(row));
            }
            retvals.Sort();

            return (NominalDiameter[])retvals.ToArray(typeof(NominalDiameter));
        }

        /// <summary>
        /// Returns the distinct list in the original provided unit of all the engineering items of a given part type.
        /// </summary>
        /// <param name="parttype">The part type.</param>
        /// <param name="partFamilyId">The part family id</param>
        /// <param name="targetUnit">The Unit to Return Sizes</param>
        /// <param name="bIncludeNativeString">Condition to include Native String</param>
        /// <returns></returns>
        public StringCollection GetPartTypeSizes(string parttype, string partFamilyId, Units targetUnit, bool bIncludeNativeString)
        {
            PnPTable tab = GetPartTable(parttype);

            StringCollection cols = new StringCollection();
            cols.Add(PartsRepository.NominalDiameter);
            cols.Add(PartsRepository.NominalUnit);
            cols.Add(PartsRepository.SizePropertyName);

            string filter = string.Empty;
            if (!string.IsNullOrEmpty(partFamilyId))
            {
                filter = string.Format("{0}={1}",
                                                PartFamilyGuid,/* DO NOT LOCALIZE */
                    PnPDatabase.ToSQLLiteral(new Guid(partFamilyId)));
            }

            StringCollection retvals = new StringCollection();
            using (Autodesk.ZenlaTro.PartsRepository.PartQueryResults pqr = this.SelectParts(parttype, filter))
            {

                // Distinct rows over diameter, unit and size are reformatted into targetUnit. Rows
                // without a diameter or a Size are skipped, and formatted strings may repeat.
                DataTable res = tab.SelectDistinct(cols, filter, null as PnPRowIdArray);
                foreach (DataRow row in res.Rows)
                {
                    if (!row.IsNull(PartsRepository.NominalDiameter))
                    {
                        NominalDiameter nd = new NominalDiameter(row);
                        if (!row.IsNull(PartsRepository.SizePropertyName))
                        {
                            retvals.Add(Autodesk.ZenlaTro.PartsRepository.Part.FormatSizeDisplay((string)row[PartsRepository.SizePropertyName], targetUnit, bIncludeNativeString, nd.EUnits));
                        }
                    }
                }
            }
            return retvals;
        }

        /// <summary>
        /// Returns the distinct list of parts in the repository.
        /// </summary>
        /// <returns></returns>
        public StringCollection GetAvailablePartTypes()
        {
            PnPTable tab = GetPartTable(EngineeringItemsTableName);
            StringCollection cols = new StringCollection();
            cols.Add(PnPClassName);

            // Only non-null class names are returned, in the order SelectDistinct yields them.
            DataTable res = tab.SelectDistinct(cols, null, null as PnPRowIdArray);
            StringCollection retsc = new StringCollection();

            foreach (DataRow row in res.Rows)
            {
                if (!row.IsNull(PnPClassName))
                    retsc.Add((string)row[PnPClassName]);
            }

            return retsc;
        }

        /// <summary>
        /// Produces a copy of all parts that are part of the given part family and returns
        /// them in a list. The parts are copied into the same repository.
        /// </summary>
        /// <param name="partfamilyguid"></param>
        /// <returns></returns>
        public Part[] ClonePartsFamily(string partfamilyguid, Dictionary<string, string> guidMap = null)
        {
            return ClonePartsFamilyTo(partfamilyguid, this, guidMap);
        }

        /// <summary>
        /// Produces a copy of all parts that are part of the given part family and returns
        /// them in a list. The parts are moved to the target parts repository which can't be null.
        /// </summary>
        /// <param name="partfamilyguid">The ID of the family to move.</param>
        /// <param name="rep">The target parts repository.</param>
        /// <returns></returns>
        public Part[] ClonePartsFamilyTo(string partfamilyguid, PartsRepository rep, Dictionary<string, string> guidMap)
        {
            Part fp = null;
            string guid;
            PartQueryResults res = SelectPartsByFamilyGuid(PartsRepository.EngineeringItemsTableName, partfamilyguid);
            // One new family id is shared by every clone, so the copies form a single new family
            // separate from the source.
            guid = Guid.NewGuid().ToString();

            ArrayList listParts = new ArrayList();

            while ((fp = res.NextPart()) != null)
            {
                // the copied parts and ports are given new identities
                Part np = rep.NewPart(fp, guid, true);
                listParts.Add(np);
                if (guidMap != null)
                {
                    // The map is keyed by the clone's PartGuid. A key that is already present is
                    // overwritten.
                    guidMap[np.PartGuid] = fp.PartGuid; // connecting cloned PartGuid : source PartGuid
                }
            }
            return (Part[])listParts.ToArray(typeof(Part));
        }

        /// <summary>
        /// Produces a copy of a given part. The source part can come from any parts repository.
        /// </summary>
        /// <param name="part">The source part</param>
        /// <param name="newFamilyGuid">If not null, this part will be assigned a new family id.</param>
        /// <param name="newportidentity">Indicates if ports will be given new identities.</param>
        /// <returns>A new part for this repository.</returns>
        public Part NewPart(Part part, string newFamilyGuid, bool newportidentity)
        {
            // copy properties from the source to this one.
            Part np = this.NewPart(part.PartType);
            foreach (string pname in part.PropertyNames)
            {
                // Properties are looked up in this repository's descriptor, so properties the
                // target class does not have (pp null) are skipped. Expression properties are
                // never copied because they are computed.
                PartProperty pp = this.GetPartProperty(part.PartType, pname, false);
                if (pp != null)
                {
                    if (pp.IsExpression == false)
                        np[pname] = part[pname];
                }
            }

            // In the copy, retain the version of the source part
            np.Version = part.Version;

            // for the geometry
            np.Geometry.Definition = part.Geometry.Definition;
            np.Geometry.Domain = part.Geometry.Domain;
            np.Geometry.Name = part.Geometry.Name;

            // For the ports
            foreach (Port op in part.Ports)
            {
                Port np1 = np.NewPort(op.Name);
                // Port properties are copied one by one, and any that cannot be set are ignored.
                // The port's own guid is overwritten below when new identities are asked for.
                foreach (string pname in op.PropertyNames)
                {
                    try
                    {
                        np1[pname] = op[pname];
                    }
                    catch
                    {
                    }
                }
                if (newportidentity == true)
                {
                    string portguid = Guid.NewGuid().ToString();
                    np1[PartsRepository.PartGuid] = portguid;
                    // Ports.Count is read before the Add below, so only the first port's new guid
                    // also becomes the part's PartGuid. The part and its first port then share one
                    // identity.
                    if (np.Ports.Count == 0)
                    {
                        np.PartGuid = portguid;
                    }
                }
                np.Ports.Add(np1);
            }
            // A part without ports gets a fresh guid of its own, because the first-port rule above
            // never applied. When newportidentity is false, the clone keeps the PartGuid copied
            // from the source.
            if (part.Ports.Count == 0 & newportidentity == true)
            {
                np.PartGuid = Guid.NewGuid().ToString();
            }

            // This runs after the property copy, so it overrides the family id copied from the
            // source part.
            if (string.IsNullOrEmpty(newFamilyGuid) == false)
            {
                np[PartsRepository.PartFamilyGuid] = newFamilyGuid;
            }
            return np;
        }


        #endregion Helper operations

        #region Internal Area

        #region Database Initialization
        /// <summary>
        /// Descriptor name and type are overwritten in the existing row, or a new row is created
        /// when the table is empty.
        /// </summary>
        internal void InitizeRepository(PnPDatabase db, string name, string type)
        {
            Database = db;
            PnPTable tab = RepositoryDescriptorTable;
            PnPRow[] rows = tab.Select(null, null, true);
            PnPRow row = null;
            bool newrow = false;
            if (rows != null && rows.Length > 0)
            {
                // Only the first descriptor row is used. Any further rows are left untouched.
                row = rows[0];
            }
            else
            {
                row = tab.NewRow();
                newrow = true;
            }

            row[PartsRepository.RepositoryDescriptorName] = name;
            // A new repository id is written on every call, even when an existing descriptor row
            // is reused. The "B" format puts the guid in braces.
            row[RepositoryDescriptorID] = Guid.NewGuid().ToString("B");
            row[PartsRepository.RepositoryDescriptorType] = type;
            if (newrow)
            {
                tab.Rows.Add(row);
            }
            // m_rid is read after the row is added to the table. The whole database is then
            // accepted, not just the descriptor row.
            m_rid = row.RowId;
            this.Database.AcceptChanges();
            AddDatabaseEventHandler();
        }

        #endregion Database Initialization

        #region Repository helpers

        internal PartDescriptor GetPartDescriptor(string name)
        {
            PartDescriptor pd = null;
            // Only descriptors for existing tables are cached. A missing class is looked up again
            // on every call and yields null.
            if (m_partdesc.TryGetValue(name, out pd) == false)
            {
                PnPTable table = null;

                try
                {
                    table = GetPartTable(name);
                }
                catch (PnPException)
                {
                    table = null;
                }

                if (table != null)
                {
                    pd = new PartDescriptor(this);
                    pd.Initialize(table);
                    m_partdesc.Add(name, pd);
                }
            }
            return pd;
        }

        /// <summary>
        /// Generates a string that represents the size of an engineering item (including its ports).
        /// </summary>
        /// <param name="part">The engineering item for which to generate the size string.</param>
        /// <returns></returns>
        internal string MakeSizeString(Part part)
        {
            // The cache key is PartId, so a part must already be stored for its size string to be
            // cached.
            return MakeSizeString(part.PartId);
        }

        /// <summary>
        /// Results are cached per part id in m_sizemap until ClearSizeString is called or SizeUnits
        /// changes. A part row that is not found returns an empty string, which is not cached.
        /// </summary>
        internal string MakeSizeString(int partid)
        {
            string sret = null;
            if (m_sizemap.TryGetValue(partid, out sret))
            {
                return sret;
            }
            PnPTable tabparts = GetPartTable(EngineeringItemsTableName);
            PnPTable tabports = GetPortTable();
            PnPRow partrow = tabparts.Rows.Find(partid);
            if (partrow == null)
                return string.Empty;
            NominalDiameter nd = new NominalDiameter(partrow);

            System.Text.StringBuilder sb = new System.Text.StringBuilder(20);
            sb.Append(NDToTargetDisplayString(nd));

            PnPRelationshipType res = GetPortPortRelationshipType();
            PnPRelationship[] ress = res.GetRelationships(new KeyValuePair<string, int>(PartRole, partid));
            foreach (PnPRelationship prl in ress)
            {
                PnPRow portrow = tabports.Rows.Find((int)prl[PortRole]);
                if (portrow != null)
                {
                    NominalDiameter ndp = new NominalDiameter(portrow);
                    // Each port size is compared with the size appended last, not with the part's
                    // own size. A part of size 6 with ports 6, 4, 4 gives "6x4". Ports 6, 4, 6
                    // give "6x4x6". Port order follows the order of the relationships returned.
                    if (ndp.CompareTo(nd) != 0)
                    {
                        sb.Append('x');
                        sb.Append(NDToTargetDisplayString(ndp));
                        nd = ndp;
                    }
                }
            }
            sret = sb.ToString();
            m_sizemap[partid] = sret;
            return sret;
        }

        internal double CalculateTOPValue(Part part)
        {
            PnPRow row = part.Row;
            if (row != null)
            {
                return CalculateTOPValue(row);
            }

            return 0;
        }

        internal double CalculateBOPValue(Part part)
        {
            PnPRow row = part.Row;
            if (row != null)
            {
                return CalculateBOPValue(row);
            }

            return 0;
        }

        internal double CalculateTOPValue(PnPAbstractRow row)
        {
            try
            {

                double posz = (double)row["Position Z"];
                double mp = (double)row["MatchingPipeOd"];
                // For example, Position Z 100 and MatchingPipeOd 20 give TOP 110 and BOP 90. A
                // missing or null column makes the cast throw and the result 0.
                return posz + 0.5 * mp;
            }
            catch
            {
                // Move on. Some components don't have a matching pipe OD.
            }
            return 0;
        }

        internal double CalculateBOPValue(PnPAbstractRow row)
        {
            try
            {
                double posz = (double)row["Position Z"];
                double mp = (double)row["MatchingPipeOd"];
                return posz - 0.5 * mp;
            }
            catch
            {
                // Move on. Some components don't have a matching pipe OD.
            }
            return 0;
        }

        internal object CalculateBendGroupColumnValue(Part part, string colName)
        {
            PnPRow row = part.Row;
            if (row != null)
            {
                return CalculateBendGroupColumnValue(row, colName);
            }

            // A part without a row yields a boxed 0.0 for every column, including columns that
            // would otherwise be DBNull.
            return 0.0;
        }

        internal object CalculateBendGroupColumnValue(PnPAbstractRow row, string colName)
        {
            // Dispatches on the column name, ignoring case through CompareIdentifiers. Sums,
            // weighted centres and extremes are computed over all members. A few columns come from
            // the first member of a given class. Anything else comes from the first member that
            // yields a value.
            if (PnPDatabase.CompareIdentifiers(colName, PartsRepository.CutLengthPropertyName) == 0
                || PnPDatabase.CompareIdentifiers(colName, PartsRepository.Weight) == 0)
            {
                return CalculateBendGroupColumnValueSum(row, colName);
            }
            else if (PnPDatabase.CompareIdentifiers(colName, "COG X") == 0
                || PnPDatabase.CompareIdentifiers(colName, "COG Y") == 0
                || PnPDatabase.CompareIdentifiers(colName, "COG Z") == 0)
            {
                return CalculateBendGroupColumnValueCOG(row, colName);
            }
            else if (PnPDatabase.CompareIdentifiers(colName, PartsRepository.TOPPropertyName) == 0)
            {
                return CalculateBendGroupColumnValueMinMax(row, colName, true);
            }
            else if (PnPDatabase.CompareIdentifiers(colName, PartsRepository.BOPPropertyName) == 0)
            {
                return CalculateBendGroupColumnValueMinMax(row, colName, false);
            }
            else if (PnPDatabase.CompareIdentifiers(colName, "ContentIsoSymbolDefinition") == 0
                || PnPDatabase.CompareIdentifiers(colName, "PathAngle") == 0
                || PnPDatabase.CompareIdentifiers(colName, "CurveRadius") == 0)
            {
                return GetBendGroupColumnValueClassFirst(row, colName, "PipeBend");
            }
            else if (PnPDatabase.CompareIdentifiers(colName, "PartCategory") == 0)
            {
                return GetBendGroupColumnValueClassFirst(row, colName, "Pipe");
            }
            else
            {
                return GetBendGroupColumnValueFirst(row, colName);
            }
        }

        internal double CalculateBendGroupColumnValueSum(PnPAbstractRow row, string colName)
        {
            double sum = 0;
            try
            {
                PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                foreach (int part in rowids)
                {
                    try
                    {
                        PnPRow partrow = Database.GetRow(part);
                        double val = (double)partrow[colName];
                        sum += val;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return sum;
        }

        internal double CalculateBendGroupColumnValueCOG(PnPAbstractRow row, string colName)
        {
            double max = 0;
            double sum = 0;
            try
            {
                PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                foreach (int part in rowids)
                {
                    try
                    {
                        PnPRow partrow = Database.GetRow(part);
                        double val = (double)partrow[colName];
                        double wt = (double)partrow[PartsRepository.Weight];
                        // This is a weight-averaged centre. For example, parts (COG 0, Weight 10)
                        // and (COG 4, Weight 30) give (0*10 + 4*30) / 40 = 3. A part missing
                        // either value throws before anything is added, so it counts in neither
                        // the numerator nor the total weight.
                        max += val * wt;
                        sum += wt;
                    }
                    catch
                    {
                    }
                }
                // The sum is divided only when the weights add up to more than 0. With no readable
                // weights the result stays 0.
                if (sum > 0)
                {
                    max /= sum;
                }
            }
            catch
            {
            }
            return max;
        }

        internal double CalculateBendGroupColumnValueMinMax(PnPAbstractRow row, string colName, bool bMax)
        {
            double max = 0;
            bool firstCompare = true;
            try
            {
                PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                foreach (int part in rowids)
                {
                    try
                    {
                        PnPRow partrow = Database.GetRow(part);
                        double val = (double)partrow[colName];
                        // The first readable value seeds the result, so groups holding only
                        // negative values are handled correctly. An empty group, or one with no
                        // readable value, returns 0. TOP takes the maximum and BOP the minimum.
                        if (firstCompare)
                        {
                            max = val;
                            firstCompare = false;
                        }
                        else if (bMax)
                        {
                            if (val > max)
                            {
                                max = val;
                            }
                        }
                        else
                        {
                            if (val < max)
                            {
                                max = val;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return max;
        }

        internal object GetBendGroupColumnValueClassFirst(PnPAbstractRow row, string colName, string className)
        {
            try
            {
                PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                // Members are scanned in relationship order. A member whose class lookup or column
                // read throws is skipped. When no member matches, DBNull.Value is returned rather
                // than null.
                int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                foreach (int part in rowids)
                {
                    try
                    {
                        PnPRow partrow = Database.GetRow(part);
                        if (GetPartTable(partrow.ClassName).IsKindOf(className))
                        {
                            return partrow[colName];
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return DBNull.Value;
        }

        internal object GetBendGroupColumnValueFirst(PnPAbstractRow row, string colName)
        {
            try
            {
                PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                foreach (int part in rowids)
                {
                    try
                    {
                        PnPRow partrow = Database.GetRow(part);
                        return partrow[colName];
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return DBNull.Value;
        }

        internal void SetBendGroupColumnValue(Part part, string colName, object val)
        {
            PnPRow row = part.Row;
            if (row != null)
            {
                SetBendGroupColumnValue(row, colName, val);
            }
        }

        internal void SetBendGroupColumnValue(PnPAbstractRow row, string colName, object val)
        {
            // Columns computed from the members (sums, weighted centres, extremes), plus
            // PathAngle, CurveRadius and Name, are never pushed down to the member rows. Every
            // other column written on a bend group is copied to its members.
            if (PnPDatabase.CompareIdentifiers(colName, PartsRepository.CutLengthPropertyName) != 0
                && PnPDatabase.CompareIdentifiers(colName, PartsRepository.Weight) != 0
                && PnPDatabase.CompareIdentifiers(colName, "COG X") != 0
                && PnPDatabase.CompareIdentifiers(colName, "COG Y") != 0
                && PnPDatabase.CompareIdentifiers(colName, "COG Z") != 0
                && PnPDatabase.CompareIdentifiers(colName, PartsRepository.TOPPropertyName) != 0
                && PnPDatabase.CompareIdentifiers(colName, PartsRepository.BOPPropertyName) != 0
                && PnPDatabase.CompareIdentifiers(colName, "PathAngle") != 0
                && PnPDatabase.CompareIdentifiers(colName, "CurveRadius") != 0
                && PnPDatabase.CompareIdentifiers(colName, "Name") != 0)
            {
                string className = null;
                // ContentIsoSymbolDefinition is written only to members whose class is a kind of
                // PipeBend, matching how it is read. Any other column is written to every member.
                // A member that fails to update is skipped.
                if (PnPDatabase.CompareIdentifiers(colName, "ContentIsoSymbolDefinition") == 0)
                {
                    className = "PipeBend";
                }

                try
                {
                    PnPRelationshipType rel = Database.RelationshipTypes[PartsRepository.PipeBendGroupRelationship];
                    int[] rowids = rel.FindRelatedRows(new KeyValuePair<string, int>(PartsRepository.PipeBendGroupRole, row.RowId), PartsRepository.PipeBendPartRole);
                    foreach (int part in rowids)
                    {
                        try
                        {
                            PnPRow partrow = Database.GetRow(part);

                            if (className == null || GetPartTable(partrow.ClassName).IsKindOf(className))
                            {
                                partrow[colName] = val;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes the string used to represent the size of a part in the size cache.
        /// </summary>
        /// <param name="partid"></param>
        internal void ClearSizeString(int partid)
        {
            // Call this when a part's ports or diameter change, or the stale string keeps being
            // returned.
            m_sizemap.Remove(partid);
        }

        public string NDToTargetDisplayString(NominalDiameter nd)
        {
            // Undefined units, or a size already in the requested units, show the native value.
            // Otherwise the alternative diameter is shown.
            if (nd.EUnits == this.SizeUnits || this.SizeUnits == Units.Undefined)
            {
                return nd.ToDisplayString(null);
            }
            else
            {
                return nd.GetAlternativeND(null).ToDisplayString(null);
            }
        }

        #endregion Repository helpers

        #region Events

        /// <summary>
        /// Each table is optional, and a table that cannot be found is skipped. Call this once per
        /// database: a second call subscribes every handler again, and each event then runs twice.
        /// </summary>
        internal void AddDatabaseEventHandler()
        {
            if (m_db != null)
            {
                m_db.OperationOccurred += new PnPOperationOccurredEventHandler(databaseOperationOccurred);
                m_db.DatabasePersistActionOccurred += new PnPDatabasePersistActionEventHandler(databasePersistActionOccurred);

                try
                {
                    PnPTable tab = GetPartTable(EngineeringItemsTableName);
                    tab.ExpressionColumnValueRequired += new PnPExpressionColumnEventHandler(tab_ExpressionColumnValueRequired);
                }
                catch 
                {
                }

                try
                {
                    PnPTable tab = GetPartTable(PipeRunComponentTableName);
                    tab.ExpressionColumnValueRequired += new PnPExpressionColumnEventHandler(tab_ExpressionColumnValueRequired);
                }
                catch
                {
                }

                try
                {
                    PnPTable tab = GetPartTable(PipeBendGroupTableName);
                    tab.ExpressionColumnValueRequired += new PnPExpressionColumnEventHandler(tab_ExpressionBendGroupColumnValueRequired);
                    tab.ExpressionColumnValueChanged += new PnPExpressionColumnEventHandler(tab_ExpressionBendGroupColumnValueChanged);
                }
                catch
                {
                }
            }
        }

        internal void RemoveDatabaseEventHandler()
        {
            if (m_db != null)
            {
                // Removal works with new delegate instances because delegates compare equal by
                // target and method.
                m_db.OperationOccurred -= new PnPOperationOccurredEventHandler(databaseOperationOccurred);
                m_db.DatabasePersistActionOccurred -= new PnPDatabasePersistActionEventHandler(databasePersistActionOccurred);

                try
                {
                    PnPTable tab = GetPartTable(EngineeringItemsTableName);
                    tab.ExpressionColumnValueRequired -= new PnPExpressionColumnEventHandler(tab_ExpressionColumnValueRequired);
                }
                catch 
                {
                }

                try
                {
                    PnPTable tab = GetPartTable(PipeRunComponentTableName);
                    tab.ExpressionColumnValueRequired -= new PnPExpressionColumnEventHandler(tab_ExpressionColumnValueRequired);
                }
                catch
                {
                }

                try
                {
                    PnPTable tab = GetPartTable(PipeBendGroupTableName);
                    tab.ExpressionColumnValueRequired -= new PnPExpressionColumnEventHandler(tab_ExpressionBendGroupColumnValueRequired);
                    tab.ExpressionColumnValueChanged -= new PnPExpressionColumnEventHandler(tab_ExpressionBendGroupColumnValueChanged);
                }
                catch
                {
                }
            }
        }

        private void databasePersistActionOccurred(object sender, PnPDatabasePersistActionEventArgs e)
        {
            if (PnPDatabasePersistAction.DatabaseRestoreComplete == e.Action)
            {
                // After a restore, every cached prepared filter is disposed and its field cleared,
                // so it is prepared again on next use.
                ReleasePreparedFilters();
            }
        }

        /// <summary>
        /// Unlike Close, this nulls the single-filter fields so that the lazy creation in the
        /// finders runs again.
        /// </summary>
        private void ReleasePreparedFilters()
        {
            ReleaseNdSelectFilters(m_ndfilters);
            ReleaseNdSelectFilters(m_pffilters);
            ReleaseNdSelectFilters(m_pfndfilters);
            ReleaseNdSelectFilters(m_pfidfilters);
            ReleaseNdSelectFilters(m_pfidndfilters);

            if (m_findport != null)
            {
                m_findport.Dispose();
                m_findport = null;
            }

            if (m_vamapfilter != null)
            {
                m_vamapfilter.Dispose();
                m_vamapfilter = null;
            }

            if (m_eiguidfilters != null)
            {
                m_eiguidfilters.Dispose();
                m_eiguidfilters = null;
            }
        }

        private void ReleaseNdSelectFilters(Dictionary<string, PnPSelectFilter> ndfilters)
        {
            // The dictionary is cleared so that the next query prepares a new filter.
            foreach (KeyValuePair<string, PnPSelectFilter> pair in ndfilters)
            {
                pair.Value.Dispose();
            }
            ndfilters.Clear();
        }

        /// <summary>
        /// Handler called by PnPTable when a virtual (or static) expression value is required.
        /// </summary>
        /// <param name="sender">The table object</param>
        /// <param name="e">Appropriate arguments.</param>
        private void tab_ExpressionColumnValueRequired(object sender, PnPExpressionColumnEventArgs e)
        {
            // Only Size, TOP and BOP are computed here. Other columns leave e.Value untouched.
            if (PnPDatabase.CompareIdentifiers(e.Column.Name, PartsRepository.SizePropertyName) == 0)
            {
                e.Value = MakeSizeString(e.Row.RowId);
            }
            else if (PnPDatabase.CompareIdentifiers(e.Column.Name, PartsRepository.TOPPropertyName) == 0)
            {
                e.Value = CalculateTOPValue(e.Row);
            }
            else if (PnPDatabase.CompareIdentifiers(e.Column.Name, PartsRepository.BOPPropertyName) == 0)
            {
                e.Value = CalculateBOPValue(e.Row);
            }
        }

        /// <summary>
        /// Handler called by PnPTable when a virtual (or static) expression value is required.
        /// </summary>
        /// <param name="sender">The table object</param>
        /// <param name="e">Appropriate arguments.</param>
        public void tab_ExpressionBendGroupColumnValueRequired(object sender, PnPExpressionColumnEventArgs e)
        {
            e.Value = CalculateBendGroupColumnValue(e.Row, e.Column.Name);
        }

        /// <summary>
        /// Handler called by PnPTable when a virtual (or static) expression value has changed.
        /// </summary>
        /// <param name="sender">The table object</param>
        /// <param name="e">Appropriate arguments.</param>
        public void tab_ExpressionBendGroupColumnValueChanged(object sender, PnPExpressionColumnEventArgs e)
        {
            SetBendGroupColumnValue(e.Row, e.Column.Name, e.Value);
        }

        #endregion

        #region API Events
        /// <summary>
        /// An event to indicate that an action on the Repository occurred.
        /// </summary>
        public event RepositoryOperationOccurredEventHandler OperationOccurred
        {
            add { m_operationOccurred += value; }
            remove { m_operationOccurred -= value; }
        }
        #endregion API Events

        #region Event Propogation
        private void databaseOperationOccurred(object sender, PnPOperationOccurredEventArgs e)
        {
            // Returns before serializing when nobody listens or firing is disabled, so no buffer
            // is built for nothing.
            if (!IsFiringEvents)
                return;
            if (m_operationOccurred == null)
                return;
            MemoryStream ms = new MemoryStream(256);
            RepositoryOperationSerializer os = new RepositoryOperationSerializer((short)OpCodes.OperationOccurred, e.Buffer);
            m_formatter.Serialize(ms, os);
            // GetBuffer hands over the stream's whole underlying array, which can be longer than
            // the serialized data. Readers take one object graph from its start.
            FireOperationOccurred(
                new RepositoryOperationOccurredEventArgs((int)RepositoryOpCodes.DatabaseOperationPassthrough,
                ms.GetBuffer(), e));
        }

        /// <summary>
        /// Reverts the state of the repository.
        /// </summary>
        public virtual RepositoryOperationOccurredEventArgs RevertOperation(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            // The buffer must hold a RepositoryOperationSerializer written by this formatter, as
            // produced in databaseOperationOccurred. Anything else throws on the cast or during
            // deserialization.
            RepositoryOperationSerializer os = (RepositoryOperationSerializer)m_formatter.Deserialize(ms);
            RepositoryOperationOccurredEventArgs args =
                new RepositoryOperationOccurredEventArgs(
                        os.OperationCode,
                        buffer,
                        null  // we don't expect this to be used, and we can't reconstruct it at this point
                    );
            return args;
        }

        internal void FireOperationOccurred(RepositoryOperationOccurredEventArgs args)
        {
            if (IsFiringEvents)
            {
                // IsFiringEvents has just checked that m_operationOccurred is not null.
                m_operationOccurred(this, args);
            }
        }

        internal bool IsFiringEvents
        {
            get
            {
                return ((m_operationOccurred != null) && EnableEventFiring == true);
            }
        }

        /// <summary>
        /// Turns event propagation off without unsubscribing listeners.
        /// </summary>
        internal bool EnableEventFiring { get { return m_enableEvents; } set { m_enableEvents = value; } }

        #endregion Event Propogation


        #endregion Internal Area
    }
}
