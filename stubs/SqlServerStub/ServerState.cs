// SQL Server stand-in: the server's state (logins, databases, live sessions). Not SQL Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class Login
    {
        public string Name;
        public string Password;
        public HashSet<string> Roles = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
    }

    public class ServerState
    {
        public string DataDir;
        public string Version = "Microsoft SQL Server 2008 R2 (RTM) - 10.50.1600.1 (stand-in on SQLite)";
        public string ServerName = Environment.MachineName;
        public List<string> StartDatabases = new List<string>();
        public Dictionary<string, Login> Logins = new Dictionary<string, Login>( StringComparer.OrdinalIgnoreCase );
        public List<TdsSession> Sessions = new List<TdsSession>();
        private int _nextSpid = 51;

        /// <summary>
        /// user:password[:role,role]
        /// </summary>
        public void AddLogin( string spec )
        {
            string[] parts = spec.Split( ':' );
            var login = new Login { Name = parts[0], Password = parts.Length > 1 ? parts[1] : "" };
            if( parts.Length > 2 )
                foreach( string role in parts[2].Split( ',', StringSplitOptions.RemoveEmptyEntries ) )
                    login.Roles.Add( role );
            Logins[login.Name] = login;
        }

        public void Init()
        {
            Directory.CreateDirectory( DataDir );
            CreateDatabase( "master" );
            foreach( string name in StartDatabases )
                CreateDatabase( name );
        }

        private void CreateDatabase( string name )
        {
            using( SqliteConnection conn = Open( name ) )
            using( SqliteCommand cmd = conn.CreateCommand() )
            {
                // Only these four schemas are seeded, while a SQL Server database also holds
                // db_owner and the other fixed database-role schemas.
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS sys_schemas (schema_id INTEGER PRIMARY KEY, name TEXT NOT NULL UNIQUE COLLATE NOCASE, principal_id INTEGER);" +
                    "INSERT OR IGNORE INTO sys_schemas (schema_id, name, principal_id) VALUES (1, 'dbo', 1), (2, 'guest', 2), (3, 'INFORMATION_SCHEMA', 3), (4, 'sys', 4);";
                cmd.ExecuteNonQuery();
            }
        }

        public string FindDatabase( string name )
        {
            lock( this )
                return Databases().FirstOrDefault( db => string.Equals( db, name, StringComparison.OrdinalIgnoreCase ) );
        }

        public List<string> Databases()
        {
            var names = Directory.GetFiles( DataDir, "*.db" ).Select( f => Path.GetFileNameWithoutExtension( f ) ).ToList();
            names.Sort( StringComparer.OrdinalIgnoreCase );
            // The list is master first, then the .db files by name, with no tempdb, model or msdb
            // as SQL Server has.
            names.Remove( "master" );
            names.Insert( 0, "master" );
            return names;
        }

        public SqliteConnection Open( string database )
        {
            var conn = new SqliteConnection( new SqliteConnectionStringBuilder { DataSource = Path.Combine( DataDir, database + ".db" ), DefaultTimeout = 30 }.ToString() );
            conn.Open();
            return conn;
        }

        public int AddSession( TdsSession session )
        {
            lock( this )
            {
                Sessions.Add( session );
                return _nextSpid++;
            }
        }

        public void RemoveSession( TdsSession session )
        {
            lock( this )
                Sessions.Remove( session );
        }

        public List<TdsSession> LiveSessions()
        {
            lock( this )
                return Sessions.Where( s => s.LoginName != null && s.ClientConnected ).ToList();
        }
    }
}
