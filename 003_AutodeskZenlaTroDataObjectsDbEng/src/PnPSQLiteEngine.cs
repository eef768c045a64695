using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.ExceptionServices;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.DataTypes;
using Autodesk.ZenlaTro.DataObjects.Expression;

using System.Data.SQLite;

namespace Autodesk.ZenlaTro.DataObjects.DbEngine
{
	/// <summary>
  ///  The core class for PnPSQLiteEngine.
  /// </summary>
	public class PnPSQLiteEngine : PnPDbEngine
	{

	  private PnPSQLFormatter	 m_sqlformatter = null;
		private DbTransaction 	m_excltransaction = null;
		private bool            m_sqliteCorrupt = false;

	/// <summary>
	/// Constructor.
	/// </summary>
		public PnPSQLiteEngine()
	  {
      bool bExcepted = true;
	    try
	    {
	      m_sqlformatter = new PnPSQLiteFormatter(this, true/*storage*/);
				m_excltransaction = null;
				m_sqliteCorrupt = false;
	      bExcepted = false;
	    }
	    finally
	    {
	      // If the constructor throws, the base is disposed here, because the caller never gets an
	      // object it could dispose.
	      if (bExcepted == true)
	      {
	        base.Dispose(true/*bDisposing*/);
	      }
	    }
	  }

		/// <summary>
		/// Control passed here if a Dispose(true) has been called AND no exception has been thrown.
		/// </summary>
		private void Cp()
		{
		}

		/// <summary>
		/// Create the database.
		/// </summary>
		/// <param name="dbparams">Dictionary containing the keys and values, 
		/// as specified on https://www.connectionstrings.com/sqlite-net-provider/
		/// </param>
		/// <returns></returns>
		public override bool CreateDatabase(Dictionary<string, object> dbparams)
		{
			if (dbparams == null)
			{
				throw new NullReferenceException();
			}

			//  Determine the name of the database file
			string dbfilename = string.Empty;

			//  Use the data source, if specified
			if (dbparams.ContainsKey("Data Source"))
			{
				dbfilename = Convert.ToString(dbparams["Data Source"]);
			}

			//  Without a file name no database can be created
			if (string.IsNullOrEmpty(dbfilename) == true)
			{
				throw PnPException.Create(PnPCompletionStatus.NoDatabaseFileName);
			}

			//  Create the sqlite database
			SQLiteConnection.CreateFile(dbfilename);
			
			return true;
		}

		/// <summary>
		/// Delete the database file.
		/// </summary>
		public override void DropDatabase()
		{
			string dbname = base.DbName;

			// The connection is closed before the file is deleted, because File.Delete fails on a
			// file that is still held open.
			Disconnect();

			File.Delete(dbname);
		}

		/// <summary>
		/// Returns database file name necessary to create or destoy the database.
		/// </summary>
		/// <param name="params">Dictionary used to open database.</param>
		/// <returns>File name.</returns>
		public override string DatabaseFileName(Dictionary<string, object> @params)
		{
			string dbfilename = string.Empty;

			//  Use the data source, if specified
			if (@params.ContainsKey("Data Source"))
			{
				dbfilename = Convert.ToString(@params["Data Source"]);
			}
			return dbfilename;
		}

		/// <summary>
		/// Connect to the database manager.
		/// </summary>
		private void Connect(string connstring, PnPConnectionMode mode)
		{
			if (IsConnected == true)
			{
				throw PnPException.Create(PnPCompletionStatus.AlreadyConnected);
			}

			bool bexcepted = false;
			SQLiteCommand sqlc = null;
			SQLiteConnection odbcconn = null;

			try
			{
				base.Mode = mode;

				odbcconn = new SQLiteConnection();
				odbcconn.ConnectionString = connstring;
				//  The call can generate an SQLite exception.
				odbcconn.Open();
				bexcepted = true;

        base.Connection = odbcconn as SQLiteConnection;

				//  Set performance related items for the database
				sqlc = new SQLiteCommand();
				sqlc.Connection = (SQLiteConnection)base.Connection; 
				//  Adjust the cache size as described in https://www.sqlite.org/pragma.html#pragma_cache_size
				//  Current cache is 20000 X 1.5K= 30megs
				sqlc.CommandText = "Pragma cache_size = 20000";
				sqlc.ExecuteNonQuery();
				sqlc.Dispose();
			}
			catch(SQLiteException sqlex)
			{
				NoteCorrupt(sqlex);
				if (bexcepted == true && odbcconn != null)
				{
					odbcconn.Close();
					odbcconn.Dispose();
				}
				throw sqlex;
			}
		}

		/// <summary>
		/// Connect to the database manager.
		/// </summary>
		public override void Connect(Dictionary<string, object> dbparams, PnPConnectionMode mode)
		{
			string dbfilename = String.Empty;

			if (dbparams.ContainsKey("Data Source") == true)
			{
				dbfilename = Convert.ToString(dbparams["Data Source"]);
			}
			//  Make sure the file exists
			if (File.Exists(dbfilename) == false)
			{
				StringDictionary sysinfo = new StringDictionary();
				sysinfo.Add("FileName", dbfilename);
				throw PnPException.Create(PnPCompletionStatus.DatabaseOpenFailed, null, sysinfo);
			}

			//  Normalize the connectionstring on the full path
			SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
			// Pooling is turned off, so Close in the transaction methods really releases the file,
			// and a dropped database file is not held open.
			builder.Pooling = false;
			builder.DataSource = dbfilename;
			Connect(builder.ConnectionString, mode);

			FileInfo fi = new FileInfo(dbfilename);
			base.DbName = fi.FullName;
		}

		/// <summary>
		/// Connect to the database in the default mode.
		/// </summary>
		/// <param name="dbparams"></param>
		public override void Connect(Dictionary<string, object> dbparams)
		{
			//  Note when calling engine directly, defalt mode is Readonly.
			Connect(dbparams, PnPConnectionMode.ReadOnly);
		}

		/// <summary>
		/// Start a transaction. For SQLite it must be Serializable
		/// </summary>
		/// <param name="isolationLevel">Isolation level for this transaction.</param>
		public override void StartTransaction(IsolationLevel isolationLevel)
		{
      // Every requested level is mapped to Serializable.
      IsolationLevel sqliteisolevel = IsolationLevel.Serializable;

			isolationLevel = sqliteisolevel;

			//  Now call the base.
			base.StartTransaction(isolationLevel);
		}

	  /// <summary>
		/// Start transaction
		/// </summary>
		public override void StartTransaction()
	  {
			CheckEngine();

	    try
	    {
				// Outside a transaction the connection is closed and reopened before the
				// serializable transaction starts, so each transaction begins on a freshly opened
				// connection.
				if (base.Transaction == null)
				{
					base.Connection.Close();
					base.Connection.Open();
				}
				
				base.StartTransaction(IsolationLevel.Serializable);
			}
			catch (Exception ex)
	    {
	      HandleException(ex);
				throw ex;
	    }
	  }

		/// <summary>
		/// Commit transaction.
		/// </summary>
		public override void CommitTransaction()
	  {
			CheckEngine();

			try
			{
				base.CommitTransaction();
				// The connection is reopened only when the base commit has left no transaction
				// active. Commit and rollback cycle it the same way as the start does.
				if (base.Transaction == null)
				{
					base.Connection.Close();
					base.Connection.Open();
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw ex;
			}
	  }

		/// <summary>
		/// Roll back transaction.
		/// </summary>
	  public override void RollbackTransaction()
	  {
	    try
	    {
				base.RollbackTransaction();
	      if (base.Transaction == null)
	      {
	        base.Connection.Close();
	        base.Connection.Open();
	      }
			}
			catch (Exception ex)
	    {
	      this.HandleException(ex);
				throw ex;
	    }
	  }

		/// <summary>
		/// Gets flag if this is a local database or not.
		/// </summary>
		public override bool IsLocalDatabase
		{
			get
			{
				bool bret = !this.IsNetworkFile(base.DbName);
				return bret;
			}
		}

		/// <summary>
		/// Gets flag indicating if the database is a server data base
		/// </summary>
		public override bool IsServerDbms
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Create a select command object.
		/// </summary>
		/// <param name="tabname"></param>
		/// <param name="condition"></param>
		/// <param name="sellist"></param>
		/// <param name="bDistinct"></param>
		/// <param name="orderBy"></param>
		/// <returns></returns>
		public override PnPDbSelectCommand CreateSelectCommand(string tabname, string condition, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy)
		{
			CheckEngine();

			return new PnPSQLiteSelectCommand(this, tabname, condition, sellist, bDistinct, orderBy);
		}


		/// <summary>
		/// Get a data reader.
		/// </summary>
		public override IDataReader GetReader(string tabname, string pkname, LinkedList<int> rowids, PnPSelectFilter filter, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy)
		{
			CheckEngine();

			StringBuilder sqlstr = new StringBuilder(16000);
			SQLiteCommand sqlc = null;
			SQLiteDataReader sqlr = null;

			try
			{
				//  When we have a requirement for a specific set of PK values, do not look any further
				if (rowids != null && rowids.Count == 0)
				{
					return null;
				}

				//   select col1,col2 from where
				sqlstr.Append("select ");
				if (bDistinct == true)
				{
					sqlstr.Append("distinct ");
				}

				//  Handle specific column selection, since we do no longer have Oracle type CLOB and BLOB restrictions.
				if (sellist != null && sellist.Count != 0)
				{
					bool bcomma = false;
					foreach (string sname in sellist)
					{
						if (bcomma == true)
						{
							sqlstr.Append(",");
						}
						sqlstr.Append(ToIdentifier(sname));
						bcomma = true;
					}
				}
				else
				{
					sqlstr.Append("*");
				}
				//  Optional "where" clause
				sqlstr.Append(" from ");
				sqlstr.Append(ToIdentifier(tabname));
				bool bWhere = false;

				//  Build the WHERE for PkList e.g. select * from table where rowidx in (3,5,6,9,...)
				if (rowids != null && rowids.Count > 0 && string.IsNullOrEmpty(pkname) == false)
				{
					sqlstr.Append(" where ");
					AppendPkCondition(sqlstr, pkname, rowids);
					bWhere = true;
				}
				// The filter joins the key list with "and", so both must match. Example: where
				// "ROWIDX" in (3,5) and <filter>.
				if (filter != null && filter.Expression != null)
				{
					string wherelist = null;
					wherelist = filter.Expression.ToSQLString(m_sqlformatter);
					if (bWhere == true)
					{
						sqlstr.Append(" and ");
						sqlstr.Append(wherelist);
					}
					else
					{
						sqlstr.Append(" where ");
						sqlstr.Append(wherelist);
						bWhere  = true;
					}
				}

				//  Handle sorting
				if (orderBy != null && orderBy.Count > 0)
				{
					bool bComma = false;

					sqlstr.Append(" order by ");
					foreach (PnPSortItem item in orderBy)
					{
						if (bComma == true)
						{
							sqlstr.Append(",");
						}
						else
						{
							bComma = true;
						}

						sqlstr.Append(ToIdentifier(item.SortColumn));
						//  Use a nocase collate
						sqlstr.Append(" collate nocase");
						if (item.SortDirection == ListSortDirection.Descending)
						{
							sqlstr.Append(" desc");
						}
					}
				}
				sqlc = new SQLiteCommand(sqlstr.ToString(), (SQLiteConnection)this.Connection);
				sqlc.Transaction = (SQLiteTransaction)this.Transaction;
				//  Called to minimize interop marshaling overhead.
				sqlc.Prepare();
				sqlr = sqlc.ExecuteReader();
			}
			catch (SQLiteException sqlex)
			{
				HandleException(sqlex);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}

			// The command is disposed here while the reader it produced is handed back to the
			// caller. If HandleException returns without throwing, the result is null.
			if (sqlc != null)
			{
				sqlc.Dispose();
			}

			return sqlr;
		}

		/// <summary>
		/// Determines if the specified table has a any rows.
		/// </summary>
		public override bool TableHasRows(string tabname)
		{
			SQLiteCommand sqlc = null;
			object countobj = null;
			System.Exception myex = null;
			SQLiteException odbcex = null;

			//  Abort this thread if we are in the wrong state
			CheckEngine();
	
			try
			{
				StringBuilder sqlstr = new StringBuilder(16000);
				sqlstr.Append("select count (*) from ");
				sqlstr.Append(ToIdentifier(tabname));
				sqlc = new SQLiteCommand(sqlstr.ToString(), (SQLiteConnection)this.Connection);
				sqlc.Transaction = (SQLiteTransaction)this.Transaction;
				//  Called to minimize interop marshaling overhead.
				sqlc.Prepare();
				countobj = sqlc.ExecuteScalar();
				// ExecuteScalar returning null or DBNull, or an error that HandleException does
				// not rethrow, falls through to the final return of false.
				if (countobj != null && countobj != DBNull.Value)
				{
					//  Return true if there are any rows, false otherwise
					return ((Convert.ToInt32(countobj) > 0) ? true : false);
				}
			}
			catch (SQLiteException sqlex)
			{
				odbcex = sqlex;
				HandleException(odbcex);
			}
			catch (System.Exception ex)
			{
				myex = ex;
				HandleException(myex);
			}

			if (sqlc != null)
			{
				sqlc.Dispose();
			}

			return false;
		}

		/// <summary>
		/// Get a data reader.
		/// </summary>
		public override IDataReader GetViewReader(string tabname, string pkname, LinkedList<int> rowids, PnPSelectFilter filter, StringCollection sellist, bool bDistinct, List<PnPSortItem> orderBy)
		{
			CheckEngine();

			//  Transform table name into view name
			string viewname = MakeViewName(tabname);

			return GetReader(viewname, pkname, rowids, filter, sellist, bDistinct, orderBy);
		}

		/// <summary>
		/// Delete rows from a table.
		/// </summary>
		public override void DeleteRows(string tabname, string pkname, LinkedList<int> rowids)
		{
			CheckEngine();

			StringBuilder sqlstr = new StringBuilder(16000);
			SQLiteCommand sqlc = null;

			try
			{
				//  An empty list of PK values selects no rows, so there is nothing to delete
				if (rowids != null && rowids.Count == 0)
				{
					return;
				}

				//   delete from table where condition
				sqlstr.Append("delete from ");
				sqlstr.Append(ToIdentifier(tabname));
				bool bWhere = false;
				
				//  Build the WHERE for PkList e.g. delete from table where rowidx in (3,5,6,9,...)
				if (rowids != null && rowids.Count > 0 && string.IsNullOrEmpty(pkname) == false)
				{
					sqlstr.Append(" where ");
					AppendPkCondition(sqlstr, pkname, rowids);
					bWhere = true;
				}
				sqlc = new SQLiteCommand(sqlstr.ToString(), (SQLiteConnection)this.Connection);
				sqlc.Transaction = (SQLiteTransaction)this.Transaction;
				//  Called to minimize interop marshaling overhead.
				sqlc.Prepare();
				int result = sqlc.ExecuteNonQuery();
			}
			catch (SQLiteException sqlex)
			{
				HandleException(sqlex);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				if (sqlc != null)
				{
					sqlc.Dispose();
				}
			}
		}

		/// <summary>
		/// Create a table.
		/// </summary>
		public override void CreateTable(DataTable tab)
		{
			CheckEngine();

			CreateTableInternal(tab, false);
		}

		/// <summary>
		/// Create table and definition for the view.
		/// </summary>
		public override void CreateTable(DataTable tab, DataTable basetable)
		{
			CheckEngine();

			CreateTableInternal(tab, false);
			CreateViewDefinition(tab, basetable);
		}

		/// <summary>
		/// Drop table and view.
		/// </summary>
		/// <param name="tabname">Name of table</param>
		public override void DropTable(string tabname)
		{
			CheckEngine();

			// The view is dropped only when the base table exists. Both drops go through
			// AlterTableSQL, which skips its statement when the named table or view does not
			// exist.
			if (TableExists(tabname) == true)
			{
				string sql = "Drop table " + ToIdentifier(tabname);
				AlterTableSQL(tabname, sql);

				//  Drop the view, for the base table, as well.
				string viewname = MakeViewName(tabname);
				string viewsql = "drop view " + ToIdentifier(viewname);
				AlterTableSQL(viewname, viewsql);
			}
		}

		/// <summary>
		/// Create an index.
	  /// </summary>
	  public override void CreateIndex(string inxname, string tabname, StringCollection cols)
	  {
			CheckEngine();

			// No space is written before "on"; the closing quote of the index name separates the
			// tokens in the SQLite grammar.
			string sql = "create index " + ToIdentifier(inxname) + "on " + ToIdentifier(tabname) + " (";
			//  Add columns
			int i = 0;
			foreach (string colname in cols)
			{
				if (i > 0)
				{
					sql = sql + ",";
				}
				sql = sql + ToIdentifier(colname);
				i = i + 1;
			}
			sql = sql + ")";
			AlterTableSQL(string.Empty, sql);
		}

		/// <summary>
		/// Drop an index.
	  /// </summary>
		public override void DropIndex(string tabname, string idxname)
		{
			CheckEngine();

			string sql = "drop index " + ToIdentifier(idxname);
			AlterTableSQL(string.Empty, sql);
		}

		/// <summary>
		/// Compacting a database file is not done for SQLite; does nothing.
		/// </summary>
		internal void CompactDatabase(string dbname, LinkedList<KeyValuePair<string, string>> counters)
	  {
		}

		/// <summary>
		/// Compacting the database is not done for SQLite; does nothing.
	  /// </summary>
		public override void CompactDatabase(LinkedList<KeyValuePair<string, string>> counters)
	  {
		}

	  /// <summary>
		/// Backing up the database is not done for SQLite; does nothing.
		/// </summary>
		public override void BackupDatabase()
	  {
		}

		/// <summary>
		/// Check if a table exists.
	  /// </summary>
	  public override bool TableExists(string tabname)
	  {
			CheckEngine();

			try
			{
				//  Return TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME and TABLE_TYPE (TABLE or VIEW)
				string[] restrictions = { null,null,tabname,null };

				//  Query our schema
				DataTable tables = ((SQLiteConnection)this.Connection).GetSchema("TABLES", restrictions);

				if (tables.Rows.Count > 0)
				{
					//  Table exists
					return true;
				}
				else
				{
					//  Is this a view?
					tables = ((SQLiteConnection)base.Connection).GetSchema("VIEWS", restrictions);
					return ((tables.Rows.Count > 0) ? true : false);
				}
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
				throw ex;
			}
	  }

	  /// <summary>
	  /// Check if an index exists.
		/// </summary>
	  public override bool IndexExists(string idxname, string tabname)
	  {
			CheckEngine();

			SQLiteCommand cmd = null;
			SQLiteDataReader reader = null;

			try
			{
				cmd = ((SQLiteConnection)this.Connection).CreateCommand();
				// index_info returns one row per indexed column, so at least one row means the
				// index exists.
				cmd.CommandText = string.Format("PRAGMA Index_INFO ({0})", ToIdentifier(idxname));
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				reader = cmd.ExecuteReader();
				return reader.Read();
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				if (reader != null)
				{
					reader.Dispose();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			return false;
	  }

	  /// <summary>
	  /// Default filter formatter.
	  /// </summary>
	  public override PnPSQLFormatter FilterFormatter
	  {
	    get
	    {
	      // A new formatter is returned on each access, in non-storage mode. The storage-mode
	      // formatter held in the field is used for filters in GetReader.
	      return new PnPSQLiteFormatter(this, false /*non-storage mode*/);
	    }
	  }

	  /// <summary>
		/// Creates a command object.
	  /// </summary>
	  /// <param name="commandText">The text of command object</param>
		/// <returns></returns>
	  public override DbCommand CreateCommand(string commandText)
	  {
	    return new SQLiteCommand(commandText, (SQLiteConnection)this.Connection);
	  }

		/// <summary>
		/// Create a view definition for table to enable dual table transactions.
		/// </summary>
		public override void CreateViewDefinition(DataTable tab, DataTable basetab)
		{
			CheckEngine();
		
			//  Example where tablename = STRUCT_FS_INFO_1
			//  select STRUCT_FS_INFO_1.*, STRUCT_FS_INFO_1_PNP.FS_STRUCTURETYPE,STRUCT_FS_INFO_1_PNP.FS_NORMALRISE from STRUCT_FS_INFO_1, STRUCT_FS_INFO_1_PNP where STRUCT_FS_INFO_1.ROWIDX = STRUCT_FS_INFO_1_PNP.ROWIDX

			string viewname = MakeViewName(tab.TableName);
			string basetabname = null;
			int i;
			DataColumn col;
			bool needcomma;

			DataColumn[] pkey = tab.PrimaryKey;
			// With a base table, the view joins the base table's own view by name (its name plus
			// "_PNP") and takes all of its columns through ".*".
			if (basetab != null)
			{
				basetabname = MakeViewName(basetab.TableName);
			}
			string sql = "create view " + ToIdentifier(viewname) + " as select ";

			needcomma = false;
			if (basetab != null)
			{
				//  Append base columns 
				sql = sql + ToIdentifier(basetabname) + ".*";
				needcomma = true;
			}
			if (0 < tab.Columns.Count)
			{
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					col = tab.Columns[i];
					//  In case of a master/slave situation we already have this column
					//  from the base table.
					if (basetab != null == true && IsPrimaryKey(tab, col) == true)
					{
						continue;
					}

					//  Make sure that AlterTable has created this column before it!
					if (ColumnExists(tab.TableName, col.ColumnName) == false)
					{
						continue;
					}
					//  Append this column to the definition only if it has already been 
					//  added to the table.
					if (needcomma == true)
					{
						sql = sql + ",";
					}
					string sitem = ToIdentifier(col.ColumnName);
					sql = sql + ToIdentifier(tab.TableName) + "." + ToIdentifier(col.ColumnName);
					sql = sql + " " + sitem;
					needcomma = true;
				}
			}
			//  Beware that this could be appended no columns 
			if (needcomma == true)
			{
				sql = sql + " from ";
				sql = sql + ToIdentifier(tab.TableName);
				if (basetab != null)
				{
					sql = sql + "," + ToIdentifier(basetabname);
					sql = sql + " where ";
					for (i = 0; i < pkey.Length; ++i)
					{
						if (i > 0)
						{
							sql = sql + " and ";
						}
						sql = sql + ToIdentifier(basetabname) + "." + ToIdentifier(pkey[i].ColumnName);
						sql = sql + "=";
						sql = sql + ToIdentifier(tab.TableName) + "." + ToIdentifier(pkey[i].ColumnName);
					}
				}
				// The view is created only when the table, and the base view if one is named,
				// already exist.
				if (TableExists(tab.TableName) == true)
				{
					if (string.IsNullOrEmpty(basetabname) == true || TableExists(basetabname) == true)
					{
						AlterTableSQL(string.Empty, sql);
					}
				}
			}
		}

	  /// <summary>
		/// Drop definition for view.
	  /// </summary>
		public override void DropViewDefinition(DataTable tab, DataTable basetable)
	  {
			Exception myex = null;

			CheckEngine();

			try
			{
				string viewname = MakeViewName(tab.TableName);
				string viewsql = "drop view " + ToIdentifier(viewname);
				AlterTableSQL(string.Empty, viewsql);
			}
			catch (Exception ex)
			{
				myex = ex;
				HandleException(myex);
			}
		}

		/// <summary>
		/// Convert a column name to a valid identifier. Beware that very long;oooongggg;names and;other;
		/// strange chaaaaracters;;;;;;; cause trouble. Always make your life easy and adhere to the
		/// actual Oracle naming convention.
		/// </summary>
		public override string ToIdentifier(string colname)
		{
			//  SQLite uses double quotes
			string sqlif = "\"";
			// Embedded double quotes are doubled. For example, a"b becomes "a""b".
			string name = (colname != null) ? colname.Replace(sqlif, sqlif + sqlif) : colname;

			return sqlif + name + sqlif;
		}

		/// <summary>
		/// Make the view name for the specified physical table.
		/// </summary>
		public override string MakeViewName(string tabName)
		{
			return tabName + "_PNP";
		}

	  /// <summary>
	  /// Make a unique parameter name for an underlying provider like Oracle.
	  /// </summary>
	  public override string MakeParameterName(string colname)
	  {
	    //  Avoid spaces in the name and make sure it is starting with an @ sign as required by .NET
	    colname = colname.Replace(' ', '_');
	    return "@" + colname;
	  }

		/// <summary>
		/// Convert a column type to a sqlite type.
		/// </summary>
		public override string TypeToSQLString(DataColumn col)
		{
			Type type = col.DataType;
			TypeCode code = Type.GetTypeCode(type);

			switch (code)
			{
				case TypeCode.Object:
				{
					//  The object is not specified enough. Let this fall through to the 
					//  exception being thrown.
					if (type == typeof(RowVersion))
					{
						return "integer";
					}
					break;
				}
				case TypeCode.Boolean:
				{
					return "bit";
				}
				case TypeCode.Byte:
				{
					return "tinyint";
				}
				// Decimal is stored as double, while TypeToDbType maps it to DbType.Decimal.
				case TypeCode.Decimal:
				{
					return "double";
				}
				case TypeCode.Double:
				{
					return "double";
				}
				// Char is stored as smallint and bound as Int16 in TypeToDbType.
				case TypeCode.Char:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				{
					return "smallint";
				}
				case TypeCode.Int32:
				case TypeCode.UInt32:
				{
					return "int";
				}
				case TypeCode.Int64:
				{
					return "integer";
				}
				case TypeCode.Single:
				{
					return "float";
				}
				case TypeCode.String:
				{
					//  Check if there is a length specification so we can create a varchar
					if (col.MaxLength < 4000)
					{
						int len = ((col.MaxLength <= 4000 && col.MaxLength > 0) ? col.MaxLength : 4000);
						return "VarChar (" + len + ") collate nocase";
					}
					else
					{
						//  Use a memo field
						return "Char collate nocase";
					}
				}
				default:
				{
					break;
				}
			}
			if (type == typeof(Guid))
			{
				return "GUID";
			}
			//  Exit the method through an exception - we should not end up here
			throw PnPException.Create(PnPCompletionStatus.NotSupportedDataType);
		}

		/// <summary>
		/// Create a command parameter object.
		/// </summary>
		public override DbParameter MakeParameter(string name, Type type, int len)
		{
	    SQLiteParameter dbparam = null;
			if (len  <= 0)
			{
				dbparam = new SQLiteParameter(MakeParameterName(name), TypeToDbType(type));
			}
			else
			{
				dbparam = new SQLiteParameter(MakeParameterName(name), TypeToDbType(type), len);
			}
	    return dbparam;
		}

		/// <summary>
		/// Alter a table where only the column name has been specified. In that case the column
		/// datatype must already exist. In the case of SQLite we need to recreate the column list
		/// every time, since sqlite does not accept "alter table add column" statements with
		/// NOT Null or default constraints as of 30.Jun.2016. Therefore we drop the table and
		/// re- create the table and its definition. 
		/// </summary>
		public override void AlterTable(string tabname, string colname)
		{
			//  This call is ignored, since the column data type must already exist and thus no
			//  add column statement is possible.
		}

		/// <summary>
		/// Add a column to the table if not yet existing. If the column exists already, the table
		/// is recreated with the new column type, its data copied and its indexes rebuilt.
		/// </summary>
		public override void AlterTable(string tabname, DataColumn col)
		{
			CheckEngine();

			// A missing column is added with a plain "alter table add". An existing column takes
			// the rebuild path instead, because its type can only change by recreating the table.
			if (ColumnExists(tabname, col.ColumnName) == false)
			{
				string cmd = "Alter table " + ToIdentifier(tabname);
				cmd = cmd + " add ";
				cmd = cmd + ToIdentifier(col.ColumnName) + " " + TypeToSQLString(col);
				AlterTableSQL(tabname, cmd);
			}
			else
			{
				//  SQLite does not support the add column with null/default constraint.
				string schemacmd = string.Format("pragma table_info ({0})", ToIdentifier(tabname));
				SQLiteCommand cmd = null;
				SQLiteDataReader reader = null;
				StringCollection idx_cmds = new StringCollection();
				StringBuilder createcmd = new StringBuilder(1024);
				createcmd.Append(string.Format("Create table {0}(", ToIdentifier(tabname)));
				StringBuilder colnames = new StringBuilder(1024);

				try
				{
					cmd = new SQLiteCommand(schemacmd, (SQLiteConnection)this.Connection);
					cmd.Transaction = (SQLiteTransaction)this.Transaction;
					reader = cmd.ExecuteReader();
					bool comma = false;
					string pkdef = null;
					while (reader.Read() == true)
					{
						string colname = (string)reader["name"];
						string typedesc = (string)reader["type"];
						bool pkflag = Convert.ToBoolean(reader["pk"]);

						if (comma == false)
						{
							comma = true;
						}
						else
						{
							createcmd.Append(",");
						}

						// The column is matched without regard to case, so "Size" replaces the
						// type of an existing "SIZE". That column keeps its old name in the create
						// statement and gets the type from TypeToSQLString.
						if (string.Compare(colname, col.ColumnName, true) == 0)
						{
							typedesc = TypeToSQLString(col);
						}
						if (colnames.Length > 0)
						{
							colnames.Append(",");
						}
						colnames.Append(ToIdentifier(colname));
						createcmd.Append(string.Format("{0} {1}", ToIdentifier(colname), typedesc));
						if (pkflag == true)
						{
							if (pkdef == null)
							{
								pkdef = ToIdentifier(colname);
							}
							else
							{
								pkdef += "," + ToIdentifier(colname);
							}
						}
					}
					// Key columns are gathered across all rows and emitted once as a table-level
					// Primary Key clause. For key columns A and B this gives "Primary Key
					// ("A","B")".
					if (pkdef != null)
					{
						createcmd.Append(",");
						createcmd.Append(string.Format("Primary Key ({0})", pkdef));
					}
					createcmd.Append(")");
					reader.Close();
					reader.Dispose();
					reader = null;
					//  Now the index definitions
					cmd.CommandText = string.Format("pragma index_list({0})", ToIdentifier(tabname));
					cmd.Transaction = (SQLiteTransaction)this.Transaction;
					reader = cmd.ExecuteReader();
					while (reader.Read() == true)
					{
						string idxname = (string)reader["name"];
						bool unique = Convert.ToBoolean(reader["unique"]);
						string indexcmd = MakeCreateIndexText(tabname, idxname, unique);
						idx_cmds.Add(indexcmd);
					}
					reader.Close();
					reader.Dispose();
					reader = null;
				}
				catch (Exception ex)
				{
					HandleException(ex);
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
						reader.Dispose();
					}
					if (cmd != null)
					{
						cmd.Dispose();
					}
				}

				//  Assemle the drop, create and insert commands
				string temptablename = string.Format("__temp__{0}", tabname);
				// Rebuild order matters: rename the old table, create the new one under the
				// original name, copy the rows, drop the renamed copy, then recreate the indexes.
				// Indexes are recreated last because they follow the table through the rename and
				// are dropped with it.
				string renamesql = string.Format("ALTER TABLE {0} RENAME TO {1}", ToIdentifier(tabname), ToIdentifier(temptablename));
				string createsql = createcmd.ToString();
				// The new table has every column, and the insert lists every column, so the altered
				// column receives the old values, converted to the affinity of its new type.
				string insertsql = string.Format("insert into {0} ({1}) select {2} from {3}", ToIdentifier(tabname), colnames.ToString(), colnames.ToString(), ToIdentifier(temptablename));
				string dropsql = string.Format("drop table {0}", ToIdentifier(temptablename));

				//  Execute sequentially...
				SQLiteConnection conn = (SQLiteConnection)this.Connection;
				SQLiteTransaction trans = (SQLiteTransaction)this.Transaction;
				
				cmd = conn.CreateCommand();

				try
				{
					cmd.CommandText = renamesql;
					cmd.Transaction = trans;
					cmd.ExecuteNonQuery();
					cmd.CommandText = createsql;
					cmd.Transaction = trans;
					cmd.ExecuteNonQuery();
					cmd.CommandText = insertsql;
					cmd.Transaction = trans;
					cmd.ExecuteNonQuery();
					cmd.CommandText = dropsql;
					cmd.Transaction = trans;
					cmd.ExecuteNonQuery();
					foreach (string scmd in idx_cmds)
					{
						if (string.IsNullOrEmpty(scmd) == false)
						{
							cmd.CommandText = scmd;
							cmd.Transaction = trans;
							cmd.ExecuteNonQuery();
						}
					}
				}
				catch (Exception ex)
				{
					HandleException(ex);
				}
				finally
				{
					if (cmd != null)
					{
						cmd.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Determines if a column exists in a table.
		/// </summary>
		public override bool ColumnExists(string tabname, string colname)
		{
			CheckEngine();

			try
			{
				string[] restrictions = { null, null, tabname, colname };
				DataTable columns = ((SQLiteConnection)this.Connection).GetSchema("COLUMNS", restrictions);
				return ((columns.Rows.Count > 0) ? true : false);
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Gets value to control the use of update select commands.
		/// </summary>
		public override bool UpdateSelect
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Marks the engine corrupt when SQLite reports a corrupt file or one that is no database.
		/// </summary>
		public override void HandleException(Exception ex)
		{
			NoteCorrupt(ex as SQLiteException);
			base.HandleException(ex);
		}

		private void NoteCorrupt(SQLiteException sqlex)
		{
			if (sqlex != null && (sqlex.ResultCode == SQLiteErrorCode.Corrupt || sqlex.ResultCode == SQLiteErrorCode.NotADb))
			{
				m_sqliteCorrupt = true;
			}
		}

		/// <summary>
		/// Abort this thread if we are in the wrong state.
		/// </summary>
		public override void CheckEngine()
		{
			if (m_sqliteCorrupt == true)
			{
				throw PnPException.Create(PnPCompletionStatus.DatabaseFileCorrupt);
			}
		}

		private DbType TypeToDbType(DataColumn col)
		{
			return TypeToDbType(col.DataType);
		}

		/// <summary>
		/// Convert a local type to an DbType.
		/// </summary>
		public DbType TypeToDbType(Type type)
		{
			TypeCode code = Type.GetTypeCode(type);

			switch (code)
			{
				case TypeCode.Boolean:
				{
					return DbType.Boolean;
				}
				case TypeCode.Char:
				{
					return DbType.Int16;
				}
				case TypeCode.Byte:
				{
					return DbType.Byte;
				}
				case TypeCode.Int16:
				{
					return DbType.Int16;
				}
				case TypeCode.UInt16:
				{
					return DbType.UInt16;
				}
				case TypeCode.Int32:
				{
					return DbType.Int32;
				}
				case TypeCode.UInt32:
				{
					return DbType.UInt32;
				}
				case TypeCode.Int64:
				{
					return DbType.Int64;
				}
				case TypeCode.Single:
				{
					return DbType.Single;
				}
				case TypeCode.Double:
				{
					return DbType.Double;
				}
				case TypeCode.Decimal:
				{
					return DbType.Decimal;
				}
				case TypeCode.String:
				{
					return DbType.String;
				}
				default:
				{
					break;
				}
			}

			if (type == typeof(Autodesk.ZenlaTro.DataObjects.DataTypes.RowVersion))
			{
				return DbType.Int64;
			}
			if (type == typeof(System.Guid))
			{
				return DbType.Guid;
			}

			//  We are hitting an unsupported data type
			throw PnPException.Create(PnPCompletionStatus.NotSupportedDataType);
		}

		/// <summary>
		/// Create a generic adpater.
		/// </summary>
		protected override DbDataAdapter CreatePnPGenericAdapter(DataTable tab)
		{
			string sql = null;
			SQLiteCommand cmd = null;
			DataColumn[] pkey;
			SQLiteDataAdapter dtap;
			int i;
			DataColumn col;
			Exception myex = null;
			DataColumn pkcol = null;
			pkey = null;

			CheckEngine();

			try
			{
				dtap = new SQLiteDataAdapter();
				dtap.RowUpdating += new EventHandler<System.Data.Common.RowUpdatingEventArgs>(RowUpdating);
				dtap.RowUpdated += new EventHandler<System.Data.Common.RowUpdatedEventArgs>(RowUpdated);

				//  We are using SQLiteDataAdapter since in case the driver has not been written
				//  properly an exception will be raised. The UpdateLine method is determining this and
				//  causes us to write each row one by one.
				dtap.ContinueUpdateOnError = false;
	
				//  BUILD SELECT COMMAND
				sql = string.Empty;
				sql = "select * from " + ToIdentifier(tab.TableName);
				cmd = new SQLiteCommand(sql, (SQLiteConnection)this.Connection);
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				dtap.SelectCommand = cmd;

				//  BUILD UPDATE COMMAND
				sql = "update " + ToIdentifier(tab.TableName) + " set ";
				bool bcomma = false;
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					pkcol = tab.Columns[i];
					//  Skip the primary keys.
					if (IsPrimaryKey(tab, pkcol) == true)
					{
						continue;
					}
					if (bcomma == true)
					{
						sql = sql + ",";
					}
					bcomma = true;
					sql = sql + ToIdentifier(pkcol.ColumnName);
					sql = sql + "=";
					// Data parameters are named by column position (@D0, @D1...), so the same name
					// is used in update and insert. Key columns are skipped in the update, which
					// leaves gaps in the numbering.
					sql = sql + MakeParameterName("D"+i);
				}
				//  Get the DataTable primary key
				pkey = tab.PrimaryKey;
				//  Add a WHERE clause anyways to make sure we have the proper primary key          
				if (pkey != null && pkey.Length > 0)
				{
					sql = sql + " where ";
					for (i = 0; i < pkey.Length; ++i)
					{
						pkcol = pkey[i];
						if (i > 0)
						{
							sql = sql + " and ";
						}
						sql = sql + ToIdentifier(pkcol.ColumnName);
						sql = sql + "=";
						// Key parameters take their values from the Original row version, so a row
						// whose key changed is still found by its old key.
						sql = sql + MakeParameterName("K"+i) + "Original";
					}
				}

				//  BUILD UPDATE COMMAND
				cmd = new SQLiteCommand();
				cmd.Connection = (SQLiteConnection)this.Connection;
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;
				//  Add all columns (except PK's)
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					col = tab.Columns[i];
					//  Skip the primary keys.
					if (IsPrimaryKey(tab, col) == true)
					{
						continue;
					}
					cmd.Parameters.Add(new SQLiteParameter(MakeParameterName("D" + i), TypeToDbType(col), 0, ParameterDirection.Input, true, 0, 0, col.ColumnName, DataRowVersion.Current, null));
				}
				//  Add PK parameters
				for (i = 0; i < pkey.Length; ++i)
				{
					pkcol = pkey[i];
					cmd.Parameters.Add(new SQLiteParameter(MakeParameterName("K" + i) + "Original", TypeToDbType(pkcol), 0, ParameterDirection.Input, true, 0, 0, pkcol.ColumnName, DataRowVersion.Original, null));
				}
				dtap.UpdateCommand = cmd;

				//  BUILD INSERT COMMAND
				sql = "insert into " + ToIdentifier(tab.TableName) + "(";
				//  Produce a list of column names
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					col = tab.Columns[i];
					if (i > 0)
					{
						sql = sql + ",";
					}
					sql = sql + ToIdentifier(col.ColumnName);
				}
				sql = sql + ") values (";
				//  Produce a list of parameter names
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					if (i > 0)
					{
						sql = sql + ",";
					}
					sql = sql + MakeParameterName("D"+i);
				}
				sql = sql + ")";

				cmd = new SQLiteCommand();
				cmd.Connection = (SQLiteConnection)this.Connection;
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;
				for (i = 0; i < tab.Columns.Count; ++i)
				{
					col = tab.Columns[i];
					cmd.Parameters.Add(new SQLiteParameter(MakeParameterName("D"+i), TypeToDbType(col), 0, ParameterDirection.Input, true, 0, 0, col.ColumnName, DataRowVersion.Current, null));
				}
				dtap.InsertCommand = cmd;

				//  BUILD DELETE COMMAND
				sql = "delete from " + ToIdentifier(tab.TableName);
				sql = sql + " where ";

				pkey = tab.PrimaryKey;
				for (i = 0; i < pkey.Length; ++i)
				{
					pkcol = pkey[i];
					if (i > 0)
					{
						sql = sql + " and ";
					}
					sql = sql + ToIdentifier(pkcol.ColumnName);
					sql = sql + "=";
					sql = sql + MakeParameterName("K"+i) + "Original";
				}

				cmd = new SQLiteCommand();
				cmd.Connection = (SQLiteConnection)this.Connection;
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				cmd.CommandText = sql;
				cmd.CommandType = CommandType.Text;
				for (i = 0; i < pkey.Length; ++i)
				{
					pkcol = pkey[i];
					cmd.Parameters.Add(new SQLiteParameter(MakeParameterName("K"+i) + "Original", TypeToDbType(pkcol), 0, ParameterDirection.Input, true, 0, 0, pkcol.ColumnName, DataRowVersion.Original, null));
				}
				dtap.DeleteCommand = cmd;

				return dtap;
			}
			catch (System.Exception ex)
			{
				myex = ex;
				HandleException(myex);
				throw myex;
			}
		}

		/// <summary>
		/// Factory method to create a counter object.
		/// </summary>
		protected override PnPCounter CreatePnPCounter(string tabname, string colname)
		{
			CheckEngine();

			return new PnPSQLiteCounter(this, tabname, colname);
		}

		/// <summary>
		/// Internal only unchecked method. Get column list from db server.
		/// </summary>
		internal DataTable GetTableColumns(string tabname)
		{
			CheckEngine();

			try
			{
				string[] restrictions = { null, null, tabname, null };
				DataTable columns = ((SQLiteConnection)this.Connection).GetSchema("COLUMNS", restrictions);
				return (columns);
			}
			catch (System.Exception ex)
			{
				HandleException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Create physical table name from public name.
		/// </summary>
		internal string MakePhysicalTableName(string publicName)
		{
			// Names are cut to 56 characters, and a number is appended until the name is free. For
			// example, when "PIPE" exists, "PIPE1" is tried, then "PIPE2", and so on.
			string result = (publicName.Length > 56) ? publicName.Substring(0, 56) : publicName;
			string phname = result;
			int n = 1;
			if (TableExists(result) == true)
			{
				do
				{
					phname = result + n;
					++n;
				}
				while (TableExists(phname) == true);
			}
			return phname;
		}

		/// <summary>
		/// Create physical index name from public name.
		/// </summary>
		internal string MakePhysicalIndexName(string publicName, string tabname)
		{
			string result = (publicName.Length > 56) ? publicName.Substring(0, 56) : publicName;
			string phname = result;
			int n = 1;
			if (IndexExists(result, tabname) == true)
			{
				do
				{
					phname = result + n;
					++n;
				}
				while (IndexExists(phname, tabname) == true);
			}
			return phname;
		}

		/// <summary>
		/// Some of the defined constraints are added after the table was created - this will but it
		/// into the right spot when it is time. Beware the shared error handlers around constraints
		/// in general which will be different depending on when the table is created - after the constraint
		/// or afterwards in the alter table context.
		/// </summary>
		internal void CreateTableInternal(DataTable tab, bool bRefConstr)
		{
			string sql;
			SQLiteCommand cmd;
			int i;
			Exception myex = null;

			CheckEngine();

			// The DataTable is renamed in place to the physical name chosen, so callers see the
			// name that was actually created.
			tab.TableName = MakePhysicalTableName(tab.TableName);

			sql = "Create table " + ToIdentifier(tab.TableName) + "(";
			for (i = 0; i < tab.Columns.Count; ++i)
			{
				DataColumn col = tab.Columns[i];
				if (i > 0)
				{
					sql = sql + ",";
				}
				sql = sql + ToIdentifier(col.ColumnName) + " " + TypeToSQLString(col);
			}
			//  SQLIte supports only primary key constraint as part of the create table command.
			DataColumn[] pkey = tab.PrimaryKey;
			// A primary key can only be declared inside create table here, so it is appended as a
			// table constraint.
			if (pkey.Length > 0)
			{
				sql = sql + ",";
				sql = sql + "Primary key (";
				sql = sql + PkArrayToString(pkey);
				sql = sql + ")";
			}
			sql = sql + ")";

	    cmd = new SQLiteCommand(sql, (SQLiteConnection)this.Connection);
			try
			{
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			//  Create counters if necessary.
			for (i = 0; i < tab.Columns.Count; ++i)
			{
				DataColumn col = tab.Columns[i];
				// Counters are created only after the table exists.
				if (PnPHelpers.GetBoolXProperty(col, PnPInformationSchema.PROPERTIES_TABLE.ISCOUNTER,false) == true)
				{
					CreateCounter(tab.TableName, col.ColumnName);
				}
			}
			
			//  Handle constraints.
			foreach (Constraint constr in tab.Constraints)
			{
				if (constr.GetType() == typeof(UniqueConstraint))
				{
					UniqueConstraint uniq = (UniqueConstraint)constr;
					//  Don't create duplicate index for PK - it already has been created by ADO .NET for the data table.
					if (uniq.IsPrimaryKey == true)
					{
						continue;
					}
					DataColumn[] ucols = uniq.Columns;
					string usql;
					// When SurpressDDLConstraints is set, the unique constraint still gets an
					// index, but a non-unique one.
					if (base.SurpressDDLConstraints == false)
					{
						usql = "unique";
					}
					else
					{
						//  This will handle the synchronization issue - since a manual insert will not 
						//  create an update instruction and thus test the case even though the violation of
						//  the constraint. Typically during a sync. Therefore only surpress it when explicitly
						//  indicated through a the property set on this object.
						usql = string.Empty;
					}

					sql = string.Format("create {0} index {1} on {2} (",usql, ToIdentifier(MakePhysicalIndexName(uniq.ConstraintName, tab.TableName)), ToIdentifier(tab.TableName));
					for (i = 0; i < ucols.Length; ++i)
					{
						if (i > 0)
						{
							sql += ",";
						}
						sql += ToIdentifier(ucols[i].ColumnName);
					}
					sql += ")";

					cmd = new SQLiteCommand(sql, (SQLiteConnection)this.Connection);
					try
					{
						cmd.Transaction = (SQLiteTransaction)this.Transaction;
						cmd.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						myex = ex;
						HandleException(myex);
						myex = null;
						continue;
					}
					finally
					{
						if (cmd != null)
						{
							cmd.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		///  Execute a SQL command using an engine internal connection.
		/// </summary>
		internal void AlterTableSQL(string tabname, string sql)
		{
			CheckEngine();

			// An empty table name means the statement is run without an existence check. Otherwise
			// it is skipped silently when the table is missing.
			if (string.IsNullOrEmpty(tabname) == true || TableExists(tabname) == true)
			{
				SQLiteCommand cmd = null;

				try
				{
					cmd = new SQLiteCommand(sql, (SQLiteConnection)this.Connection);
					cmd.Transaction = (SQLiteTransaction)this.Transaction;
					cmd.ExecuteNonQuery();
				}
				catch(System.Exception ex)
				{
					this.HandleException(ex);
				}
				finally
				{
					if (cmd != null)
					{
						cmd.Dispose();
					}
				}
				//  Invalidate the definition of the table that we just changed
				base.InvalidateTableAdapter(tabname);
				//  Invalidate also the table view reader that we just changed
				base.InvalidateRowReaders();
			}
		}

		/// <summary>
		/// Process post events.
		/// </summary>
		internal void RowUpdated(object sender, RowUpdatedEventArgs e)
		{
			//  Fire the event on the base class
			base.FireRowUpdated(e);

			if (e.Status == UpdateStatus.ErrorsOccurred)
			{
				if (e.Errors is DBConcurrencyException)
				{
					//  Ignore this error - base.UpdateLine will cause the entire row to be over written,
					//  if we don't know what has been changed.
					if ((e.StatementType == StatementType.Insert || e.StatementType == StatementType.Delete || e.StatementType == StatementType.Update) && e.RecordsAffected < e.RowCount)
					{
						e.Status = UpdateStatus.Continue;
					}
				}
				else
				{
					SQLiteException odbcex = e.Errors as SQLiteException;
					HandleException(odbcex);
				}
			}
		}

		/// <summary>
		/// Process pre commands. Do nothing.
		/// </summary>
		internal void RowUpdating(object sender, RowUpdatingEventArgs e)
		{
		}

		/// <summary>
		/// Build the create index statement for an existing index.
		/// </summary>
		internal string MakeCreateIndexText(string tabname, string idxname, bool bUnique)
		{
			CheckEngine();

			string idxlistsql = string.Format("pragma index_info ({0})", ToIdentifier(idxname));
			SQLiteCommand cmd = null;
			SQLiteDataReader reader = null;
			Exception myex = null;
			StringBuilder createcmd = new StringBuilder(1024);
			string uniqueflag = (bUnique == true) ? "unique ":string.Empty;
			createcmd.Append(string.Format("Create {0}index {1} on {2} (", uniqueflag, ToIdentifier(idxname), ToIdentifier(tabname)));
			//  Append members of index
			string colname;

			try
			{
				cmd = new SQLiteCommand(idxlistsql, (SQLiteConnection)this.Connection);
				cmd.Transaction = (SQLiteTransaction)this.Transaction;
				reader = cmd.ExecuteReader();
				bool comma = false;
				while (reader.Read() == true)
				{
					colname = Convert.ToString(reader["name"]);
					if (comma == false)
					{
						comma = true;
					}
					else
					{
						createcmd.Append(",");
					}
					createcmd.Append(ToIdentifier(colname));
				}
				createcmd.Append(")");
			}
			catch (Exception ex)
			{
				myex = ex;
				HandleException(myex);
				throw myex;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
			}

			return createcmd.ToString();

		}

    /// <summary>
    /// Create counter.
    /// </summary>
    private void CreateCounter(string tabname, string colname)
    {
      CheckEngine();

      PnPSQLiteCounter.Create(this, tabname, colname);
    }

    /// <summary>
    /// Create comma seperated column list from PK array.
    /// </summary>
    private string PkArrayToString(DataColumn[] pk)
    {
			int i;
      string sitem;

      sitem = string.Empty;
      if (0 < pk.Length)
      {
        for (i = 0; i < pk.Length; ++i)
        {
          if (i > 0)
          {
            sitem = sitem + ",";
          }
          sitem = sitem + ToIdentifier(pk[i].ColumnName);
        }
      }

      return sitem;
    }


    /// <summary>
    /// Construct complex WHERE clause with list of rowids.
    /// </summary>
    private void AppendPkCondition(StringBuilder sqlstr, string pkname, LinkedList<int> rowids)
    {
      sqlstr.Append(ToIdentifier(pkname));
      sqlstr.Append(" in (");
      bool bcomma = false;

      foreach (int rowidx in rowids)
      {
        if (bcomma == true)
        {
          sqlstr.Append(",");
        }
        // Row ids are integers, so they are written into the SQL as literals rather than as
        // parameters.
        sqlstr.Append(rowidx);
        bcomma = true;
      }

      sqlstr.Append(")");
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool bDisposing)
    {
      if (bDisposing)
      {
        try
        {
          // The derived cleanup runs before the base dispose, and the finally block makes sure the
          // base dispose runs even if that cleanup throws.
          Cp();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }

	}

}
