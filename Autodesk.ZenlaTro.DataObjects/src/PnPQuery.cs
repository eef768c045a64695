/*
 * Builds and runs read queries over the database's tables. PnPQuery.Prepare turns a
 * PnPQueryDefinition into one SQL select against the source table's view. PnPParameterFormatter
 * lifts the literals of its conditions out as numbered command parameters. Execute reads each
 * record into an unstored PnPRow; the rows come back as PnPQueryResults, a forward cursor, which
 * PnPDataView can copy into PnPRowView objects. Relationship types use the same table machinery:
 * each relationship is a row holding two row ids, found again through a prepared select filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.DataObjects
{
    /// <summary>A relationship type: its relationships are rows of a table of the same name with one row id column per role.</summary>
    public class PnPRelationshipType
    {
        internal PnPRelationshipType(PnPDatabase db, string name, string role1, string role2)
        {
            Database = db;
            Name = name;
            Role1 = role1;
            Role2 = role2;
        }

        public PnPDatabase Database { get; private set; }
        public string Name { get; private set; }
        public string Role1 { get; private set; }
        public string Role2 { get; private set; }
        public PnPTable Table => Database.Tables[Name];

        /// <summary>Relates row1 (in Role1) to row2 (in Role2).</summary>
        public PnPRelationship CreateRelationship(int row1, int row2)
        {
            // The relationship is itself a row: NewRow gives it its own id from the shared
            // counter, and Rows.Add stores it before the wrapper is returned.
            PnPRow r = Table.NewRow();
            r[Role1] = row1;
            r[Role2] = row2;
            Table.Rows.Add(r);
            return new PnPRelationship(r);
        }

        /// <summary>The relationships where the row role.Value plays role.Key.</summary>
        public PnPRelationship[] GetRelationships(KeyValuePair<string, int> role)
        {
            // The role name goes into the condition text as a column name, while the row id is
            // bound by name through the :ID parameter below.
            using (PnPSelectFilter f = Table.PrepareFilter(role.Key + "=:ID"))
            {
                f.Parameters["ID"].Value = role.Value;
                // No rowid limit is passed and caching is on; each matched row is wrapped in a
                // PnPRelationship.
                return f.Execute(null, true).Select(r => new PnPRelationship(r)).ToArray();
            }
        }

        /// <summary>The row ids in otherRole of the relationships where role.Value plays role.Key.</summary>
        public int[] FindRelatedRows(KeyValuePair<string, int> role, string otherRole) =>
            GetRelationships(role).Where(r => r[otherRole] is int).Select(r => (int)r[otherRole]).ToArray();
    }

    public class PnPRelationship
    {
        internal PnPRelationship(PnPRow row) { Row = row; }
        public PnPRow Row { get; private set; }
        /// <summary>The row id playing role.</summary>
        public object this[string role] => Row[role];
    }

    public class PnPTableQuerySpecification
    {
        public PnPTableQuerySpecification(string table) : this(table, null) { }
        public PnPTableQuerySpecification(string table, string condition)
        {
            TableName = table;
            Condition = condition;
        }

        public string TableName { get; private set; }
        public string Condition { get; private set; }
    }

    /// <summary>select [distinct] Columns from Source [where Condition and Source.Condition] [group by] [order by].</summary>
    public class PnPQueryDefinition
    {
        public PnPQueryDefinition(StringCollection columns, PnPTableQuerySpecification source, string condition, StringCollection distinct, List<PnPSortItem> orderBy)
            : this(columns, source, condition, distinct, null, orderBy) { }

        public PnPQueryDefinition(StringCollection columns, PnPTableQuerySpecification source, string condition, StringCollection distinct, StringCollection groupBy, List<PnPSortItem> orderBy)
        {
            Columns = columns;
            Source = source;
            Condition = condition;
            Distinct = distinct;
            GroupBy = groupBy;
            OrderBy = orderBy;
        }

        public StringCollection Columns { get; private set; }
        public PnPTableQuerySpecification Source { get; private set; }
        public string Condition { get; private set; }
        public StringCollection Distinct { get; private set; }
        public StringCollection GroupBy { get; private set; }
        public List<PnPSortItem> OrderBy { get; private set; }
    }

    /// <summary>Renders literals as command parameters.</summary>
    internal class PnPParameterFormatter : PnPSQLFormatter
    {
        public readonly List<object> Values = new List<object>();

        public override string ToSQLString(PnPQryNode node)
        {
            // Any other node, and a null or DBNull literal, gives null and adds no parameter.
            if (!(node is PnPQryLiteral l) || l.Data == null || l.Data == DBNull.Value) return null;
            Values.Add(l.Data);
            // Names follow list position: the first literal becomes @q0 and the second @q1,
            // matching the parameters q0 and q1 that Prepare adds in the same order.
            return "@q" + (Values.Count - 1);
        }
    }

    public class PnPQuery : IDisposable
    {
        private readonly PnPDatabase m_db;
        private DbCommand m_cmd;

        public PnPQuery(PnPDatabase db, PnPQueryDefinition definition)
        {
            m_db = db;
            Definition = definition;
        }

        public PnPQueryDefinition Definition { get; private set; }

        public void Prepare()
        {
            // The SQL is built once per command; later calls, including the one from each Execute,
            // reuse it until Dispose clears m_cmd.
            if (m_cmd != null) return;
            PnPDbEngine e = m_db.Engine;
            PnPQueryDefinition d = Definition;
            PnPTable t = m_db.Tables[d.Source.TableName];
            // Joins names as engine identifiers separated by commas; columns A and B become the
            // identifier of A, a comma, then the identifier of B.
            Func<IEnumerable, string> list = l => string.Join(",", l.Cast<string>().Select(e.ToIdentifier));
            StringBuilder sb = new StringBuilder("select ");
            // Any non-null Distinct collection, even an empty one, only switches on distinct; its
            // names are not used.
            if (d.Distinct != null) sb.Append("distinct ");
            // A null or empty column list selects every column of the view.
            sb.Append(d.Columns == null || d.Columns.Count == 0 ? "*" : list(d.Columns));
            sb.Append(" from ").Append(e.ToIdentifier(e.MakeViewName(t.Name)));
            PnPParameterFormatter f = new PnPParameterFormatter();
            // The source table's condition and the definition's own condition are parsed
            // separately, and blank ones are dropped; source A=1 and condition B=2 give where, the
            // rendered A=1, and, then the rendered B=2.
            string[] conds = new[] { d.Source.Condition, d.Condition }.Where(c => !string.IsNullOrWhiteSpace(c))
                .Select(c => new PnPQryParser().ParseCondition(c).ToSQLString(f)).ToArray();
            if (conds.Length > 0) sb.Append(" where ").Append(string.Join(" and ", conds));
            if (d.GroupBy != null && d.GroupBy.Count > 0) sb.Append(" group by ").Append(list(d.GroupBy));
            // Each sort column compares case-insensitively through collate nocase, and it is
            // descending only for ListSortDirection.Descending.
            if (d.OrderBy != null && d.OrderBy.Count > 0)
                sb.Append(" order by ").Append(string.Join(",", d.OrderBy.Select(s => e.ToIdentifier(s.SortColumn) + " collate nocase" + (s.SortDirection == ListSortDirection.Descending ? " desc" : ""))));
            m_cmd = e.CreateCommand(sb.ToString());
            for (int i = 0; i < f.Values.Count; i++)
            {
                object v = f.Values[i];
                // The parameter type is the value's runtime type, with length 0; null literals
                // never enter this list, so GetType always has a value.
                DbParameter p = e.MakeParameter("q" + i, v.GetType(), 0);
                p.Value = v;
                m_cmd.Parameters.Add(p);
            }
        }

        public PnPQueryResults Execute()
        {
            Prepare();
            PnPTable t = m_db.Tables[Definition.Source.TableName];
            List<PnPRow> rows = new List<PnPRow>();
            // Connection and transaction are set on every Execute, so a prepared command follows
            // the engine's current transaction.
            m_cmd.Connection = m_db.Engine.Connection;
            m_cmd.Transaction = m_db.Engine.Transaction;
            using (DbDataReader r = m_cmd.ExecuteReader())
                while (r.Read())
                {
                    // The rows are built detached: m_attached stays false, so setting values on
                    // them changes memory only.
                    PnPRow row = new PnPRow(t);
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        // A result name that matches an own or inherited column is stored under
                        // the column's declared name and converted to its type; any other name,
                        // such as an alias, keeps the raw value under the reader's name.
                        PnPColumn c = t.AllColumns.Find(r.GetName(i));
                        row.m_values[c?.Name ?? r.GetName(i)] = c == null ? r.GetValue(i) : c.ToColumnType(r.GetValue(i));
                    }
                    // RowId is set only when PnPID was selected and read back as int; otherwise it
                    // stays 0.
                    if (row.m_values.TryGetValue(PnPDatabase.PnPID, out object id) && id is int n) row.RowId = n;
                    rows.Add(row);
                }
            return new PnPQueryResults(rows);
        }

        public void Dispose()
        {
            m_cmd?.Dispose();
            m_cmd = null;
        }
    }

    /// <summary>The result rows of a query (values only, not stored rows).</summary>
    public class PnPQueryResults : IDisposable
    {
        private readonly List<PnPRow> m_rows;
        /// <summary>
        /// -1 puts the cursor before the first row, so Next must be called before CurrentRow yields
        /// a row.
        /// </summary>
        private int m_pos = -1;
        internal PnPQueryResults(List<PnPRow> rows) { m_rows = rows; }
        internal List<PnPRow> Rows => m_rows;
        /// <summary>
        /// Next keeps counting past the end, and CurrentRow then returns null.
        /// </summary>
        public bool Next() => ++m_pos < m_rows.Count;
        public PnPRow CurrentRow => m_pos >= 0 && m_pos < m_rows.Count ? m_rows[m_pos] : null;
        public void Dispose() { }
    }

    /// <summary>A row of a data view.</summary>
    public class PnPRowView : PnPAbstractRow
    {
        public PnPRowView(int rowId) { RowId = rowId; }
    }

    /// <summary>Source of the rows of a data view.</summary>
    public abstract class PnPRowSource
    {
        public abstract IEnumerable<PnPRowView> GetRows();
    }

    public class PnPDataView : IEnumerable<PnPRowView>
    {
        private readonly List<PnPRowView> m_rows;

        public PnPDataView(PnPQuery query)
        {
            using (PnPQueryResults r = query.Execute())
                m_rows = r.Rows.Select(row =>
                {
                    PnPRowView v = new PnPRowView(row.RowId);
                    // Each view row gets its own dictionary filled from the query row, so adding
                    // or replacing entries in one does not touch the other.
                    foreach (KeyValuePair<string, object> kv in row.m_values) v.m_values[kv.Key] = kv.Value;
                    return v;
                }).ToList();
        }

        /// <summary>
        /// The source is enumerated once, here, and the rows are kept.
        /// </summary>
        public PnPDataView(PnPRowSource source) { m_rows = source.GetRows().ToList(); }

        public int Count => m_rows.Count;
        public IEnumerator<PnPRowView> GetEnumerator() => m_rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
