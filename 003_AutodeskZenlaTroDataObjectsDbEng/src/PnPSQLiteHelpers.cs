/*
 * Supplies the SQLite pieces that the engine hands out: a counter that issues ids from a
 * per-column counter table in blocks, a formatter that writes string and bool literals, a select
 * command that builds its SQL from a parsed filter, and a file existence check with a time limit.
 * A counter is used by calling Prepare first, which creates its table if needed and loads the
 * stored maximum; after that, NextValue serves numbers from memory and goes back to the table only
 * when a block runs out. Most database steps first call the engine's CheckEngine, so an engine
 * marked corrupt stops work before any SQL runs. Failures are passed to the engine's
 * HandleException and then rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.DataObjects.DbEngine
{
    /// <summary>
    /// Keeps one row in its counter table whose cnt column holds the highest id reserved so far;
    /// m_currcnt and m_maxcnt hold the part of that block that has not yet been handed out.
    /// </summary>
    public class PnPSQLiteCounter : PnPCounter
    {
        internal PnPSQLiteCounter(PnPDbEngine engine, string tabname, string colnanme) : base(engine, tabname, colnanme)
        {
        }

        private void ReleaseManaged()
        {
        }

        public override long NextValue
        {
            get
            {
                // When the block is used up, the next block is reserved. Right after Prepare both
                // fields equal the stored maximum, so the first call always reserves a block.
                if (m_currcnt >= m_maxcnt)
                {
                    GetNextSequence();
                }
                // Returns the current value and then advances it. Example with a stored maximum of
                // 100 and an increment of 50: the block gives 101 through 149, and at 150 the test
                // above reserves a new block that starts at 151.
                long num = m_currcnt;
                long num2 = num;
                m_currcnt = num + 1L;
                return num2;
            }
        }

        public override long CurrentValue
        {
            get
            {
                // This is the next value NextValue will return, not the last one it returned.
                return m_currcnt;
            }
        }

        public override void Prepare()
        {
            // Creating the table before reading from it means a counter on a new column starts
            // from an empty table, which reads as 0.
            Create((PnPSQLiteEngine)m_dbengine, m_tabname, m_colname);
            GetCurrentSequence();
        }

        /// <summary>
        /// Replaces the stored maximum with value, so the next reserved block starts at value + 1.
        /// The block already held in m_currcnt and m_maxcnt is not changed, so values from it are
        /// still handed out until it runs out.
        /// </summary>
        public override void Seed(int value)
        {
            SQLiteCommand sqlitecommand = null;
            bool flag = false;
            PnPSQLiteEngine pnpsqliteEngine = m_dbengine as PnPSQLiteEngine;
            if (pnpsqliteEngine != null)
            {
                pnpsqliteEngine.CheckEngine();
            }
            try
            {
                // Opens a transaction only if none is active, so that the delete and the insert
                // take effect together. A caller's transaction is used as it is, and the caller
                // commits it.
                if (m_dbengine.Transaction == null)
                {
                    m_dbengine.StartTransaction();
                    flag = true;
                }
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                // Deleting every row before the insert keeps the table at a single row, which
                // max(cnt) then reads.
                sqlitecommand.CommandText = string.Format("delete from {0}", m_dbengine.ToIdentifier(CounterName()));
                sqlitecommand.ExecuteNonQuery();
                ((IDisposable)sqlitecommand).Dispose();
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                // The second column is always written as NULL. The int value goes into the SQL
                // text as a number literal.
                sqlitecommand.CommandText = string.Format("insert into {0} values ({1},NULL)", m_dbengine.ToIdentifier(CounterName()), value);
                sqlitecommand.ExecuteNonQuery();
                ((IDisposable)sqlitecommand).Dispose();
                sqlitecommand = null;
                if (flag)
                {
                    m_dbengine.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                // The rollback happens only for a transaction this method opened itself; a
                // caller's transaction is left for the caller to end.
                if (flag)
                {
                    m_dbengine.RollbackTransaction();
                }
                if (pnpsqliteEngine != null)
                {
                    pnpsqliteEngine.HandleException(ex);
                }
                throw ex;
            }
            finally
            {
                if (sqlitecommand != null)
                {
                    ((IDisposable)sqlitecommand).Dispose();
                }
            }
        }

        protected override void GetNextSequence()
        {
            SQLiteCommand sqlitecommand = null;
            PnPSQLiteEngine pnpsqliteEngine = null;
            long num = 0L;
            bool flag = false;
            Exception ex = null;
            pnpsqliteEngine = (m_dbengine as PnPSQLiteEngine);
            if (pnpsqliteEngine != null)
            {
                pnpsqliteEngine.CheckEngine();
            }
            try
            {
                // Works like Seed: the read, the delete and the insert run in one transaction,
                // either the caller's or one that is opened and committed here.
                if (m_dbengine.Transaction == null)
                {
                    m_dbengine.StartTransaction();
                    flag = true;
                }
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                sqlitecommand.CommandText = "select max (cnt) from " + m_dbengine.ToIdentifier(CounterName());
                object obj = sqlitecommand.ExecuteScalar();
                num = 0L;
                // On an empty table max(cnt) gives DBNull, so num stays 0 and the first block
                // starts at 1.
                if (obj != DBNull.Value)
                {
                    num = Convert.ToInt64(obj);
                }
                ((IDisposable)sqlitecommand).Dispose();
                // Reserves num + 1 through num + s_increment. The upper bound is stored below, so
                // the next block, even from another counter object, starts after it.
                m_currcnt = num + 1L;
                m_maxcnt = PnPCounter.s_increment + num;
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                sqlitecommand.CommandText = "delete from " + m_dbengine.ToIdentifier(CounterName());
                sqlitecommand.ExecuteNonQuery();
                ((IDisposable)sqlitecommand).Dispose();
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                // m_maxcnt becomes the new single stored row, which records the whole reserved
                // block as used.
                sqlitecommand.CommandText = "insert into " + m_dbengine.ToIdentifier(CounterName()) + " values (" + m_maxcnt.ToString() + ",NULL)";
                sqlitecommand.ExecuteNonQuery();
                ((IDisposable)sqlitecommand).Dispose();
                sqlitecommand = null;
                if (flag)
                {
                    m_dbengine.CommitTransaction();
                }
            }
            catch (Exception ex2)
            {
                ex = ex2;
                if (flag)
                {
                    m_dbengine.RollbackTransaction();
                }
                if (pnpsqliteEngine != null)
                {
                    pnpsqliteEngine.HandleException(ex);
                }
                throw ex;
            }
            finally
            {
                if (sqlitecommand != null)
                {
                    ((IDisposable)sqlitecommand).Dispose();
                }
            }
        }

        /// <summary>
        /// Only reads the stored maximum and does not reserve anything, so it needs no transaction
        /// of its own. It uses the engine's current transaction if there is one.
        /// </summary>
        protected void GetCurrentSequence()
        {
            SQLiteCommand sqlitecommand = null;
            long num = 0L;
            Exception ex = null;
            PnPSQLiteEngine pnpsqliteEngine = m_dbengine as PnPSQLiteEngine;
            if (pnpsqliteEngine != null)
            {
                pnpsqliteEngine.CheckEngine();
            }
            try
            {
                sqlitecommand = new SQLiteCommand();
                sqlitecommand.Connection = (SQLiteConnection)m_dbengine.Connection;
                sqlitecommand.Transaction = (SQLiteTransaction)m_dbengine.Transaction;
                sqlitecommand.CommandText = "select max (cnt) from " + m_dbengine.ToIdentifier(CounterName());
                object obj = sqlitecommand.ExecuteScalar();
                num = 0L;
                if (obj != DBNull.Value)
                {
                    num = Convert.ToInt64(obj);
                }
                ((IDisposable)sqlitecommand).Dispose();
                // Setting both fields to the maximum marks the in-memory block as empty, so the
                // next NextValue call reserves a fresh block.
                m_currcnt = num;
                m_maxcnt = num;
            }
            catch (Exception ex2)
            {
                ex = ex2;
                if (pnpsqliteEngine != null)
                {
                    pnpsqliteEngine.HandleException(ex);
                }
                throw ex;
            }
            finally
            {
                if (sqlitecommand != null)
                {
                    ((IDisposable)sqlitecommand).Dispose();
                }
            }
        }

        internal static void Create(PnPSQLiteEngine dbengine, string tabname, string colname)
        {
            SQLiteCommand sqlitecommand = null;
            string text = string.Empty;
            Exception ex = null;
            // The table name comes from the table and column names, which gives one counter table
            // per column. An existing table is left as it is, so calling this twice does no harm.
            if (!dbengine.TableExists(PnPCounter.CounterName(tabname, colname)))
            {
                if (dbengine != null)
                {
                    dbengine.CheckEngine();
                }
                text = "Create table " + dbengine.ToIdentifier(PnPCounter.CounterName(tabname, colname));
                // cnt is declared as an autoincrement integer primary key. The counter code always
                // writes cnt explicitly and reads it with max.
                text += "(cnt integer primary key autoincrement,d char (1))";
                sqlitecommand = new SQLiteCommand();
                try
                {
                    sqlitecommand.CommandText = text;
                    sqlitecommand.Connection = (SQLiteConnection)dbengine.Connection;
                    sqlitecommand.Transaction = (SQLiteTransaction)dbengine.Transaction;
                    sqlitecommand.ExecuteNonQuery();
                }
                catch (Exception ex2)
                {
                    ex = ex2;
                    if (dbengine != null)
                    {
                        dbengine.HandleException(ex);
                    }
                    throw ex;
                }
                finally
                {
                    if (sqlitecommand != null)
                    {
                        ((IDisposable)sqlitecommand).Dispose();
                    }
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The return still runs the finally block, so base.Dispose(true) always runs.
                    // The call below is reached only when disposing is false.
                    ReleaseManaged();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }
    }

    public class PnPSQLiteFormatter : PnPSQLFormatter
    {
        protected PnPSQLiteEngine m_dbengine;

        /// <summary>
        /// The engine passes true for the formatter it uses when building its own queries, and
        /// false for the one returned by FilterFormatter.
        /// </summary>
        protected bool m_bInsertParameterValues;

        public PnPSQLiteFormatter(PnPSQLiteEngine engine, bool bInsertParameterValues)
        {
            m_dbengine = engine;
            m_bInsertParameterValues = bInsertParameterValues;
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any quote inside it, so it's becomes
        /// 'it''s'. A null input gives null, not the SQL NULL keyword.
        /// </summary>
        public static string StrToSQLString(string val)
        {
            if (val == null)
            {
                return null;
            }
            string result;
            string arg = "'";
            result = arg;
            result = result + val.Replace("'", "''") + result;
            return result;
        }

        /// <summary>
        /// Writes the words True or False, not 1 or 0.
        /// </summary>
        public static string BoolToSQLString(bool val)
        {
            if (val)
            {
                return "True";
            }
            return "False";
        }
    }

    public class PnPSQLiteSelectCommand : PnPDbSelectCommand
    {
        internal PnPSQLiteSelectCommand(PnPDbEngine dbengine, string tabname, string condition, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy) : base(dbengine, tabname, condition, sellist, bDistinct, orderBy)
        {
        }

        private void ReleaseManaged()
        {
        }

        /// <summary>
        /// Builds the statement text and prepares it. The result is stored in Command, so this must
        /// be called before Command is used.
        /// </summary>
        public override void Prepare()
        {
            DBEngine.CheckEngine();
            PnPQryNode pnpqryNode = ParsedFilter;
            string text = null;
            if (pnpqryNode != null)
            {
                // Each read of FilterFormatter creates a new formatter in non-storage mode. The
                // filter is turned into SQL before the try block, so a failure there is not passed
                // to HandleException.
                PnPSQLFormatter pnpsqlFormatter = m_dbEngine.FilterFormatter;
                text = pnpqryNode.ToSQLString(pnpsqlFormatter);
            }
            StringBuilder stringBuilder = new StringBuilder(16000);
            try
            {
                stringBuilder.Append("select ");
                if (Distinct)
                {
                    stringBuilder.Append("distinct ");
                }
                if (SelectList != null && SelectList.Count != 0)
                {
                    bool flag = false;
                    foreach (string text2 in SelectList)
                    {
                        if (flag)
                        {
                            stringBuilder.Append(",");
                        }
                        stringBuilder.Append(m_dbEngine.ToIdentifier(text2));
                        flag = true;
                    }
                }
                else
                {
                    stringBuilder.Append("*");
                }
                stringBuilder.Append(" from ");
                stringBuilder.Append(m_dbEngine.ToIdentifier(TableName));
                // A filter that gives empty SQL adds no where clause, so the statement selects
                // every row.
                if (!string.IsNullOrEmpty(text))
                {
                    stringBuilder.Append(" where ");
                    stringBuilder.Append(text);
                }
                if (OrderBy != null && OrderBy.Count > 0)
                {
                    stringBuilder.Append(" order by ");
                    bool flag3 = false;
                    foreach (PnPSortItem pnpsortItem in OrderBy)
                    {
                        if (flag3)
                        {
                            stringBuilder.Append(",");
                        }
                        stringBuilder.Append(m_dbEngine.ToIdentifier(pnpsortItem.SortColumn));
                        // Sorting without case, as the engine's GetReader does, keeps the order
                        // the same for both ways of reading.
                        stringBuilder.Append(" collate nocase");
                        if (pnpsortItem.SortDirection == ListSortDirection.Descending)
                        {
                            stringBuilder.Append(" desc");
                        }
                        flag3 = true;
                    }
                }
                // The engine's CreateCommand binds the text to the engine's connection.
                DbCommand dbCommand = m_dbEngine.CreateCommand(stringBuilder.ToString());
                dbCommand.Prepare();
                Command = dbCommand;
            }
            catch (Exception ex)
            {
                DBEngine.HandleException(ex);
                throw ex;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // As in the counter, the return inside try still runs base.Dispose(true), so
                    // base.Dispose(false) runs only when disposing is false.
                    ReleaseManaged();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }
    }

    internal partial class FileExistChecker
    {
        private string m_file;

        private bool m_bExists;

        /// <summary>
        /// Time in milliseconds that FileExists waits for the worker thread, passed to Thread.Join.
        /// </summary>
        private int m_timeout;

        private Thread m_thread;

        public FileExistChecker(string fname, int timeout)
        {
            m_file = fname;
            m_timeout = timeout;
            m_bExists = false;
            m_thread = null;
        }

        public bool FileExists()
        {
            // A null or empty name returns false at once, without starting a thread.
            if (string.IsNullOrEmpty(m_file))
            {
                return false;
            }
            // The check runs as CheckFile on a separate thread, so a slow path cannot block the
            // caller for longer than m_timeout.
            m_thread = new Thread(new ThreadStart(CheckFile));
            m_thread.Start();
            m_thread.Join(m_timeout);
            // The result is whatever m_bExists holds once the wait ends. The constructor sets it
            // to false.
            m_thread.Abort();
            return m_bExists;
        }
    }
}
