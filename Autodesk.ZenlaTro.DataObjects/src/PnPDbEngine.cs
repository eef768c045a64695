/*
 * Defines the storage layer that PnPDatabase writes through. PnPDatabaseLink names the engine
 * class and connection parameters and creates the engine by reflection. PnPDbEngine leaves the
 * database-specific work abstract but itself holds the connection, the current transaction, a
 * per-table-name cache of data adapters used by UpdateTable and a cache of counters, and
 * Disconnect releases them all. PnPException reports failures with a status code, and
 * PnPDbSelectCommand and PnPCounter are bases for the engine's select commands and per-column
 * value generators.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.DataObjects
{
    public enum PnPConnectionMode { ReadOnly, ReadWrite }

    public enum PnPCompletionStatus { NoDatabaseFileName, AlreadyConnected, DatabaseOpenFailed, NotSupportedDataType, DatabaseFileCorrupt, DatabaseError, TableNotFound, ColumnNotFound, DuplicateName }

    [Serializable]
    public class PnPException : Exception
    {
        public PnPCompletionStatus Status { get; private set; }

        protected PnPException(PnPCompletionStatus status, string message, Exception inner, StringDictionary sysinfo) : base(message, inner)
        {
            Status = status;
        }

        protected PnPException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static PnPException Create(PnPCompletionStatus status) => Create(status, null, null);

        /// <summary>
        /// The message is the status name, then each sysinfo pair as key=value, then the inner
        /// message after a colon.
        /// </summary>
        public static PnPException Create(PnPCompletionStatus status, Exception inner, StringDictionary sysinfo)
        {
            string msg = status.ToString();
            if (sysinfo != null)
                foreach (string k in sysinfo.Keys) msg += " " + k + "=" + sysinfo[k];
            if (inner != null) msg += ": " + inner.Message;
            return new PnPException(status, msg, inner, sysinfo);
        }

        /// <summary>
        /// StringDictionary stores keys in lowercase, so Create(TableNotFound, "Pipe") gives the
        /// message "TableNotFound name=Pipe".
        /// </summary>
        public static PnPException Create(PnPCompletionStatus status, string name)
        {
            StringDictionary sd = new StringDictionary();
            sd.Add("Name", name);
            return Create(status, null, sd);
        }
    }

    /// <summary>Names of the extended properties a DataColumn carries for the engine.</summary>
    public static class PnPInformationSchema
    {
        public static class PROPERTIES_TABLE
        {
            public const string ISCOUNTER = "ISCOUNTER";
        }
    }

    public static class PnPHelpers
    {
        /// <summary>Finds a file in the given folder, else beside the application, else null.</summary>
        public static string FindFile(string name, string dir)
        {
            // Candidates in order are dir, the application base folder and the folder of this
            // assembly. Null or empty entries are skipped, and the first existing path wins.
            foreach (string d in new[] { dir, AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(typeof(PnPHelpers).Assembly.Location) })
            {
                if (string.IsNullOrEmpty(d)) continue;
                string p = Path.Combine(d, name);
                if (File.Exists(p)) return p;
            }
            return null;
        }

        public static bool GetBoolXProperty(DataColumn col, string name, bool defval)
        {
            object v = col.ExtendedProperties[name];
            // A missing property gives defval; a present one goes through Convert.ToBoolean, so
            // "true" or 1 work and unparsable text throws.
            return v == null ? defval : Convert.ToBoolean(v);
        }
    }

    /// <summary>Parameters of a database connection ("Data Source" = file) and the engine class to use.</summary>
    public class PnPDatabaseLink : Dictionary<string, object>
    {
        /// <summary>
        /// Keys compare ignoring case, so "data source" finds "Data Source".
        /// </summary>
        public PnPDatabaseLink() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// An assembly-qualified type name that CreateEngine resolves.
        /// </summary>
        public string DatabaseEngine { get; set; } = PnPDatabase.SQLiteEngineClass;

        internal PnPDbEngine CreateEngine()
        {
            // Throws if the type cannot be loaded. The type needs a public parameterless
            // constructor and must derive from PnPDbEngine, or the cast fails.
            Type t = Type.GetType(DatabaseEngine, true);
            return (PnPDbEngine)Activator.CreateInstance(t);
        }
    }

    public class PnPSortItem
    {
        public PnPSortItem(string column, System.ComponentModel.ListSortDirection direction)
        {
            SortColumn = column;
            SortDirection = direction;
        }

        public string SortColumn { get; private set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; private set; }
    }

    /// <summary>Turns a filter tree into SQL; a null result asks for the node's default rendering.</summary>
    public class PnPSQLFormatter
    {
        /// <summary>
        /// The base class renders nothing, so every node takes its default rendering.
        /// </summary>
        public virtual string ToSQLString(PnPQryNode node) => null;
    }

    /// <summary>Storage engine: the database specific part a PnPDatabase keeps its data through.</summary>
    public abstract class PnPDbEngine : IDisposable
    {
        /// <summary>
        /// Adapters built by CreatePnPGenericAdapter, keyed by table name ignoring case; they live
        /// until InvalidateTableAdapter, InvalidateRowReaders or Disconnect removes them.
        /// </summary>
        private readonly Dictionary<string, DbDataAdapter> m_adapters = new Dictionary<string, DbDataAdapter>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Prepared counters, keyed by PnPCounter.CounterName.
        /// </summary>
        private readonly Dictionary<string, PnPCounter> m_counters = new Dictionary<string, PnPCounter>(StringComparer.OrdinalIgnoreCase);

        public string DbName { get; protected set; }
        public PnPConnectionMode Mode { get; protected set; }
        public DbConnection Connection { get; protected set; }
        /// <summary>
        /// Non-null while a transaction is open; PnPDatabase.InTransaction tests it to decide
        /// whether to open its own.
        /// </summary>
        public DbTransaction Transaction { get; protected set; }
        public bool IsConnected => Connection != null;
        public bool SurpressDDLConstraints { get; set; }

        public event EventHandler<RowUpdatedEventArgs> RowUpdated;

        public abstract bool CreateDatabase(Dictionary<string, object> dbparams);
        public abstract void DropDatabase();
        public abstract string DatabaseFileName(Dictionary<string, object> @params);
        public abstract void Connect(Dictionary<string, object> dbparams, PnPConnectionMode mode);
        public abstract void Connect(Dictionary<string, object> dbparams);
        public abstract bool IsLocalDatabase { get; }
        public abstract bool IsServerDbms { get; }
        public abstract PnPDbSelectCommand CreateSelectCommand(string tabname, string condition, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy);
        public abstract IDataReader GetReader(string tabname, string pkname, LinkedList<int> rowids, PnPSelectFilter filter, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy);
        public abstract bool TableHasRows(string tabname);
        public abstract IDataReader GetViewReader(string tabname, string pkname, LinkedList<int> rowids, PnPSelectFilter filter, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy);
        public abstract void DeleteRows(string tabname, string pkname, LinkedList<int> rowids);
        public abstract void CreateTable(DataTable tab);
        public abstract void CreateTable(DataTable tab, DataTable basetable);
        public abstract void DropTable(string tabname);
        public abstract void CreateIndex(string inxname, string tabname, StringCollection cols);
        public abstract void DropIndex(string tabname, string idxname);
        public abstract void CompactDatabase(LinkedList<KeyValuePair<string, string>> counters);
        public abstract void BackupDatabase();
        public abstract bool TableExists(string tabname);
        public abstract bool IndexExists(string idxname, string tabname);
        public abstract PnPSQLFormatter FilterFormatter { get; }
        public abstract DbCommand CreateCommand(string commandText);
        public abstract void CreateViewDefinition(DataTable tab, DataTable basetab);
        public abstract void DropViewDefinition(DataTable tab, DataTable basetable);
        public abstract string ToIdentifier(string colname);
        public abstract string MakeViewName(string tabName);
        public abstract string MakeParameterName(string colname);
        public abstract string TypeToSQLString(DataColumn col);
        public abstract DbParameter MakeParameter(string name, Type type, int len);
        public abstract void AlterTable(string tabname, string colname);
        public abstract void AlterTable(string tabname, DataColumn col);
        public abstract bool ColumnExists(string tabname, string colname);
        public abstract bool UpdateSelect { get; }
        public abstract void CheckEngine();
        protected abstract DbDataAdapter CreatePnPGenericAdapter(DataTable tab);
        protected abstract PnPCounter CreatePnPCounter(string tabname, string colname);

        /// <summary>
        /// Defaults to serializable isolation.
        /// </summary>
        public virtual void StartTransaction() => StartTransaction(IsolationLevel.Serializable);

        public virtual void StartTransaction(IsolationLevel isolationLevel)
        {
            Transaction = Connection.BeginTransaction(isolationLevel);
        }

        /// <summary>
        /// Transaction is cleared before Commit, so even a failing commit leaves the engine without
        /// a current transaction.
        /// </summary>
        public virtual void CommitTransaction()
        {
            DbTransaction t = Transaction;
            Transaction = null;
            t.Commit();
            t.Dispose();
        }

        public virtual void RollbackTransaction()
        {
            DbTransaction t = Transaction;
            Transaction = null;
            t.Rollback();
            t.Dispose();
        }

        /// <summary>
        /// Releases counters first, then adapters, then rolls back any open transaction, then
        /// closes the connection. A second call finds nothing left and does nothing more.
        /// </summary>
        public virtual void Disconnect()
        {
            foreach (PnPCounter c in m_counters.Values) c.Dispose();
            m_counters.Clear();
            InvalidateRowReaders();
            if (Transaction != null) RollbackTransaction();
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        /// <summary>Reports a failure of the storage as a PnPException carrying the original error.</summary>
        public virtual void HandleException(Exception ex)
        {
            // Never returns: a PnPException is rethrown as it is, and anything else is wrapped
            // with status DatabaseError and the original as its inner exception.
            if (ex is PnPException pe) throw pe;
            throw PnPException.Create(PnPCompletionStatus.DatabaseError, ex, null);
        }

        /// <summary>
        /// True for UNC-style paths starting with two backslashes or two slashes, such as
        /// //host/share/a.db; null or empty gives false.
        /// </summary>
        public bool IsNetworkFile(string fname)
        {
            return !string.IsNullOrEmpty(fname) && (fname.StartsWith(@"\\") || fname.StartsWith("//"));
        }

        /// <summary>
        /// Tests for the same DataColumn object in the key array, not for a column name.
        /// </summary>
        public bool IsPrimaryKey(DataTable tab, DataColumn col) => Array.IndexOf(tab.PrimaryKey, col) >= 0;

        /// <summary>
        /// The next UpdateTable for that name builds a new adapter.
        /// </summary>
        protected void InvalidateTableAdapter(string tabname)
        {
            if (tabname != null && m_adapters.TryGetValue(tabname, out DbDataAdapter a))
            {
                a.Dispose();
                m_adapters.Remove(tabname);
            }
        }

        protected void InvalidateRowReaders()
        {
            foreach (DbDataAdapter a in m_adapters.Values) a.Dispose();
            m_adapters.Clear();
        }

        protected void FireRowUpdated(RowUpdatedEventArgs e) => RowUpdated?.Invoke(this, e);

        /// <summary>Writes the added, changed and deleted rows of tab into its physical table.</summary>
        public void UpdateTable(DataTable tab)
        {
            // The adapter is cached by table name, so later DataTables with the same name reuse
            // the adapter built from the first. Its commands are rebound to the current connection
            // and transaction on every call because the transaction changes between calls.
            // DbDataAdapter.Update then inserts Added rows, updates Modified rows and deletes
            // Deleted rows.
            if (!m_adapters.TryGetValue(tab.TableName, out DbDataAdapter a))
                m_adapters[tab.TableName] = a = CreatePnPGenericAdapter(tab);
            foreach (DbCommand c in new[] { a.InsertCommand, a.UpdateCommand, a.DeleteCommand })
            {
                c.Connection = Connection;
                c.Transaction = Transaction;
            }
            a.Update(tab);
        }

        /// <summary>The counter of a column created with the ISCOUNTER property.</summary>
        public PnPCounter GetCounter(string tabname, string colname)
        {
            // A counter is created and prepared on first request, then reused until Disconnect;
            // table Pipe with column PnPID uses the key "PnPCounter_Pipe_PnPID".
            string key = PnPCounter.CounterName(tabname, colname);
            if (!m_counters.TryGetValue(key, out PnPCounter c))
            {
                c = CreatePnPCounter(tabname, colname);
                c.Prepare();
                m_counters[key] = c;
            }
            return c;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only disconnects; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Disconnect();
        }
    }

    /// <summary>Hands out unique values of a column.</summary>
    public abstract class PnPCounter : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by all counters of every engine in the process.
        /// </summary>
        protected static long s_increment = 100;
        protected PnPDbEngine m_dbengine;
        protected string m_tabname;
        protected string m_colname;
        protected long m_currcnt;
        protected long m_maxcnt;

        protected PnPCounter(PnPDbEngine engine, string tabname, string colname)
        {
            m_dbengine = engine;
            m_tabname = tabname;
            m_colname = colname;
        }

        public static string CounterName(string tabname, string colname) => "PnPCounter_" + tabname + "_" + colname;

        public string CounterName() => CounterName(m_tabname, m_colname);

        public abstract long NextValue { get; }
        public abstract long CurrentValue { get; }
        public abstract void Prepare();
        public abstract void Seed(int value);
        protected abstract void GetNextSequence();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only drops the engine reference; the engine itself is not disposed here.
            m_dbengine = null;
        }
    }

    /// <summary>A select over one table or view with a condition; Prepare builds Command.</summary>
    public abstract class PnPDbSelectCommand : IDisposable
    {
        protected PnPDbEngine m_dbEngine;
        private string m_condition;
        private PnPQryNode m_parsed;

        /// <summary>
        /// Nothing is parsed or built here: the condition waits for ParsedFilter, and Command waits
        /// for Prepare.
        /// </summary>
        protected PnPDbSelectCommand(PnPDbEngine dbengine, string tabname, string condition, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy)
        {
            m_dbEngine = dbengine;
            TableName = tabname;
            m_condition = condition;
            SelectList = sellist;
            Distinct = bDistinct;
            OrderBy = orderBy;
        }

        public PnPDbEngine DBEngine => m_dbEngine;
        public string TableName { get; private set; }
        public StringCollection SelectList { get; private set; }
        public bool Distinct { get; private set; }
        public List<PnPSortItem> OrderBy { get; private set; }
        public DbCommand Command { get; protected set; }

        /// <summary>The condition parsed; null when there is none.</summary>
        public PnPQryNode ParsedFilter
        {
            get
            {
                // Parsed once and cached; a null, empty or whitespace condition gives null without
                // parsing.
                if (m_parsed == null && !string.IsNullOrWhiteSpace(m_condition))
                    m_parsed = new PnPQryParser().ParseCondition(m_condition);
                return m_parsed;
            }
        }

        public abstract void Prepare();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the built command and clears it, so a second Dispose does nothing.
            if (disposing && Command != null)
            {
                Command.Dispose();
                Command = null;
            }
        }
    }
}

namespace Autodesk.ZenlaTro.DataObjects.DataTypes
{
    /// <summary>A row version number, stored as an integer.</summary>
    [Serializable]
    public struct RowVersion
    {
        /// <summary>
        /// The version number itself; a default RowVersion holds 0.
        /// </summary>
        public long Value;
    }
}
