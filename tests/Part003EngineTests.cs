/*
 * Tests PnPSQLiteEngine against a SQLite file whose path goes in through the "Data Source"
 * parameter. Each test takes a temporary path and deletes the file so that the engine creates it,
 * then removes it at the end. The tests check database creation, corrupt-file detection, counter
 * values across two connections, and a column type change that keeps its data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.DbEngine;
using Xunit;

namespace Tests
{
    public class Part003EngineTests
    {
        private static Dictionary<string, object> Params(string file) => new Dictionary<string, object> { { "Data Source", file } };

        [Fact]
        public void CreateDatabaseReportsSuccess()
        {
            string f = Path.GetTempFileName();
            // The temporary file is removed first, so the File.Exists check below shows that
            // CreateDatabase wrote the file itself.
            File.Delete(f);
            using (PnPSQLiteEngine e = new PnPSQLiteEngine())
                Assert.True(e.CreateDatabase(Params(f)));
            Assert.True(File.Exists(f));
            File.Delete(f);
        }

        [Fact]
        public void NotADatabaseMarksEngineCorrupt()
        {
            string f = Path.GetTempFileName();
            // 4096 bytes of 'x' do not form a SQLite file header, so Connect fails.
            File.WriteAllText(f, new string('x', 4096));
            using (PnPSQLiteEngine e = new PnPSQLiteEngine())
            {
                Assert.ThrowsAny<Exception>(() => e.Connect(Params(f), PnPConnectionMode.ReadWrite));
                // After the failed Connect, CheckEngine throws with DatabaseFileCorrupt, so the
                // engine keeps the result of the failed connection for later calls.
                Assert.Equal(PnPCompletionStatus.DatabaseFileCorrupt, Assert.Throws<PnPException>(() => e.CheckEngine()).Status);
            }
            File.Delete(f);
        }

        [Fact]
        public void CounterReservesBlocksAcrossConnections()
        {
            string f = Path.GetTempFileName();
            File.Delete(f);
            using (PnPSQLiteEngine e = new PnPSQLiteEngine())
            {
                e.CreateDatabase(Params(f));
                e.Connect(Params(f), PnPConnectionMode.ReadWrite);
                DataTable t = new DataTable("T");
                // The ISCOUNTER extended property marks Id as a counter column, and GetCounter
                // below needs it.
                t.Columns.Add("Id", typeof(int)).ExtendedProperties[PnPInformationSchema.PROPERTIES_TABLE.ISCOUNTER] = true;
                e.CreateTable(t);
                PnPCounter c = e.GetCounter("T", "Id");
                // Values within one connection are consecutive, starting at 1.
                Assert.Equal(1L, c.NextValue);
                Assert.Equal(2L, c.NextValue);
            }
            using (PnPSQLiteEngine e = new PnPSQLiteEngine())
            {
                e.Connect(Params(f), PnPConnectionMode.ReadWrite);
                // A new engine on the same file starts at 101, not 3: values from 3 to 100 went
                // unused and are skipped, which fits the first connection having reserved a block
                // of 100.
                Assert.Equal(101L, e.GetCounter("T", "Id").NextValue);
            }
            File.Delete(f);
        }

        [Fact]
        public void AlterTableKeepsColumnValuesAndEmptyDeleteKeepsRows()
        {
            string f = Path.GetTempFileName();
            File.Delete(f);
            using (PnPSQLiteEngine e = new PnPSQLiteEngine())
            {
                e.CreateDatabase(Params(f));
                e.Connect(Params(f), PnPConnectionMode.ReadWrite);
                DataTable t = new DataTable("T");
                t.Columns.Add("Id", typeof(int));
                t.Columns.Add("A", typeof(string));
                e.CreateTable(t);
                // A is a text column here, so both values are stored as strings.
                using (var cmd = e.CreateCommand("insert into T (Id, A) values (1, '2.5'), (2, '4')"))
                    cmd.ExecuteNonQuery();
                // Changing A to double keeps the values, converted to numbers: the sum below is
                // 2.5 + 4 = 6.5.
                e.AlterTable("T", new DataColumn("A", typeof(double)));
                // An empty list of Ids deletes nothing, so both rows still count in the sum.
                e.DeleteRows("T", "Id", new LinkedList<int>());
                using (var cmd = e.CreateCommand("select sum(A) from T"))
                    Assert.Equal(6.5, Convert.ToDouble(cmd.ExecuteScalar()));
            }
            File.Delete(f);
        }
    }
}
