/*
 * Keeps a database of rows whose class tables derive from a root table, on top of a storage
 * engine, with undo. Create and Open build or read the catalog tables into Meta, and the table and
 * relationship collections are rebuilt from Meta; catalog changes go back through SaveMeta. Rows
 * are read by id into the m_rows cache, and every change goes through Apply. Apply rewrites the
 * row in each table of its class chain inside one transaction, records the row's prior image in
 * every open edit level and publishes a serialized undo buffer. AcceptChanges, RejectChanges and
 * the BeginEdits/EndEdits/CancelEdits stack work on those levels, and Close rejects what level 0
 * still holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>
    /// Carries the undo buffer that Apply serializes for a single row change.
    /// </summary>
    public class PnPOperationOccurredEventArgs : EventArgs
    {
        public PnPOperationOccurredEventArgs(byte[] buffer) { Buffer = buffer; }
        /// <summary>What PnPDatabase.RevertOperation takes to undo the operation.</summary>
        public byte[] Buffer { get; private set; }
    }

    public delegate void PnPOperationOccurredEventHandler(object sender, PnPOperationOccurredEventArgs e);

    /// <summary>
    /// DatabaseAcceptComplete follows AcceptChanges() without arguments; DatabaseRestoreComplete
    /// follows RejectChanges.
    /// </summary>
    public enum PnPDatabasePersistAction { DatabaseAcceptComplete, DatabaseRestoreComplete }

    public class PnPDatabasePersistActionEventArgs : EventArgs
    {
        public PnPDatabasePersistActionEventArgs(PnPDatabasePersistAction action) { Action = action; }
        public PnPDatabasePersistAction Action { get; private set; }
    }

    public delegate void PnPDatabasePersistActionEventHandler(object sender, PnPDatabasePersistActionEventArgs e);

    /// <summary>
    /// A database of typed tables deriving from PnPBase, kept through a PnPDbEngine. Every change of
    /// a row is written through at once; the state each changed row had at the last AcceptChanges
    /// (and at each BeginEdits) is kept, so RejectChanges / CancelEdits write it back. Closing
    /// the database rejects what was not accepted.
    /// </summary>
    public class PnPDatabase : IDisposable
    {
        public const string PnPBase = "PnPBase";
        public const string PnPID = "PnPID";
        public const string PnPClassName = "PnPClassName";
        public const string DisplayNameAttribute = "DISPLAYNAME";
        public const int MaxStringValueLength = 255;
        public const string SQLiteEngineClass = "Autodesk.ZenlaTro.DataObjects.DbEngine.PnPSQLiteEngine, Autodesk.ZenlaTro.DataObjects.DbEngine";

        // The layer's own catalog tables.
        internal const string MetaTables = "PnPMetaTables", MetaColumns = "PnPMetaColumns", MetaAttributes = "PnPMetaColumnAttributes", MetaRelationships = "PnPMetaRelationshipTypes";

        /// <summary>
        /// Set to null by Close, which makes a second Close do nothing.
        /// </summary>
        internal PnPDbEngine Engine;
        /// <summary>
        /// In-memory copy of the four catalog tables; rows added here reach the file only through
        /// SaveMeta.
        /// </summary>
        internal DataSet Meta;
        /// <summary>
        /// Cache of loaded rows by PnPID, filled by GetRows, Cache and Apply; ReleaseRows keeps
        /// entries that any edit level still holds an image for.
        /// </summary>
        private readonly Dictionary<int, PnPRow> m_rows = new Dictionary<int, PnPRow>();
        /// <summary>
        /// Stack of edit levels, each mapping a row id to the image the row had when the level
        /// first saw it change, with null meaning the row did not exist. Level 0 is never removed
        /// and spans everything since the last AcceptChanges; BeginEdits pushes more.
        /// </summary>
        private readonly List<Dictionary<int, RowImage>> m_levels = new List<Dictionary<int, RowImage>> { new Dictionary<int, RowImage>() };
        /// <summary>
        /// Temporary copy made by Open(fname, stream); Close deletes it.
        /// </summary>
        private string m_tempFile;
        /// <summary>
        /// True while Restore writes images back, so Apply neither records them as new changes nor
        /// raises OperationOccurred.
        /// </summary>
        private bool m_restoring;

        public PnPTableCollection Tables { get; } = new PnPTableCollection();
        public Dictionary<string, PnPRelationshipType> RelationshipTypes { get; } = new Dictionary<string, PnPRelationshipType>(StringComparer.OrdinalIgnoreCase);

        /// <summary>When set, ReleaseRows keeps rows in the cache.</summary>
        public bool CacheAlways { get; set; }

        public event PnPOperationOccurredEventHandler OperationOccurred;
        public event PnPDatabasePersistActionEventHandler DatabasePersistActionOccurred;

        private PnPDatabase() { }

        /// <summary>
        /// Ordinal and case-insensitive, like the dictionaries of this layer: "pnpid" against
        /// "PnPID" gives 0.
        /// </summary>
        public static int CompareIdentifiers(string a, string b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>A value as filter text: 'text' (quotes doubled), invariant numbers, {guid}, true/false, null.</summary>
        public static string ToSQLLiteral(object value) => ToSQLLiteral(value, false);

        /// <summary>
        /// With sql set, the text is for the engine rather than a filter: booleans become 1/0 and a
        /// Guid becomes a hex blob literal of its ToByteArray bytes. Enum and Guid are tested
        /// before IFormattable, which both implement, so an enum renders as its integer and not its
        /// name. For example 1.5 gives 1.5 under any culture, "it's" gives 'it''s', and an object
        /// that reaches default is quoted through its ToString.
        /// </summary>
        internal static string ToSQLLiteral(object value, bool sql)
        {
            switch (value)
            {
                case null: return "null";
                case DBNull _: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return sql ? (b ? "1" : "0") : (b ? "true" : "false");
                case Guid g: return sql ? "X'" + BitConverter.ToString(g.ToByteArray()).Replace("-", "") + "'" : g.ToString("B");
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return ToSQLLiteral(value.ToString(), sql);
            }
        }

        /// <summary>Creates a new database file with its root table PnPBase.</summary>
        public static PnPDatabase Create(PnPDatabaseLink link)
        {
            // The engine type comes from link.DatabaseEngine; a failed CreateDatabase reports the
            // file name before anything is connected.
            PnPDbEngine engine = link.CreateEngine();
            if (!engine.CreateDatabase(link))
                throw PnPException.Create(PnPCompletionStatus.DatabaseOpenFailed, engine.DatabaseFileName(link));
            engine.Connect(link, PnPConnectionMode.ReadWrite);
            PnPDatabase db = new PnPDatabase { Engine = engine, Meta = NewMeta() };
            // The catalog tables must exist before CreateTable, which writes rows into them.
            foreach (DataTable t in db.Meta.Tables) engine.CreateTable(t);
            // PnPBase gets no base, so it is the table that receives the PnPID and PnPClassName
            // columns.
            db.CreateTable(PnPBase, null);
            return db;
        }

        public static PnPDatabase Open(string fname)
        {
            PnPDatabaseLink link = new PnPDatabaseLink();
            // PnPDatabaseLink matches this key ignoring case; the engine class stays the default.
            link.Add("Data Source", fname);
            return Open(link);
        }

        public static PnPDatabase Open(PnPDatabaseLink link)
        {
            PnPDbEngine engine = link.CreateEngine();
            engine.Connect(link, PnPConnectionMode.ReadWrite);
            PnPDatabase db = new PnPDatabase { Engine = engine };
            // A file that lacks any catalog table fails here; the engine is disposed so its
            // connection is not left open, and the error is rethrown.
            try
            {
                db.LoadMeta();
            }
            catch
            {
                engine.Dispose();
                throw;
            }
            return db;
        }

        /// <summary>Opens a database held in a stream (a package part), through a temporary copy.</summary>
        public static PnPDatabase Open(string fname, Stream stream)
        {
            // A random name keeps copies apart, and fname's extension is kept.
            string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(fname));
            using (FileStream fs = File.Create(tmp)) stream.CopyTo(fs);
            PnPDatabase db = Open(tmp);
            // Recorded only after Open succeeds, so Close deletes the copy.
            db.m_tempFile = tmp;
            return db;
        }

        /// <summary>Copies the database file of source to the file of link and opens the copy.</summary>
        public static PnPDatabase CreateCopy(PnPDatabaseLink link, PnPDatabase source)
        {
            string target = link.CreateEngine().DatabaseFileName(link);
            // Overwrites an existing target file; the engine of link decides the target path.
            File.Copy(source.Engine.DbName, target, true);
            return Open(link);
        }

        /// <summary>
        /// Builds the empty catalog schema. The first nkeys columns of each table form its primary
        /// key, so MetaTables is unique by table name, MetaColumns by table and column,
        /// MetaColumnAttributes by table, column and attribute, and MetaRelationshipTypes by name.
        /// </summary>
        private static DataSet NewMeta()
        {
            DataSet ds = new DataSet();
            MetaTable(ds, MetaTables, 1, "TableName", "BaseTable");
            MetaTable(ds, MetaColumns, 2, "TableName", "ColumnName", "DataType", "Length", "IsExpression");
            MetaTable(ds, MetaAttributes, 3, "TableName", "ColumnName", "AttrName", "AttrValue");
            MetaTable(ds, MetaRelationships, 1, "Name", "Role1", "Table1", "Role2", "Table2");
            return ds;
        }

        private static void MetaTable(DataSet ds, string name, int nkeys, params string[] cols)
        {
            DataTable t = ds.Tables.Add(name);
            foreach (string c in cols)
            {
                // Length is int and IsExpression is bool; every other catalog column is a string
                // capped at 255, except AttrValue at 4000.
                DataColumn dc = t.Columns.Add(c, c == "Length" ? typeof(int) : c == "IsExpression" ? typeof(bool) : typeof(string));
                if (dc.DataType == typeof(string)) dc.MaxLength = c == "AttrValue" ? 4000 : 255;
            }
            t.PrimaryKey = t.Columns.Cast<DataColumn>().Take(nkeys).ToArray();
        }

        /// <summary>
        /// Replaces Meta with the stored catalog and rebuilds Tables and RelationshipTypes from it.
        /// Tables are added before columns because each column row is attached through
        /// Tables[TableName]; a DataType that Type.GetType cannot resolve throws.
        /// </summary>
        private void LoadMeta()
        {
            Meta = NewMeta();
            foreach (DataTable t in Meta.Tables)
            {
                if (!Engine.TableExists(t.TableName))
                    throw PnPException.Create(PnPCompletionStatus.DatabaseFileCorrupt, Engine.DbName);
                using (IDataReader r = Engine.GetReader(t.TableName, null, null, null, null, false, null))
                    t.Load(r);
            }
            Tables.Clear();
            RelationshipTypes.Clear();
            DataTable tabs = Meta.Tables[MetaTables];
            foreach (DataRow r in tabs.Rows) Tables.Add(new PnPTable(this, (string)r["TableName"], r["BaseTable"] as string));
            foreach (DataRow r in Meta.Tables[MetaColumns].Rows)
            {
                PnPColumn c = new PnPColumn((string)r["ColumnName"], Type.GetType((string)r["DataType"], true), (int)r["Length"]) { IsExpression = (bool)r["IsExpression"] };
                Tables[(string)r["TableName"]].Columns.Attach(c);
            }
            foreach (DataRow r in Meta.Tables[MetaRelationships].Rows)
                RelationshipTypes.Add((string)r["Name"], new PnPRelationshipType(this, (string)r["Name"], (string)r["Role1"], (string)r["Role2"]));
        }

        /// <summary>Writes the changed rows of a catalog table.</summary>
        internal void SaveMeta(string name)
        {
            DataTable t = Meta.Tables[name];
            InTransaction(() => Engine.UpdateTable(t));
            // Reached only when the write succeeded. Marking the rows unchanged keeps the next
            // SaveMeta from writing them again, while a failure leaves them pending.
            t.AcceptChanges();
        }

        /// <summary>Creates a table deriving from baseName (PnPBase when null; none for PnPBase itself).</summary>
        public PnPTable CreateTable(string name, string baseName)
        {
            // Only PnPBase may lack a base, so any other table given no base name derives from
            // PnPBase.
            if (name != PnPBase && baseName == null) baseName = PnPBase;
            PnPTable bt = baseName == null ? null : Tables[baseName];
            PnPTable t = new PnPTable(this, name, baseName);
            // Only a table without a base table gets the id and class name columns directly.
            if (bt == null)
            {
                t.Columns.Attach(new PnPColumn(PnPID, typeof(int), 0));
                t.Columns.Attach(new PnPColumn(PnPClassName, typeof(string), 128));
            }
            // The physical table is created before the table is registered, so a failing engine
            // call leaves Tables and the catalog untouched.
            InTransaction(() => Engine.CreateTable(t.MakeDataTable(), bt?.MakeDataTable()));
            Tables.Add(t);
            Meta.Tables[MetaTables].Rows.Add(name, baseName);
            SaveMeta(MetaTables);
            foreach (PnPColumn c in t.Columns) t.Columns.SaveColumn(c);
            return t;
        }

        /// <summary>Creates a relationship type: a table of its own whose rows join a row of table1 (role1) to one of table2 (role2).</summary>
        public PnPRelationshipType CreateRelationshipType(string name, string role1, string table1, string role2, string table2)
        {
            // The relationship table derives from PnPBase, so each relationship row also has its
            // own PnPID; the two role columns are ints.
            PnPTable t = CreateTable(name, PnPBase);
            t.Columns.Add(new PnPColumn(role1, typeof(int), 0));
            t.Columns.Add(new PnPColumn(role2, typeof(int), 0));
            Meta.Tables[MetaRelationships].Rows.Add(name, role1, table1, role2, table2);
            SaveMeta(MetaRelationships);
            PnPRelationshipType rt = new PnPRelationshipType(this, name, role1, role2);
            // RelationshipTypes compares names ignoring case, and Add throws on a name already
            // present.
            RelationshipTypes.Add(name, rt);
            return rt;
        }

        /// <summary>
        /// Runs a inside one transaction, joining one the engine already has. Only the call that
        /// started the transaction commits or rolls it back, so nested calls from Apply, SaveMeta
        /// and CreateTable commit together at the outermost call.
        /// </summary>
        internal void InTransaction(Action a)
        {
            bool own = Engine.Transaction == null;
            if (own) Engine.StartTransaction();
            try
            {
                a();
                if (own) Engine.CommitTransaction();
            }
            catch
            {
                // CommitTransaction clears Transaction before committing, so a failing commit is
                // not followed by a rollback of a transaction that is already gone.
                if (own && Engine.Transaction != null) Engine.RollbackTransaction();
                throw;
            }
        }

        #region Rows

        /// <summary>
        /// Null when no row has that id.
        /// </summary>
        public PnPRow GetRow(int rowid) => GetRows(new[] { rowid }).FirstOrDefault();

        /// <summary>The rows of the given ids (missing ones left out), in the order of the ids.</summary>
        internal PnPRow[] GetRows(IEnumerable<int> ids)
        {
            // Ids that are not cached are looked up in two steps: PnPBase gives each id its class
            // name, then one view read per class loads the full rows. Only fields matching a
            // column of the class are kept, converted by ToColumnType. For ids [5, 3, 5, 9] with 9
            // absent, the result is [row 5, row 3, row 5].
            List<int> all = ids.ToList();
            // Distinct, so a repeated id is read only once.
            List<int> missing = all.Where(i => !m_rows.ContainsKey(i)).Distinct().ToList();
            if (missing.Count > 0)
            {
                Dictionary<string, PnPRowIdArray> byClass = new Dictionary<string, PnPRowIdArray>(StringComparer.OrdinalIgnoreCase);
                StringCollection sel = new StringCollection { PnPID, PnPClassName };
                using (IDataReader r = Engine.GetReader(PnPBase, PnPID, new PnPRowIdArray(missing), null, sel, false, null))
                    while (r != null && r.Read())
                    {
                        // Class names group ignoring case, as Tables lookups do.
                        string cls = Convert.ToString(r[1]);
                        if (!byClass.TryGetValue(cls, out PnPRowIdArray a)) byClass[cls] = a = new PnPRowIdArray();
                        a.AddLast(Convert.ToInt32(r[0]));
                    }
                foreach (KeyValuePair<string, PnPRowIdArray> kv in byClass)
                {
                    PnPTable t = Tables[kv.Key];
                    using (IDataReader r = Engine.GetViewReader(kv.Key, PnPID, kv.Value, null, null, false, null))
                        while (r != null && r.Read())
                        {
                            PnPRow row = new PnPRow(t);
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                PnPColumn c = t.AllColumns.Find(r.GetName(i));
                                if (c != null) row.m_values[c.Name] = c.ToColumnType(r.GetValue(i));
                            }
                            // Relies on the view returning a PnPID column.
                            row.RowId = (int)row.m_values[PnPID];
                            row.m_attached = true;
                            m_rows[row.RowId] = row;
                        }
                }
            }
            return all.Where(m_rows.ContainsKey).Select(i => m_rows[i]).ToArray();
        }

        /// <summary>
        /// With CacheAlways set nothing is removed; otherwise a row leaves the cache unless some
        /// edit level holds an image for it.
        /// </summary>
        public void ReleaseRows(PnPRowIdArray rowids)
        {
            if (CacheAlways) return;
            foreach (int id in rowids)
                if (!m_levels.Any(l => l.ContainsKey(id))) m_rows.Remove(id);
        }

        internal void Cache(PnPRow row) => m_rows[row.RowId] = row;

        /// <summary>Brings row id to image (null = no row), records the change and fires OperationOccurred.</summary>
        internal void Apply(int id, PnPTable table, RowImage image, PnPRow row = null)
        {
            // The write replaces the row in every table of its class chain: existing records are
            // deleted by id, then one fresh record per table is inserted with the image's values,
            // and columns the image lacks get DBNull. A null image only deletes, and a missing row
            // with a null image does nothing.
            if (row == null) m_rows.TryGetValue(id, out row);
            if (row == null) row = GetRow(id);
            if (row == null && image == null) return;
            // A row that is not attached counts as absent, so undoing this change deletes the row.
            RowImage before = row == null || !row.m_attached ? null : new RowImage(row);
            // The class is the cached row's, else the given table, else the image's class name.
            PnPTable cls = row?.Table ?? table ?? Tables[image.ClassName];
            InTransaction(() =>
            {
                if (before != null)
                    foreach (PnPTable t in cls.Chain) Engine.DeleteRows(t.Name, PnPID, new PnPRowIdArray(new[] { id }));
                if (image != null)
                    foreach (PnPTable t in cls.Chain)
                    {
                        DataTable dt = t.MakeDataTable();
                        DataRow dr = dt.NewRow();
                        foreach (DataColumn dc in dt.Columns)
                            dr[dc] = image.Values.TryGetValue(dc.ColumnName, out object v) ? v : DBNull.Value;
                        dt.Rows.Add(dr);
                        Engine.UpdateTable(dt);
                    }
            });
            if (image == null)
            {
                m_rows.Remove(id);
                if (row != null) row.m_attached = false;
            }
            else
            {
                if (row == null) row = new PnPRow(cls) { RowId = id };
                // A new dictionary, so the row never shares the image's dictionary, which may
                // still sit in an edit level.
                row.m_values = new Dictionary<string, object>(image.Values, StringComparer.OrdinalIgnoreCase);
                row.m_attached = true;
                m_rows[id] = row;
            }
            // Restores are neither recorded nor published.
            if (m_restoring) return;
            foreach (Dictionary<int, RowImage> l in m_levels)
                if (!l.ContainsKey(id)) l[id] = before;
            if (OperationOccurred != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The buffer holds the id, class name and values of the prior image. An
                    // inserted row gives [id, null, null], which RevertOperation turns into a
                    // delete.
                    new BinaryFormatter().Serialize(ms, new object[] { id, before?.ClassName, before?.Values.ToArray() });
                    OperationOccurred(this, new PnPOperationOccurredEventArgs(ms.ToArray()));
                }
            }
        }

        /// <summary>Undoes the operation a buffer of OperationOccurred describes.</summary>
        public void RevertOperation(byte[] buffer)
        {
            // Goes through Apply with m_restoring unset, so the revert is itself recorded in the
            // edit levels and published as a new operation.
            object[] op;
            using (MemoryStream ms = new MemoryStream(buffer)) op = (object[])new BinaryFormatter().Deserialize(ms);
            RowImage img = op[1] == null ? null : new RowImage((string)op[1], ((KeyValuePair<string, object>[])op[2]).ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase));
            Apply((int)op[0], null, img);
        }

        #endregion

        #region Change tracking

        /// <summary>
        /// Forgets every recorded image; the rows are already written to the file.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (Dictionary<int, RowImage> l in m_levels) l.Clear();
            DatabasePersistActionOccurred?.Invoke(this, new PnPDatabasePersistActionEventArgs(PnPDatabasePersistAction.DatabaseAcceptComplete));
        }

        /// <summary>Accepts the changes of the given rows only.</summary>
        public void AcceptChanges(PnPRowIdArray rowids)
        {
            // Removes these ids from every level, so neither RejectChanges nor CancelEdits will
            // touch them.
            foreach (Dictionary<int, RowImage> l in m_levels)
                foreach (int id in rowids) l.Remove(id);
        }

        /// <summary>
        /// Apply records into every level, so level 0 holds the earliest image of each row changed
        /// since AcceptChanges, and restoring it alone undoes all levels.
        /// </summary>
        public void RejectChanges()
        {
            Restore(m_levels[0]);
            foreach (Dictionary<int, RowImage> l in m_levels) l.Clear();
            DatabasePersistActionOccurred?.Invoke(this, new PnPDatabasePersistActionEventArgs(PnPDatabasePersistAction.DatabaseRestoreComplete));
        }

        /// <summary>
        /// Every recorded change also lands in level 0, so its count tells whether anything is
        /// unaccepted.
        /// </summary>
        private bool HasChanges => m_levels[0].Count > 0;

        public void BeginEdits() => m_levels.Add(new Dictionary<int, RowImage>());

        /// <summary>
        /// Drops the top level without restoring, and its changes stay recorded in the levels
        /// below; level 0 is never removed.
        /// </summary>
        public void EndEdits()
        {
            if (m_levels.Count > 1) m_levels.RemoveAt(m_levels.Count - 1);
        }

        public void CancelEdits()
        {
            // Without an open BeginEdits there is nothing to cancel.
            if (m_levels.Count < 2) return;
            Dictionary<int, RowImage> top = m_levels[m_levels.Count - 1];
            m_levels.RemoveAt(m_levels.Count - 1);
            // The level is popped before restoring, and Restore records nothing, so the lower
            // levels keep their older images.
            Restore(top);
        }

        private void Restore(Dictionary<int, RowImage> images)
        {
            m_restoring = true;
            try
            {
                // Works on a snapshot of the images.
                foreach (KeyValuePair<int, RowImage> kv in images.ToList())
                    Apply(kv.Key, null, kv.Value);
            }
            finally
            {
                m_restoring = false;
            }
        }

        #endregion

        public void Close()
        {
            if (Engine == null) return;
            // Unaccepted changes are written back before the engine is released.
            if (HasChanges) RejectChanges();
            Engine.Dispose();
            Engine = null;
            m_rows.Clear();
            // Only a database opened from a stream has a temporary file.
            if (m_tempFile != null) File.Delete(m_tempFile);
            m_tempFile = null;
        }

        public void Dispose() => Close();
    }

    /// <summary>The stored values of a row at one moment.</summary>
    internal class RowImage
    {
        /// <summary>
        /// A null RowImage stands for no row; an image taken from a row gets its own
        /// case-insensitive dictionary.
        /// </summary>
        public RowImage(string cls, Dictionary<string, object> values) { ClassName = cls; Values = values; }
        public RowImage(PnPRow row) : this(row.ClassName, new Dictionary<string, object>(row.m_values, StringComparer.OrdinalIgnoreCase)) { }
        public string ClassName;
        public Dictionary<string, object> Values;
    }
}
