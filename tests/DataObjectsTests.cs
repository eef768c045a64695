/*
 * Exercises the data-objects library against SQLite database files and its condition-expression
 * parser. Each database test builds a fresh file through NewDb: a Part table, a Pipe table derived
 * from it, a Port table and a Part-to-Port relationship type, plus one Pipe row and one Part row
 * that are not yet accepted. The tests then check what survives close and reopen, copying and
 * opening from a stream, cancelled and partly accepted edits, and distinct or grouped queries. The
 * expression tests parse conditions with PnPQryParser and either evaluate them against an
 * in-memory row or render them back to SQL text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Xunit;

namespace Tests
{
    public class DataObjectsDatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and its
        /// own t.db. The "N" format keeps separators out of the folder name.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dataobj" + Guid.NewGuid().ToString("N"));

        public DataObjectsDatabaseTests() { Directory.CreateDirectory(m_dir); }
        /// <summary>
        /// A failed delete is swallowed, so a file still held open does not fail the test from
        /// Dispose.
        /// </summary>
        public void Dispose() { try { Directory.Delete(m_dir, true); } catch { } }

        /// <summary>
        /// Selects the SQLite engine and puts the file path under the Data Source key.
        /// </summary>
        internal static PnPDatabaseLink Link(string file)
        {
            PnPDatabaseLink link = new PnPDatabaseLink { DatabaseEngine = PnPDatabase.SQLiteEngineClass };
            link.Add("Data Source", file);
            return link;
        }

        private PnPDatabase NewDb(out PnPRow a, out PnPRow b)
        {
            PnPDatabase db = PnPDatabase.Create(Link(Path.Combine(m_dir, "t.db")));
            PnPTable part = db.CreateTable("Part", null);
            part.Columns.Add(new PnPColumn("Name", typeof(string), 64));
            part.Columns.Add(new PnPColumn("Size", typeof(double), 0));
            // An expression column stores no value. Reading it asks the table's
            // ExpressionColumnValueRequired handlers for one, as DatabaseRoundTrip does.
            part.Columns.Add(new PnPColumn("Label", typeof(string), 0) { IsExpression = true });
            part.SetColumnAttribute("Name", PnPDatabase.DisplayNameAttribute, "Part name");
            // Pipe names Part as its base, so pipe rows also take the Part columns Name, Size and
            // Label set just below.
            PnPTable pipe = db.CreateTable("Pipe", "Part");
            pipe.Columns.Add(new PnPColumn("FamilyId", typeof(Guid), 0));
            db.CreateTable("Port", null).Columns.Add(new PnPColumn("PortName", typeof(string), 8));
            db.CreateRelationshipType("PartPort", "Part", "Part", "Port", "Port");
            a = pipe.NewRow();
            a["Name"] = "elbow";
            a["Size"] = 2.5;
            // Guid.Empty is stored so the reopened file can be checked against it and queried with
            // it as an SQL literal.
            a["FamilyId"] = Guid.Empty;
            pipe.Rows.Add(a);
            b = part.NewRow();
            b["Name"] = "flange";
            b["Size"] = 1.0;
            part.Rows.Add(b);
            return db;
        }

        [Fact]
        public void DatabaseRoundTrip()
        {
            PnPDatabase db = NewDb(out PnPRow a, out PnPRow b);
            PnPRow port = db.Tables["Port"].NewRow();
            port["PortName"] = "S1";
            db.Tables["Port"].Rows.Add(port);
            db.RelationshipTypes["PartPort"].CreateRelationship(a.RowId, port.RowId);
            // The handler is added to Part, yet reading the Pipe row a calls it. So Name "elbow"
            // yields Label "elbow#", which shows base-table handlers also serve derived rows.
            db.Tables["Part"].ExpressionColumnValueRequired += (s, e) => e.Value = e.Row["Name"] + "#";
            Assert.Equal("elbow#", a["Label"]);

            // With MIN set to 0.5, both sizes 2.5 and 1.0 pass. Sorting descending by Name gives
            // flange then elbow, and the Pipe row appears in a query on Part.
            PnPSelectFilter f = db.Tables["Part"].PrepareFilter("Size > :MIN", new List<PnPSortItem> { new PnPSortItem("Name", ListSortDirection.Descending) });
            f.Parameters["MIN"].Value = 0.5;
            Assert.Equal(new[] { "flange", "elbow" }, f.Execute(null, false).Select(r => (string)r["Name"]));
            // The rows must be accepted before Close. EditsCancelAndCloseRejectsWhatWasNotAccepted
            // shows that closing drops what was not accepted.
            db.AcceptChanges();
            db.Close();

            db = PnPDatabase.Open(Path.Combine(m_dir, "t.db"));
            PnPTable pipe = db.Tables["Pipe"];
            Assert.True(pipe.IsKindOf("Part"));
            Assert.Equal("Pipe", db.Tables["Part"].DerivedTables[0]);
            Assert.Equal("Part name", pipe.GetColumnAttribute("Name", PnPDatabase.DisplayNameAttribute));
            PnPRow a2 = pipe.Rows.Find(a.RowId);
            Assert.Equal("Pipe", a2.ClassName);
            Assert.Equal(Guid.Empty, a2["FamilyId"]);
            // b is a plain Part row, so looking it up through the derived Pipe table finds
            // nothing.
            Assert.Null(pipe.Rows.Find(b.RowId));
            Assert.Equal(new[] { port.RowId }, db.RelationshipTypes["PartPort"].FindRelatedRows(new KeyValuePair<string, int>("Part", a.RowId), "Port"));
            Assert.Single(pipe.Select("FamilyId = " + PnPDatabase.ToSQLLiteral(Guid.Empty), null, false));

            a2["Name"] = "bend";
            // The unaccepted edit to "bend" is undone, back to the stored "elbow".
            db.RejectChanges();
            Assert.Equal("elbow", a2["Name"]);

            byte[] buffer = null;
            // The buffer only keeps the last operation. The first RevertOperation undoes adding c.
            // The Size edit to 9.0 then replaces the buffer, so the second revert restores 2.5.
            db.OperationOccurred += (s, e) => buffer = e.Buffer;
            PnPRow c = pipe.NewRow();
            pipe.Rows.Add(c);
            db.RevertOperation(buffer);
            Assert.Null(db.GetRow(c.RowId));
            a2["Size"] = 9.0;
            db.RevertOperation(buffer);
            Assert.Equal(2.5, db.GetRow(a.RowId)["Size"]);
            db.Close();
        }

        [Fact]
        public void CopyAndStreamOpenReadTheSameRows()
        {
            PnPDatabase db = NewDb(out PnPRow a, out PnPRow b);
            db.AcceptChanges();
            string copy = Path.Combine(m_dir, "c.db");
            // The source is closed before the copy is read, so the copy's rows cannot be coming
            // from the open source.
            PnPDatabase c = PnPDatabase.CreateCopy(Link(copy), db);
            db.Close();
            Assert.Equal("elbow", c.GetRow(a.RowId)["Name"]);
            c.Close();
            using (FileStream fs = File.OpenRead(copy))
            {
                // Opening from a stream under a name reads the copied file. Part returns 2 rows:
                // the Pipe row and the Part row.
                PnPDatabase s = PnPDatabase.Open("part.db", fs);
                Assert.Equal(2, s.Tables["Part"].Select().Length);
                s.Close();
            }
        }

        [Fact]
        public void EditsCancelAndCloseRejectsWhatWasNotAccepted()
        {
            PnPDatabase db = NewDb(out PnPRow a, out PnPRow b);
            db.AcceptChanges();
            // "one" is set before BeginEdits, so CancelEdits only undoes the later "two".
            a["Name"] = "one";
            db.BeginEdits();
            a["Name"] = "two";
            db.CancelEdits();
            Assert.Equal("one", a["Name"]);
            b["Name"] = "kept";
            // Only b's row id is accepted. After reopening, a shows "elbow" because its "one" was
            // never accepted, while b shows "kept".
            db.AcceptChanges(new PnPRowIdArray(new[] { b.RowId }));
            db.Close();
            db = PnPDatabase.Open(Path.Combine(m_dir, "t.db"));
            Assert.Equal("elbow", db.GetRow(a.RowId)["Name"]);
            Assert.Equal("kept", db.GetRow(b.RowId)["Name"]);
            db.Close();
        }

        [Fact]
        public void QueriesGroupAndSelectDistinct()
        {
            PnPDatabase db = NewDb(out PnPRow a, out PnPRow b);
            // A second Pipe row also named "elbow" leaves three rows but only two distinct names.
            PnPRow d = db.Tables["Pipe"].NewRow();
            d["Name"] = "elbow";
            db.Tables["Pipe"].Rows.Add(d);
            var cols = new System.Collections.Specialized.StringCollection { "Name" };
            Assert.Equal(2, db.Tables["Part"].SelectDistinct(cols, null, null).Rows.Count);
            // cols is passed again in fifth place. The view yields "elbow" once although two rows
            // carry that name, so that list collapses equal names. Sorting ascending by Name then
            // gives elbow before flange.
            var def = new PnPQueryDefinition(new System.Collections.Specialized.StringCollection { PnPDatabase.PnPID, "Name" },
                new PnPTableQuerySpecification("Part", "Name <> 'x'"), null, null, cols, new List<PnPSortItem> { new PnPSortItem("Name", ListSortDirection.Ascending) });
            PnPQuery q = new PnPQuery(db, def);
            q.Prepare();
            PnPDataView dv = new PnPDataView(q);
            Assert.Equal(new[] { "elbow", "flange" }, dv.Select(r => (string)r["Name"]));
            db.Close();
        }
    }

    public class DataObjectsExpressionTests
    {
        /// <summary>
        /// A bare abstract-row subclass used as an in-memory row, so conditions can be evaluated
        /// without any database.
        /// </summary>
        private class Row : PnPAbstractRow { }

        /// <summary>
        /// nv holds name and value pairs. For example, "A", 1, "B", "x" sets r["A"] = 1 and r["B"]
        /// = "x".
        /// </summary>
        private static bool Eval(string cond, params object[] nv)
        {
            Row r = new Row();
            for (int i = 0; i < nv.Length; i += 2) r[(string)nv[i]] = nv[i + 1];
            return new PnPQryParser().ParseCondition(cond).executeBExpr(r);
        }

        [Theory]
        [InlineData("A = 1 and B <> 'y'", true)]
        [InlineData("A < 1 or B = 'y'", false)]
        [InlineData("A >= 1 and not (A > 1)", true)]
        [InlineData("C is null and A is not null", true)]
        [InlineData("B in ('q', 'X')", true)]
        [InlineData("A not in (1, 2)", false)]
        [InlineData("B || 'z' = 'xz'", true)]
        [InlineData("B like 'x%'", true)]
        [InlineData("C = 1 or C <> 1", false)]
        public void OperatorsEvaluate(string cond, bool expected)
        {
            // C is DBNull. "C = 1 or C <> 1" is false, so a comparison with null satisfies neither
            // side. "B in ('q', 'X')" is true for B = "x", so this membership test ignores case.
            Assert.Equal(expected, Eval(cond, "A", 1, "B", "x", "C", DBNull.Value));
        }

        [Fact]
        public void RendersSqlWithQualifiedNamesAndFormatter()
        {
            // Identifiers are rendered in double quotes and every binary node is wrapped in
            // parentheses. The doubled quote in 'O''Neil' is kept, and the parameter :P becomes
            // @P.
            PnPQryNode n = new PnPQryParser().ParseCondition("S1.Size = 2 and (Name = 'O''Neil' or Id = :P)");
            Assert.Equal("((\"S1\".\"Size\" = 2) and ((\"Name\" = 'O''Neil') or (\"Id\" = @P)))", n.ToSQLString(null));
            // The top node is the And. Its Left is the equality, whose Left is the qualified
            // reference with schema part "S1".
            PnPQryObjectRef r = (PnPQryObjectRef)((PnPQryEq)((PnPQryAnd)n).Left).Left;
            Assert.Equal("S1", r.Name.Schema.Body);
            Assert.Equal(EQryNodeType.eqntEqual, ((PnPQryAnd)n).Left.Type());
            Assert.Equal("(X and ((\"Name\" = 'O''Neil') or (\"Id\" = @P)))", n.ToSQLString(new EqFormatter()));
        }

        [Fact]
        public void RenderedSqlParsesBack()
        {
            Guid g = Guid.NewGuid();
            // "G = … and B = true and Id = :P" groups from the left as ((G and B) and Id), which
            // is why n.Left.Left below is the Guid equality. Re-parsing the rendered text must
            // render to the same text and turn the literal back into a Guid.
            string sql = new PnPQryParser().ParseCondition("G = " + PnPDatabase.ToSQLLiteral(g) + " and B = true and Id = :P").ToSQLString(null);
            PnPQryParser p = new PnPQryParser();
            PnPQryNode n = p.ParseCondition(sql);
            Assert.Equal(sql, n.ToSQLString(null));
            Assert.Equal(g, ((PnPQryLiteral)((PnPQryEq)((PnPQryAnd)((PnPQryAnd)n).Left).Left).Right).Data);
            // The parameter is recorded by name without its ':' prefix.
            Assert.Equal("P", p.Parameters[0].ParamName);
        }

        private class EqFormatter : PnPSQLFormatter
        {
            /// <summary>
            /// Returning null keeps the default rendering for a node. Returning "X" replaces only
            /// an equality whose right side is the literal 2; since int.Equals(object) is true only
            /// for a boxed int, the expected "X" also shows that the parser stores 2 as an int.
            /// </summary>
            public override string ToSQLString(PnPQryNode node) => node.Type() == EQryNodeType.EQryEq && ((PnPQryEq)node).Right is PnPQryLiteral l && 2.Equals(l.Data) ? "X" : null;
        }

        /// <summary>
        /// The cases are a missing right operand, an unclosed string and an unclosed parenthesis.
        /// Each must throw PnPExpressionException.
        /// </summary>
        [Theory]
        [InlineData("A = ")]
        [InlineData("A = 'open")]
        [InlineData("(A = 1")]
        public void SyntaxErrorsThrow(string cond)
        {
            Assert.Throws<PnPExpressionException>(() => new PnPQryParser().ParseCondition(cond));
        }
    }
}
