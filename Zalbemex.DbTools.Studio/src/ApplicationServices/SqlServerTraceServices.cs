/*
 * Provides database services for Microsoft SQL Server over ADO.NET. It builds connection strings
 * from templates and opens a separate pooled connection for each call. The SQL it runs tests
 * connections, lists databases, inspects and sizes tables, checks roles, the agent and the server
 * version, and creates or drops schemas. Most queries go through ExecuteSql, which fills a
 * DataTable, or through ExecuteNonQuery and ExecuteScalar; SQL errors there are logged as fatal
 * and rethrown. Both templates set the same application name, and IsDatabaseInUse counts sessions
 * by that name. ExecuteReader leaves its connection open for the caller to close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Plugin.Framework;

namespace Zalbemex.DbTools.Studio.ApplicationServices
{
	public class SqlServerTraceServices : IDatabaseServices
	{
		/// <summary>
		/// Command timeout in seconds, set by ExecuteSql, ExecuteNonQuery, ExecuteReader and
		/// ExecuteScalar. The two connect timeouts below fill the %timeout% macro: 120 is the
		/// default and 30 is used by the dialog-side test calls.
		/// </summary>
		private const int EXECUTION_TIMEOUT = 1200; // sec
		private const int CONNECTION_TIMEOUT = 120; // sec		
		private const int CONNECTION_TIMEOUT_DIALOG = 30; // sec
		/// <summary>
		/// The connection-string templates set this name, and the in-use check counts sessions
		/// by it.
		/// </summary>
		private const string CONNECTION_APP_NAME = "sqlcheck"; // property "Application Name in the connection string"

		/// <summary>
		/// GetConnectionString fills the %...% macros with the values exactly as given.
		/// </summary>
		private const string _userAuthConnectionString = "Persist Security Info=False;server=%servername%;user id=%username%;password=%userpassword%;Connect Timeout=%timeout%;Pooling=true;Application Name=" + CONNECTION_APP_NAME;
		private const string _windowsAuthConnectionString = "Server=%servername%;Integrated Security=SSPI;Connect Timeout=%timeout%;Pooling=true;Application Name=" + CONNECTION_APP_NAME;
		private const string _macros_DatabaseName = "%database%";
		private const string _macros_ServerName = "%servername%";
		private const string _macros_UserName = "%username%";
		private const string _macros_UserPassword = "%userpassword%";
		private const string _macros_TimeOut = "%timeout%";

		// Util SQL queries
		private const string _sqlGetDatabases = "USE master SELECT name FROM sysdatabases WHERE name NOT IN ('master', 'msdb', 'model', 'pubs', 'tempdb')";
		/// <summary>
		/// Counts server processes whose program name starts with SQLAgent; a count above zero is
		/// read as the agent running.
		/// </summary>
		private const string _sqlCheckAgentIsRunning = "SELECT COUNT(*) FROM master.dbo.sysprocesses WHERE program_name LIKE 'SQLAgent%'";
		private const string _sqlGetVersion = "SELECT @@VERSION";
        /// <summary>
        /// The count covers every session on the server opened with this application name,
        /// including the session that runs the query.
        /// </summary>
        private const string _SQL_CHECK_DB_IN_USE = "SELECT Count(*) FROM master.dbo.sysprocesses WHERE program_name='" + CONNECTION_APP_NAME + "'";
        
        #region IDatabaseServices Members
		

		/// <summary>
		/// Returns true or throws from Open; it never returns false.
		/// </summary>
		public bool TestConnection( string connectionString )
		{
			using ( SqlConnection conn = new SqlConnection( connectionString ) )
			{
				conn.Open();
				conn.Close();
			}
			return true;
		}

		public bool TestConnection( RecentConnection connection )
		{
			// This connection uses the 30-second dialog timeout and only proves the server can be
			// reached. The @@SERVERNAME query below opens its own connection with the 120-second
			// default and stores the result on the passed object.
			string connectionString = GetConnectionString( connection, CONNECTION_TIMEOUT_DIALOG );
			using ( SqlConnection conn = new SqlConnection( connectionString ) )
			{
				conn.Open();
				connection.EffectiveServerName = ExecuteSql( connection, "SELECT @@SERVERNAME" ).Rows[0][0].ToString();
				conn.Close();
			}
			return true;
		}

		public bool TestConnectionDbOwnerForMsdb( RecentConnection connection )
		{
			string connectionString = GetConnectionString( connection, CONNECTION_TIMEOUT_DIALOG );
			try
			{
                // Any failure, from connecting to a missing row, gives false. Only the string 1
                // counts as db_owner in msdb.
                return ExecuteSql( connection, "USE msdb select is_member('db_owner')" ).Rows[0][0].ToString() == "1";
			}
			catch
			{
			}
			return false;
		}

		public string GetConnectionString( RecentConnection conn )
		{
			return GetConnectionString( conn, CONNECTION_TIMEOUT );
		}

		public string GetConnectionString( RecentConnection conn, int timeout )
		{
			return GetConnectionString( conn.ServerName, conn.DatabaseName, conn.AuthenticationMode, conn.UserName, conn.Password, timeout );
		}

		public string GetConnectionString( string serverName, string dbName, AuthenticationMode mode, string userName, string password, int timeout )
		{
			string connString = mode == AuthenticationMode.Windows ? _windowsAuthConnectionString : _userAuthConnectionString;
			// Without a database name no Database key is added, so the login's default database
			// applies. Example: Windows mode, server db1, no database and timeout 30 give
			// Server=db1;Integrated Security=SSPI;Connect Timeout=30;Pooling=true;Application
			// Name=sqlcheck.
			if ( ( dbName != null ) && ( dbName.Length > 0 ) )
				connString += ";Database=%database%";

			connString = connString.Replace( _macros_DatabaseName, dbName );
			connString = connString.Replace( _macros_ServerName, serverName );
			connString = connString.Replace( _macros_UserName, userName );
			connString = connString.Replace( _macros_UserPassword, password );
			connString = connString.Replace( _macros_TimeOut, timeout.ToString() );

			return connString;
		}

		public string[] GetDatabases( RecentConnection conn )
		{
			// Returns the names from sysdatabases minus the system and sample databases listed in
			// the query, read over a connection with the 120-second timeout.
			List<string> list = new List<string>();
			using ( SqlConnection sqlConn = new SqlConnection( GetConnectionString( conn ) ) )
			{
				sqlConn.Open();
				using ( IDbCommand cmnd = new SqlCommand( _sqlGetDatabases, sqlConn ) )
				{
					using ( IDataReader dr = cmnd.ExecuteReader() )
					{
						while ( dr.Read() )
						{
							list.Add( dr.GetString( 0 ) );
						}
						dr.Close();
					}
				}
				sqlConn.Close();
			}
			return list.ToArray();
		}

		public DataTable ExecuteSql( RecentConnection conn, string sql, string[] paramNames, object[] paramValues )
		{
			DataTable dt = new DataTable();
			using ( SqlConnection sqlConn = new SqlConnection( GetConnectionString( conn ) ) )
			{
				try
				{
					sqlConn.Open();
					using ( SqlCommand cmnd = sqlConn.CreateCommand() )
					{
						cmnd.CommandText = sql;
						cmnd.CommandType = CommandType.Text;
						cmnd.CommandTimeout = EXECUTION_TIMEOUT;

						// Parameters are bound only when names are given and both arrays have the
						// same length; otherwise none are added. paramNames must not be null here,
						// which is why the two-argument overload passes empty arrays.
						if ( ( paramNames.Length > 0 ) && ( paramValues.Length == paramNames.Length ) )
						{
							for ( int i = 0; i < paramNames.Length; i++ )
								cmnd.Parameters.AddWithValue( paramNames[i], paramValues[i] );
						}                        

						using ( SqlDataAdapter sqlDA = new SqlDataAdapter( cmnd ) )
						{
							
							// Fill loads the first result set, so for batches that start with USE
							// the table receives the SELECT's rows.
							sqlDA.Fill( dt );
						}
					}
				}
				catch ( SqlException ex )
				{
					// Only SqlException is logged here; other exceptions leave without a log
					// entry. The connection is closed in either case.
					LogManager.Instance.WriteFatal( ex );
					throw ex;
				}
				finally
				{
					sqlConn.Close();
				}
                
			}
			return dt;
		}

		public DataTable ExecuteSql( RecentConnection conn, string sql )
		{
			return ExecuteSql( conn, sql, new string[0], new object[0] );
		}

		public int ExecuteNonQuery( RecentConnection conn, string sql )
		{
			int affectedRows = 0;
			using ( SqlConnection sqlConn = new SqlConnection( GetConnectionString( conn ) ) )
			{
				try
				{
					sqlConn.Open();
					using ( SqlCommand cmnd = sqlConn.CreateCommand() )
					{
						cmnd.CommandText = sql;
						cmnd.CommandTimeout = EXECUTION_TIMEOUT;
						affectedRows = cmnd.ExecuteNonQuery();
					}
				}
				catch ( SqlException ex )
				{
					LogManager.Instance.WriteFatal( ex );
					throw ex;
				}
				finally
				{
					sqlConn.Close();
				}
			}
			return affectedRows;
		}



		public string GetTableSchemaVer( RecentConnection conn )
		{
			// Throws if the server cannot be reached, and refreshes conn.EffectiveServerName.
			TestConnection( conn );
			string databaseName = conn.DatabaseName;
			string tableOwner = conn.TableOwnerName;
			// The database name is escaped and placed in brackets, while the table and owner names
			// are bound as parameters. Nulls become empty strings so both parameters always get a
			// value.
			string strSQL = "USE [" + EscapeBracketName( databaseName ) + "] select [crdate] from dbo.sysobjects so join dbo.sysusers users on (users.uid = so.uid) where so.type = 'U'";
			strSQL = strSQL + " and so.name = @tableName and users.name = @ownerName";
			DataTable dt = ExecuteSql( conn, strSQL, new string[] { "@tableName", "@ownerName" }, new object[] { conn.TableName ?? string.Empty, tableOwner ?? string.Empty } );
			if ( dt.Rows.Count == 0 )
			{
				string strMessage = "Could not get crdate for object: " + databaseName + "." + tableOwner + "." + conn.TableName;
                LogManager.Instance.WriteInformation("Could not get Creation Date for a given object", strMessage);

				// If the table is not found, the current local time is returned instead. It uses
				// the invariant culture, like the crdate conversion below, so callers always get a
				// date string in one format.
				return DateTime.Now.ToString( System.Globalization.CultureInfo.InvariantCulture );
			}
			return Convert.ToString( dt.Rows[0][0], System.Globalization.CultureInfo.InvariantCulture );
		}

		public bool Exists( RecentConnection conn )
		{
			// A set owner name must match too; without one, a same-named table under any owner
			// counts as existing. The match ignores case.
			string strSQL = "USE [" + EscapeBracketName( conn.DatabaseName ) + "] select TableName = so.name, OwnerName = users.name from dbo.sysobjects so join dbo.sysusers users on (users.uid = so.uid) where so.type = 'U' order by so.name";
			DataTable dt = ExecuteSql( conn, strSQL );
			// Filtering by object type
			for ( int i = 0; i < dt.Rows.Count; i++ )
			{
				string table = (string)dt.Rows[i][0];

				if ( String.Compare( table, conn.TableName, true ) == 0 &&
					( String.IsNullOrEmpty( conn.TableOwnerName ) || String.Compare( (string)dt.Rows[i][1], conn.TableOwnerName, true ) == 0 ) )
				{
					return true;
				}
			}
			return false;
		}

		public string GetEffectiveUserName( RecentConnection conn )
		{
			// A set owner name is returned without querying the server; only an empty one asks for
			// current_user.
			if ( conn.TableOwnerName.Length > 0 )
				return conn.TableOwnerName;

			DataTable dt = ExecuteSql( conn, "SELECT current_user" );

			return dt.Rows[0][0].ToString();
		}

		#endregion


		public ServerType ServerType
		{
			get { return ServerType.MsSqlServer; }
		}

		public long GetTableSize( RecentConnection conn )
		{
			TestConnection( conn );

			if ( !Exists( conn ) )
				return 0;
			
			var databaseName = conn.DatabaseName;
			string tableOwner = conn.TableOwnerName;
			long size = 0;

			var commandString = "USE [" + EscapeBracketName( databaseName ) + "] exec sp_spaceused @objname";
			var dataTable = ExecuteSql( conn, commandString, new string[] { "@objname" }, new object[] { tableOwner + "." + conn.TableName } );
			if(dataTable.Rows.Count == 1)
			{
				// sp_spaceused reports the data column as text such as 1234 KB. Trimming K and B
				// leaves 1234 plus a space, which TryParse accepts, so the result is 1234 * 1024 =
				// 1263616 bytes. An unparsable value, or a result without exactly one row, leaves
				// size at 0.
				var value = dataTable.Rows[0]["data"].ToString().TrimEnd(new[] { 'K', 'B' });
				long.TryParse(value, out size);
			}
			return size * 1024;
		}

		public bool IsAgentRunning( RecentConnection conn )
		{
			bool isRunning = false;
			// This command keeps SqlCommand's own default timeout, not EXECUTION_TIMEOUT. It opens
			// its connection before the try, so an open failure goes straight to the caller.
			SqlCommand cmd = new SqlCommand( _sqlCheckAgentIsRunning );
			cmd.Connection = new SqlConnection( GetConnectionString( conn ) );
			cmd.Connection.Open();
			try
			{
				int count = (int)cmd.ExecuteScalar();
				isRunning = count > 0;
			}
			finally
			{
				cmd.Connection.Close();
			}
			return isRunning;
		}

		public bool PrepareScriptDeployment( RecentConnection conn, string schemaName )
		{
			// Returns true in every path: when the schema already exists, when it is created, and
			// when the server is older than version 9 and nothing is done. A failing CREATE SCHEMA
			// throws instead.
			if ( HasSchemaSupport( conn ) )
			{
				DataTable dt = ExecuteSql( conn, "select * from sys.schemas where name = @schemaName", new string[] { "@schemaName" }, new object[] { schemaName ?? string.Empty } );
				if ( dt.Rows.Count > 0 )
					return true;

				string sql = "CREATE SCHEMA [" + EscapeBracketName( schemaName ) + "]";
				ExecuteNonQuery( conn, sql );
			}
			return true;
		}

		public bool UnprepareScriptDeployment( RecentConnection conn, string schemaName )
		{
			// Errors from the version query or from the DROP are swallowed, so true is returned
			// even when nothing was dropped.
			try
			{
				if ( HasSchemaSupport( conn ) )
				{
					string sql = "DROP SCHEMA [" + EscapeBracketName( schemaName ) + "]";
					ExecuteNonQuery( conn, sql );
				}
			}
			catch
			{
				// empty - schema may contain objects at this time, we can not just drop it
			}
			return true;
		}

		public bool HasSchemaSupport( RecentConnection conn )
		{
			int version = GetServerVersion( conn );
            return version >= 9;
		}

		public int GetServerVersion( RecentConnection conn )
		{
			DataTable dt = ExecuteSql( conn, _sqlGetVersion );
			string version = dt.Rows[0][0].ToString();
			// The version is read from substrings of the @@VERSION banner, checked newest first. A
			// banner containing 2005 - 9. gives 9. Text that matches none of the patterns,
			// whatever the release, gives 7, which HasSchemaSupport treats as no schema support.
			if ( version.Contains( "2008 (SP" ) || version.Contains( "2008 (RTM) - 10." ) || version.Contains( "2008 - 10." )|| version.Contains( "2008 (CTP) - 10." ) || version.Contains( "2008 R2" ))
				return 10;
			if ( version.Contains( "2005 - 9." ) )
				return 9;
			if ( version.Contains( "2000 - 8." ) )
				return 8;
			return 7; // 7 is the lowest version supported
		}

		public IDataReader ExecuteReader( RecentConnection conn, string sql, out IDbConnection outConnection )
		{
			return ExecuteReader( conn, sql, out outConnection, null, null );
		}

		public IDataReader ExecuteReader( RecentConnection conn, string sql, out IDbConnection outConnection, string[] paramNames, object[] paramValues )
		{
			// The connection is handed back through outConnection and left open for the reader,
			// and the caller must close it after reading. On SqlException it is closed here before
			// the rethrow. Unlike ExecuteSql, null parameter names are allowed and mean no
			// parameters.
			outConnection = new SqlConnection( GetConnectionString( conn ) );
			try
			{
				outConnection.Open();
				SqlCommand cmnd = outConnection.CreateCommand() as SqlCommand;
				cmnd.CommandText = sql;
				cmnd.CommandType = CommandType.Text;
				cmnd.CommandTimeout = EXECUTION_TIMEOUT;

				if ( ( paramNames != null ) && paramNames.Length > 0 && ( paramValues.Length == paramNames.Length ) )
				{
					for ( int i = 0; i < paramNames.Length; i++ )
						cmnd.Parameters.AddWithValue( paramNames[i], paramValues[i] );
				}
				return cmnd.ExecuteReader();
			}
			catch ( SqlException ex )
			{
				LogManager.Instance.WriteFatal( ex );
				if ( outConnection != null )
					outConnection.Close();
				throw ex;
			}
		}

		public object ExecuteScalar( RecentConnection conn, string sql )
		{
			object result = null;
			using ( SqlConnection sqlConn = new SqlConnection( GetConnectionString( conn ) ) )
			{
				try
				{
					sqlConn.Open();
					using ( SqlCommand cmnd = sqlConn.CreateCommand() )
					{
						cmnd.CommandText = sql;
						cmnd.CommandTimeout = EXECUTION_TIMEOUT;
						// ExecuteScalar returns the first column of the first row, or null when
						// there are no rows.
						result = cmnd.ExecuteScalar();
					}
				}
				catch ( SqlException ex )
				{
                    LogManager.Instance.WriteFatal(ex);
					throw ex;
				}
				finally
				{
					sqlConn.Close();
				}
			}
			return result;
		}

		public bool IsDatabaseInUse( RecentConnection conn )
		{
			// Idle pooled connections of this process are closed first, so that they are not
			// counted as sessions.
			SqlConnection.ClearAllPools();
			// The cast assumes COUNT returns an int. Example: one other client session plus this
			// query's own session gives 2, so the database is reported in use; the query's session
			// alone gives 1.
			int count = (int)ExecuteScalar( conn, _SQL_CHECK_DB_IN_USE );
            return count > 1;  // because of connection made for this purpose
		}

        public bool IsSysAdminServerRole(RecentConnection conn)
        {            
            try
            {
                const string SQL_IS_SYSADMIN = "SELECT is_srvrolemember(N'sysadmin')";
                DataTable dt = ExecuteSql(conn, SQL_IS_SYSADMIN);
                // Only the string 1 counts as membership. Any error, including a failed
                // connection, returns false.
                return dt.Rows[0][0].ToString() == "1";
            }
            catch
            {
            }
            return false;
        }

	    public bool IsSecurityAdminServerRole( RecentConnection conn )
		{
			try
			{
				const string SQL_IS_SECURITYADMIN = "SELECT is_srvrolemember(N'securityadmin')";
				DataTable dt = ExecuteSql( conn, SQL_IS_SECURITYADMIN );
				return dt.Rows[0][0].ToString() == "1";
			}
			catch
			{
			}
			return false;
		}

		private static string EscapeBracketName( string name )
		{
			// Doubling each ] lets the name sit inside [...] as one identifier, and null becomes
			// empty. Example: a]b becomes a]]b and is used as [a]]b].
			return ( name ?? string.Empty ).Replace( "]", "]]" );
		}
	}
}
