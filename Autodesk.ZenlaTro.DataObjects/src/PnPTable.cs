/*
 * Models tables with single inheritance, their columns and their rows on top of the database
 * engine and its Meta catalog tables. AllColumns joins a table's own columns with those of its
 * base tables through Chain. Stored columns live in a per-table storage table keyed by PnPID,
 * while expression columns are answered by ExpressionColumnValueRequired and
 * ExpressionColumnValueChanged handlers along the chain. Column changes update the Meta tables and
 * rebuild the engine views of the table and of every table deriving from it. NewRow rows stay in
 * memory until Rows.Add passes them to Database.Apply; selects fetch matching ids from the engine
 * and load the rows through Database.GetRows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>A list of row ids.</summary>
    public class PnPRowIdArray : LinkedList<int>
    {
        public PnPRowIdArray() { }
        public PnPRowIdArray(IEnumerable<int> ids) : base(ids) { }
    }

    public class PnPExpressionColumnEventArgs : EventArgs
    {
        public PnPExpressionColumnEventArgs(PnPColumn column, PnPAbstractRow row, object value)
        {
            Column = column;
            Row = row;
            Value = value;
        }

        public PnPColumn Column { get; private set; }
        public PnPAbstractRow Row { get; private set; }
        /// <summary>
        /// Value is settable so that handlers can supply a result; RequireExpression starts it at
        /// DBNull and reads it after every handler has run.
        /// </summary>
        public object Value { get; set; }
    }

    public delegate void PnPExpressionColumnEventHandler(object sender, PnPExpressionColumnEventArgs e);

    public class PnPColumn
    {
        public PnPColumn(string name, Type type, int length)
        {
            Name = name;
            ColumnType = type;
            Length = length;
        }

        public string Name { get; private set; }
        public Type ColumnType { get; private set; }
        public int Length { get; private set; }
        /// <summary>A column not stored: its value is asked of the table's ExpressionColumnValueRequired handlers.</summary>
        public bool IsExpression { get; set; }
        /// <summary>
        /// PnPID and PnPClassName are the system columns, compared by the database's identifier
        /// rule; Remove refuses them.
        /// </summary>
        public bool IsSystem => PnPDatabase.CompareIdentifiers(Name, PnPDatabase.PnPID) == 0 || PnPDatabase.CompareIdentifiers(Name, PnPDatabase.PnPClassName) == 0;
        public PnPTable Table { get; internal set; }

        internal object ToColumnType(object v)
        {
            // Null and DBNull both normalize to DBNull.
            if (v == null || v == DBNull.Value) return DBNull.Value;
            if (ColumnType.IsInstanceOfType(v)) return v;
            // Convert.ChangeType cannot produce a Guid, so a byte array goes through the
            // byte-array constructor and anything else is parsed from its string form.
            if (ColumnType == typeof(Guid)) return v is byte[] b ? new Guid(b) : new Guid(Convert.ToString(v));
            // The invariant culture makes text such as 1.5 convert the same way under every
            // current locale.
            return Convert.ChangeType(v, ColumnType, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class PnPColumnCollection : IEnumerable<PnPColumn>
    {
        private readonly PnPTable m_table;
        /// <summary>
        /// When true, this is the AllColumns view: it reads through the chain and forwards Add and
        /// Remove to the table's own collection.
        /// </summary>
        private readonly bool m_all;
        private readonly List<PnPColumn> m_cols = new List<PnPColumn>();

        internal PnPColumnCollection(PnPTable table, bool all)
        {
            m_table = table;
            m_all = all;
        }

        /// <summary>
        /// The chain is root first, so for base B and derived D, Find sees B's columns before D's.
        /// </summary>
        private IEnumerable<PnPColumn> Items => m_all ? m_table.Chain.SelectMany(t => t.Columns.m_cols) : m_cols;

        public bool Contains(string name) => Find(name) != null;
        internal PnPColumn Find(string name) => Items.FirstOrDefault(c => PnPDatabase.CompareIdentifiers(c.Name, name) == 0);
        public PnPColumn this[string name] => Find(name) ?? throw PnPException.Create(PnPCompletionStatus.ColumnNotFound, m_table.Name + "." + name);
        /// <summary>
        /// Enumeration runs over a list copied at its start, so adding or removing columns while
        /// iterating does not disturb it.
        /// </summary>
        public IEnumerator<PnPColumn> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Sets the owner and adds the column in memory only; it writes neither storage nor
        /// metadata.
        /// </summary>
        internal void Attach(PnPColumn c)
        {
            c.Table = m_table;
            m_cols.Add(c);
        }

        /// <summary>Adds a column to the table (its stored form unless it is an expression column).</summary>
        public void Add(PnPColumn col)
        {
            if (m_all) { m_table.Columns.Add(col); return; }
            // The duplicate check covers inherited columns too, using CompareIdentifiers.
            if (m_table.AllColumns.Contains(col.Name)) throw PnPException.Create(PnPCompletionStatus.DuplicateName, col.Name);
            PnPDatabase db = m_table.Database;
            // RebuildViews builds from Columns, so the column is attached first to appear in the
            // new view.
            Attach(col);
            if (!col.IsExpression)
            {
                // Altering the stored table and rebuilding the views share one transaction;
                // expression columns skip both because they have no stored values.
                db.InTransaction(() =>
                {
                    db.Engine.AlterTable(m_table.Name, m_table.MakeDataColumn(col));
                    m_table.RebuildViews();
                });
            }
            // Every column, expression or not, gets a catalog row, so the catalog records the
            // IsExpression flag.
            SaveColumn(col);
        }

        internal void SaveColumn(PnPColumn col)
        {
            // The catalog row holds table, column, full type name, length and expression flag, in
            // that order.
            m_table.Database.Meta.Tables[PnPDatabase.MetaColumns].Rows.Add(m_table.Name, col.Name, col.ColumnType.FullName, col.Length, col.IsExpression);
            m_table.Database.SaveMeta(PnPDatabase.MetaColumns);
        }

        /// <summary>Removes an own column of the table: it leaves the table's view and catalog (the stored values stay unread).</summary>
        public bool Remove(PnPColumn col)
        {
            if (m_all) return m_table.Columns.Remove(col);
            // Inherited, unknown, null and system columns are refused by returning false rather
            // than throwing.
            if (col == null || !m_cols.Contains(col) || col.IsSystem) return false;
            PnPDatabase db = m_table.Database;
            m_cols.Remove(col);
            DataRow r = db.Meta.Tables[PnPDatabase.MetaColumns].Rows.Find(new object[] { m_table.Name, col.Name });
            r.Delete();
            // The column's attributes go too, matched by exact table name and by
            // CompareIdentifiers on the column name.
            foreach (DataRow a in db.Meta.Tables[PnPDatabase.MetaAttributes].Select().Where(a => (string)a["TableName"] == m_table.Name && PnPDatabase.CompareIdentifiers((string)a["ColumnName"], col.Name) == 0))
                a.Delete();
            // Both catalog writes and the view rebuild run in one transaction; the stored column
            // is left in place.
            db.InTransaction(() =>
            {
                db.Engine.UpdateTable(db.Meta.Tables[PnPDatabase.MetaColumns]);
                db.Engine.UpdateTable(db.Meta.Tables[PnPDatabase.MetaAttributes]);
                if (!col.IsExpression) m_table.RebuildViews();
            });
            // AcceptChanges removes the deleted rows from the in-memory Meta tables once they have
            // been written.
            db.Meta.AcceptChanges();
            return true;
        }
    }

    public class PnPTableCollection : IEnumerable<PnPTable>
    {
        /// <summary>
        /// Table names are looked up ordinal and case-insensitively.
        /// </summary>
        private readonly Dictionary<string, PnPTable> m_tabs = new Dictionary<string, PnPTable>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string name) => name != null && m_tabs.ContainsKey(name);
        /// <summary>
        /// A null or unknown name throws TableNotFound instead of returning null.
        /// </summary>
        public PnPTable this[string name] => Contains(name) ? m_tabs[name] : throw PnPException.Create(PnPCompletionStatus.TableNotFound, name);
        /// <summary>
        /// A second table with the same name, in any case, makes Dictionary.Add throw.
        /// </summary>
        internal void Add(PnPTable t) => m_tabs.Add(t.Name, t);
        internal void Clear() => m_tabs.Clear();
        public IEnumerator<PnPTable> GetEnumerator() => m_tabs.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PnPRowCollection
    {
        private readonly PnPTable m_table;
        internal PnPRowCollection(PnPTable t) { m_table = t; }

        /// <summary>Stores a row made by NewRow.</summary>
        public void Add(PnPRow row)
        {
            // The row is stored through Database.Apply with a RowImage made from it.
            row.Table.Database.Apply(row.RowId, row.Table, new RowImage(row), row);
        }

        /// <summary>The row with this id when it is of this table's kind, else null.</summary>
        public PnPRow Find(int rowid)
        {
            PnPRow r = m_table.Database.GetRow(rowid);
            // Rows of derived tables count: for base B and derived D, a D row is found through B's
            // Rows, but a B row is not found through D's.
            return r != null && r.Table.IsKindOf(m_table.Name) ? r : null;
        }
    }

    public class PnPTable
    {
        internal PnPTable(PnPDatabase db, string name, string baseName)
        {
            Database = db;
            Name = name;
            BaseTableName = baseName;
            Columns = new PnPColumnCollection(this, false);
            AllColumns = new PnPColumnCollection(this, true);
            Rows = new PnPRowCollection(this);
        }

        public PnPDatabase Database { get; private set; }
        public string Name { get; private set; }
        public string BaseTableName { get; private set; }
        /// <summary>
        /// The base is resolved by name on each access, so a missing base table throws
        /// TableNotFound here.
        /// </summary>
        public PnPTable BaseTable => BaseTableName == null ? null : Database.Tables[BaseTableName];
        /// <summary>Own columns.</summary>
        public PnPColumnCollection Columns { get; private set; }
        /// <summary>Own and inherited columns.</summary>
        public PnPColumnCollection AllColumns { get; private set; }
        public PnPRowCollection Rows { get; private set; }

        public event PnPExpressionColumnEventHandler ExpressionColumnValueRequired;
        public event PnPExpressionColumnEventHandler ExpressionColumnValueChanged;

        /// <summary>The tables this one derives from and itself, root first.</summary>
        internal List<PnPTable> Chain
        {
            get
            {
                List<PnPTable> l = new List<PnPTable>();
                // Inserting at index 0 while walking up puts the root first: C derived from B
                // derived from A gives A, B, C.
                for (PnPTable t = this; t != null; t = t.BaseTable) l.Insert(0, t);
                return l;
            }
        }

        /// <summary>Names of the tables deriving directly from this one.</summary>
        public StringCollection DerivedTables
        {
            get
            {
                StringCollection sc = new StringCollection();
                foreach (PnPTable t in Database.Tables)
                    if (PnPDatabase.CompareIdentifiers(t.BaseTableName, Name) == 0) sc.Add(t.Name);
                return sc;
            }
        }

        /// <summary>
        /// True for the table's own name and for any base name up the chain.
        /// </summary>
        public bool IsKindOf(string name) => Chain.Any(t => PnPDatabase.CompareIdentifiers(t.Name, name) == 0);

        /// <summary>A new row, not yet stored (see Rows.Add), with a new id.</summary>
        public PnPRow NewRow()
        {
            PnPRow r = new PnPRow(this);
            // Ids come from the PnPID counter of PnPDatabase.PnPBase, which every table's NewRow
            // shares, so ids are not numbered per table.
            r.RowId = (int)Database.Engine.GetCounter(PnPDatabase.PnPBase, PnPDatabase.PnPID).NextValue;
            // Every stored column, inherited ones included, starts as DBNull; expression columns
            // get no entry, because their getter asks the handlers.
            foreach (PnPColumn c in AllColumns)
                if (!c.IsExpression) r.m_values[c.Name] = DBNull.Value;
            r.m_values[PnPDatabase.PnPID] = r.RowId;
            // The class name records the concrete table the row was made for.
            r.m_values[PnPDatabase.PnPClassName] = Name;
            return r;
        }

        #region Column attributes

        /// <summary>
        /// Resolves the name to its declaring column, so attributes of an inherited column are kept
        /// under the base table's name; unknown names throw ColumnNotFound.
        /// </summary>
        private PnPColumn Owner(string col) => AllColumns[col];

        public string GetColumnAttribute(string col, string attr)
        {
            PnPColumn c = Owner(col);
            // The attributes catalog is keyed by declaring table, column and attribute name.
            DataRow r = Database.Meta.Tables[PnPDatabase.MetaAttributes].Rows.Find(new object[] { c.Table.Name, c.Name, attr });
            return r == null ? null : r["AttrValue"] as string;
        }

        public void SetColumnAttribute(string col, string attr, string value)
        {
            PnPColumn c = Owner(col);
            DataTable t = Database.Meta.Tables[PnPDatabase.MetaAttributes];
            DataRow r = t.Rows.Find(new object[] { c.Table.Name, c.Name, attr });
            // Adds the attribute or overwrites its value, then writes the catalog.
            if (r == null) t.Rows.Add(c.Table.Name, c.Name, attr, value);
            else r["AttrValue"] = value;
            Database.SaveMeta(PnPDatabase.MetaAttributes);
        }

        public StringCollection GetColumnAttributeNames(string col)
        {
            PnPColumn c = Owner(col);
            StringCollection sc = new StringCollection();
            // Matches the declaring table and column names by exact string equality.
            foreach (DataRow r in Database.Meta.Tables[PnPDatabase.MetaAttributes].Rows)
                if ((string)r["TableName"] == c.Table.Name && (string)r["ColumnName"] == c.Name) sc.Add((string)r["AttrName"]);
            return sc;
        }

        #endregion

        #region Select

        public PnPSelectFilter PrepareFilter(string filter) => PrepareFilter(filter, null);
        public PnPSelectFilter PrepareFilter(string filter, List<PnPSortItem> orderBy) => new PnPSelectFilter(this, filter, orderBy);

        public PnPRow[] Select() => Select(null, null, true);

        /// <summary>Rows of this table's kind matching filter, limited to rowids when given (rows stay cached either way).</summary>
        public PnPRow[] Select(string filter, PnPRowIdArray rowids, bool bCache)
        {
            // The filter is prepared, run and disposed on every call.
            using (PnPSelectFilter f = PrepareFilter(filter)) return f.Execute(rowids, bCache);
        }

        public DataTable SelectDistinct(StringCollection columns, string filter, PnPRowIdArray rowids)
        {
            DataTable dt = new DataTable(Name);
            // Expression columns are not stored: each row's value comes from the table's events.
            List<string> exprs = columns.Cast<string>().Where(n => AllColumns.Find(n)?.IsExpression == true).ToList();
            StringCollection stored = columns;
            if (exprs.Count > 0)
            {
                // With expression columns present, PnPID is read in their place so each record can
                // be matched back to its row; for columns Size and Label (expression), PnPID and
                // Size are read.
                stored = new StringCollection { PnPDatabase.PnPID };
                foreach (string n in columns) if (!exprs.Contains(n)) stored.Add(n);
            }
            // No filter object is made when the filter is empty.
            using (PnPSelectFilter f = string.IsNullOrEmpty(filter) ? null : PrepareFilter(filter))
            using (IDataReader r = Database.Engine.GetViewReader(Name, PnPDatabase.PnPID, rowids, f, stored, exprs.Count == 0, null))
                if (r != null) dt.Load(r);
            if (exprs.Count == 0) return dt;
            foreach (string n in exprs) dt.Columns.Add(n, AllColumns[n].ColumnType);
            foreach (DataRow dr in dt.Rows)
            {
                // Each expression value is fetched through the full row, so the table's handlers
                // compute it.
                PnPRow row = Database.GetRow(Convert.ToInt32(dr[PnPDatabase.PnPID]));
                foreach (string n in exprs) dr[n] = row[n] ?? DBNull.Value;
            }
            // The distinct pass runs in memory over the requested columns only, dropping PnPID;
            // two records with the same Size and Label collapse into one.
            return dt.DefaultView.ToTable(true, columns.Cast<string>().ToArray());
        }

        #endregion

        internal object RequireExpression(PnPColumn c, PnPAbstractRow row)
        {
            PnPExpressionColumnEventArgs e = new PnPExpressionColumnEventArgs(c, row, DBNull.Value);
            // Handlers run root table first and share one args object, so a more derived handler
            // can overwrite a value set earlier; a handler that sets null yields DBNull.
            foreach (PnPTable t in Chain) t.ExpressionColumnValueRequired?.Invoke(t, e);
            return e.Value ?? DBNull.Value;
        }

        internal void ChangeExpression(PnPColumn c, PnPAbstractRow row, object value)
        {
            PnPExpressionColumnEventArgs e = new PnPExpressionColumnEventArgs(c, row, value);
            // Every table in the chain, root first, is told of the change.
            foreach (PnPTable t in Chain) t.ExpressionColumnValueChanged?.Invoke(t, e);
        }

        #region Storage layout

        internal DataColumn MakeDataColumn(PnPColumn c)
        {
            DataColumn dc = new DataColumn(c.Name, c.ColumnType);
            // Only strings with a positive length get a MaxLength.
            if (c.ColumnType == typeof(string) && c.Length > 0) dc.MaxLength = c.Length;
            return dc;
        }

        /// <summary>The stored form of the table: PnPID (key) and its own stored columns.</summary>
        internal DataTable MakeDataTable()
        {
            DataTable dt = new DataTable(Name);
            DataColumn id = dt.Columns.Add(PnPDatabase.PnPID, typeof(int));
            // Only a root table marks PnPID as a counter; a derived table's PnPID is a plain key.
            if (BaseTableName == null) id.ExtendedProperties[PnPInformationSchema.PROPERTIES_TABLE.ISCOUNTER] = true;
            // Only own stored columns are added, and PnPID is skipped because it was added above.
            foreach (PnPColumn c in Columns.Where(c => !c.IsExpression && PnPDatabase.CompareIdentifiers(c.Name, PnPDatabase.PnPID) != 0))
                dt.Columns.Add(MakeDataColumn(c));
            dt.PrimaryKey = new[] { id };
            return dt;
        }

        /// <summary>Recreates the view of this table and of the tables deriving from it.</summary>
        internal void RebuildViews()
        {
            DataTable dt = MakeDataTable(), bt = BaseTable?.MakeDataTable();
            // The view is dropped and recreated from this table's stored form together with its
            // base's.
            Database.Engine.DropViewDefinition(dt, bt);
            Database.Engine.CreateViewDefinition(dt, bt);
            // Each direct child rebuilds its own children in turn, so the whole subtree is
            // refreshed.
            foreach (string d in DerivedTables) Database.Tables[d].RebuildViews();
        }

        #endregion
    }

    /// <summary>A row: values by column name.</summary>
    public abstract class PnPAbstractRow
    {
        /// <summary>
        /// Column names are keyed ordinal and case-insensitively.
        /// </summary>
        internal Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int RowId { get; internal set; }

        public virtual object this[string name]
        {
            // A missing column throws ColumnNotFound.
            get => m_values.TryGetValue(name, out object v) ? v : throw PnPException.Create(PnPCompletionStatus.ColumnNotFound, name);
            // Null is stored as DBNull.
            set => m_values[name] = value ?? DBNull.Value;
        }

        /// <summary>True when the value is null, or the row has no such column.</summary>
        public bool IsNull(string name) => !Has(name) || PnPQryNode.IsNull(this[name]);

        internal virtual bool Has(string name) => m_values.ContainsKey(name);
    }

    /// <summary>A row of a table; once added, each value set is stored at once and tracked.</summary>
    public class PnPRow : PnPAbstractRow
    {
        internal bool m_attached;

        internal PnPRow(PnPTable table) { Table = table; }

        public PnPTable Table { get; private set; }
        /// <summary>
        /// Falls back to the table name when no class name string is held.
        /// </summary>
        public string ClassName => m_values.TryGetValue(PnPDatabase.PnPClassName, out object v) && v is string s ? s : Table.Name;

        public override object this[string name]
        {
            get
            {
                PnPColumn c = Table.AllColumns.Find(name);
                // Expression columns never read m_values; each read asks the handlers.
                if (c != null && c.IsExpression) return Table.RequireExpression(c, this);
                // A known column with no value yet reads as DBNull instead of throwing, as for a
                // column added after the row was loaded.
                if (c != null && !m_values.ContainsKey(name)) return DBNull.Value;
                return base[name];
            }
            set
            {
                // The setter requires a known column, so an unknown name throws ColumnNotFound.
                PnPColumn c = Table.AllColumns[name];
                if (c.IsExpression) { Table.ChangeExpression(c, this, value); return; }
                object v = c.ToColumnType(value);
                // A detached row just holds the converted value, with no storage write.
                if (!m_attached) { m_values[c.Name] = v; return; }
                // An attached row sends the change through Database.Apply as an image with this
                // one value replaced; m_values is not written here.
                RowImage img = new RowImage(this);
                img.Values[c.Name] = v;
                Table.Database.Apply(RowId, Table, img, this);
            }
        }

        /// <summary>
        /// Any known column counts as present, even one without an entry yet.
        /// </summary>
        internal override bool Has(string name) => Table.AllColumns.Contains(name) || m_values.ContainsKey(name);
    }

    public class PnPSelectFilterParameter
    {
        public string Name { get; internal set; }
        public Type ParamType { get; set; }
        public object Value { get; set; }
        public int Length { get; set; }
    }

    /// <summary>A prepared select on a table: condition with :PARAMETERS and sort order.</summary>
    public class PnPSelectFilter : IDisposable
    {
        private readonly string m_filter;
        /// <summary>
        /// Parameter names are matched case-insensitively.
        /// </summary>
        private readonly Dictionary<string, PnPSelectFilterParameter> m_params = new Dictionary<string, PnPSelectFilterParameter>(StringComparer.OrdinalIgnoreCase);

        internal PnPSelectFilter(PnPTable table, string filter, List<PnPSortItem> orderBy)
        {
            Table = table;
            m_filter = filter;
            OrderBy = orderBy;
            if (!string.IsNullOrWhiteSpace(filter))
            {
                PnPQryParser p = new PnPQryParser();
                // The parsed condition is exposed as Expression and used to find parameters;
                // Execute sends the raw filter text to the engine.
                Expression = p.ParseCondition(filter);
                foreach (PnPQryParameter qp in p.Parameters)
                {
                    // A parameter used several times gets one shared entry, so setting :ID once
                    // binds every occurrence.
                    if (!m_params.TryGetValue(qp.ParamName, out PnPSelectFilterParameter fp))
                        m_params[qp.ParamName] = fp = new PnPSelectFilterParameter { Name = qp.ParamName };
                    qp.Binding = fp;
                }
            }
        }

        public PnPTable Table { get; private set; }
        public PnPQryNode Expression { get; private set; }
        public List<PnPSortItem> OrderBy { get; private set; }
        public IDictionary<string, PnPSelectFilterParameter> Parameters => m_params;

        /// <summary>The matching rows in sort order, limited to rowids when given.</summary>
        public PnPRow[] Execute(PnPRowIdArray rowids, bool bCache)
        {
            PnPDbEngine e = Table.Database.Engine;
            List<int> ids = new List<int>();
            // Only PnPID is selected from the view; the full rows come afterwards from
            // Database.GetRows.
            using (PnPDbSelectCommand sc = e.CreateSelectCommand(e.MakeViewName(Table.Name), m_filter, new StringCollection { PnPDatabase.PnPID }, false, OrderBy))
            {
                sc.Prepare();
                DbCommand cmd = sc.Command;
                cmd.Transaction = e.Transaction;
                foreach (PnPSelectFilterParameter p in m_params.Values)
                {
                    // The type falls back to the value's runtime type, or to string for a null
                    // value: a Value of 5 with no ParamType binds as int.
                    Type t = p.ParamType ?? (p.Value == null || p.Value == DBNull.Value ? typeof(string) : p.Value.GetType());
                    DbParameter dp = e.MakeParameter(p.Name, t, p.Length);
                    // A null value is sent as DBNull.
                    dp.Value = p.Value ?? DBNull.Value;
                    cmd.Parameters.Add(dp);
                }
                using (DbDataReader r = cmd.ExecuteReader())
                    while (r.Read()) ids.Add(Convert.ToInt32(r[0]));
            }
            if (rowids != null)
            {
                // The rowid limit is applied in memory after the select; it keeps the select's
                // sort order and drops ids not in rowids.
                HashSet<int> keep = new HashSet<int>(rowids);
                ids = ids.Where(keep.Contains).ToList();
            }
            return Table.Database.GetRows(ids);
        }

        public void Dispose() { }
    }
}
