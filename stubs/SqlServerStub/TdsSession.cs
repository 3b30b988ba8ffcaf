// SQL Server stand-in: one client connection speaking TDS 7.4 (PRELOGIN without TLS, LOGIN7,
// SQL batches, RPC sp_executesql, ATTENTION). Not SQL Server: the SQL goes to SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class SqlError : Exception
    {
        public int Number;
        public byte Class;

        public SqlError( int number, byte errorClass, string message ) : base( message )
        {
            Number = number;
            Class = errorClass;
        }
    }

    public class TdsSession
    {
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly ServerState _state;
        private SqliteConnection _conn;
        private int _packetSize = 4096;
        private bool _reset;

        public int Spid;
        public Login Login;
        public string LoginName, ProgramName, HostName, Database, LoginDatabase;

        public TdsSession( TcpClient client, ServerState state )
        {
            _client = client;
            _stream = client.GetStream();
            _state = state;
            Spid = state.AddSession( this );
        }

        /// <summary>
        /// False once the client has closed its end, even before this session's thread has read
        /// the end of its stream, as SQL Server drops a session whose client has gone.
        /// </summary>
        public bool ClientConnected
        {
            get { return !( _client.Client.Poll( 0, SelectMode.SelectRead ) && _client.Client.Available == 0 ); }
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while( ( message = ReadMessage( out type ) ) != null )
                {
                    // Unlike SQL Server, whose connection reset also drops temp tables and clears
                    // session settings, this only returns to the login database. When that is the
                    // current one, the SQLite connection and its temp tables stay as they were.
                    if( _reset && LoginDatabase != null )
                        UseDatabase( LoginDatabase );
                    switch( type )
                    {
                        case 0x12: Send( PreloginResponse() ); break;
                        case 0x10: Send( LoginResponse( message ) ); break;
                        case 0x01: Send( Execute( Ucs2( message, SkipAllHeaders( message ), -1 ), new List<SqliteParameter>(), false ) ); break;
                        case 0x03: Send( Rpc( message ) ); break;
                        // Batches run to completion on this thread before the next message is
                        // read, so nothing is cancelled. The client only gets the acknowledging
                        // DONE, whereas SQL Server stops the running batch.
                        case 0x06: Send( new TokenWriter().Done( 0xFD, DoneAttn, 0, 0 ).ToArray() ); break;
                        default: return;
                    }
                }
            }
            catch( IOException )
            {
            }
            catch( SocketException )
            {
            }
            finally
            {
                _state.RemoveSession( this );
                if( _conn != null )
                    _conn.Dispose();
                _client.Close();
            }
        }

        private byte[] ReadMessage( out byte type )
        {
            var message = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            bool first = true;
            while( true )
            {
                if( !ReadExactly( header, 8 ) )
                    return null;
                type = header[0];
                if( first )
                    _reset = ( header[1] & 0x18 ) != 0;
                first = false;
                int length = ( header[2] << 8 ) | header[3];
                byte[] body = new byte[length - 8];
                if( !ReadExactly( body, body.Length ) )
                    return null;
                message.Write( body, 0, body.Length );
                if( ( header[1] & 0x01 ) != 0 )
                    return message.ToArray();
            }
        }

        private bool ReadExactly( byte[] buffer, int count )
        {
            int read = 0;
            while( read < count )
            {
                int n = _stream.Read( buffer, read, count - read );
                if( n == 0 )
                    return false;
                read += n;
            }
            return true;
        }

        private void Send( byte[] payload )
        {
            int chunk = _packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min( chunk, payload.Length - offset );
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)( last ? 0x01 : 0x00 );
                packet[2] = (byte)( packet.Length >> 8 );
                packet[3] = (byte)packet.Length;
                packet[4] = (byte)( Spid >> 8 );
                packet[5] = (byte)Spid;
                packet[6] = packetId++;
                Buffer.BlockCopy( payload, offset, packet, 8, length );
                _stream.Write( packet, 0, packet.Length );
                offset += length;
            }
            while( offset < payload.Length );
            _stream.Flush();
        }

        private static byte[] PreloginResponse()
        {
            // VERSION 10.50.1600, ENCRYPTION not supported, INSTOPT ok, MARS off.
            byte[][] options = { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            var w = new TokenWriter();
            int offset = options.Length * 5 + 1;
            for( int i = 0; i < options.Length; i++ )
            {
                w.Byte( tokens[i] ).Byte( (byte)( offset >> 8 ) ).Byte( (byte)offset ).Byte( 0 ).Byte( (byte)options[i].Length );
                offset += options[i].Length;
            }
            w.Byte( 0xFF );
            foreach( byte[] option in options )
                w.Bytes( option );
            return w.ToArray();
        }

        private byte[] LoginResponse( byte[] m )
        {
            var w = new TokenWriter();
            _packetSize = Math.Max( 512, Math.Min( 32767, BitConverter.ToInt32( m, 8 ) ) );
            HostName = LoginString( m, 36 );
            string user = LoginString( m, 40 );
            ProgramName = LoginString( m, 48 );
            string database = LoginString( m, 68 );
            int pwOffset = BitConverter.ToUInt16( m, 44 ), pwLength = BitConverter.ToUInt16( m, 46 ) * 2;
            byte[] pw = new byte[pwLength];
            for( int i = 0; i < pwLength; i++ )
            {
                int b = m[pwOffset + i] ^ 0xA5;
                pw[i] = (byte)( ( ( b & 0x0F ) << 4 ) | ( b >> 4 ) );
            }
            string password = Encoding.Unicode.GetString( pw );
            try
            {
                Login login;
                // Integrated (Windows) authentication is always refused, which SQL Server accepts.
                // Only the logins given on the command line can connect.
                if( ( m[25] & 0x80 ) != 0 )
                    throw new SqlError( 18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Windows authentication." );
                if( !_state.Logins.TryGetValue( user, out login ) || login.Password != password )
                    throw new SqlError( 18456, 14, "Login failed for user '" + user + "'." );
                string db = database.Length == 0 ? "master" : _state.FindDatabase( database );
                if( db == null )
                    throw new SqlError( 4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed." );
                Login = login;
                UseDatabase( db );
                LoginDatabase = db;
                LoginName = login.Name;
            }
            catch( SqlError e )
            {
                w.Error( e, _state.ServerName );
                w.Done( 0xFD, DoneError, 0, 0 );
                return w.ToArray();
            }
            w.EnvChange( 1, Database, "master" );
            // The collation sent is always TdsValues.Collation, whatever the database.
            w.Byte( 0xE3 ).UShort( 8 ).Byte( 7 ).Byte( 5 ).Bytes( TdsValues.Collation ).Byte( 0 );
            string progName = "Microsoft SQL Server";
            w.Byte( 0xAD ).UShort( (ushort)( 1 + 4 + 1 + progName.Length * 2 + 4 ) ).Byte( 1 ).Bytes( new byte[] { 0x74, 0x00, 0x00, 0x04 } )
                .BVarchar( progName ).Bytes( new byte[] { 10, 50, 0x06, 0x40 } );
            w.EnvChange( 4, _packetSize.ToString(), "4096" );
            w.Done( 0xFD, 0, 0, 0 );
            return w.ToArray();
        }

        private static string LoginString( byte[] m, int at )
        {
            return Ucs2( m, BitConverter.ToUInt16( m, at ), BitConverter.ToUInt16( m, at + 2 ) * 2 );
        }

        private static string Ucs2( byte[] m, int offset, int length )
        {
            return Encoding.Unicode.GetString( m, offset, length < 0 ? m.Length - offset : length );
        }

        private static int SkipAllHeaders( byte[] m )
        {
            return BitConverter.ToInt32( m, 0 );
        }

        private void UseDatabase( string name )
        {
            if( _conn != null && name == Database )
                return;
            if( _conn != null )
                _conn.Dispose();
            _conn = _state.Open( name );
            // Membership comes only from the roles given with --login, and an unknown role gives
            // 0. SQL Server returns NULL for a role that does not exist.
            _conn.CreateFunction( "is_srvrolemember", ( string role ) => Login.Roles.Contains( role ) ? 1 : 0 );
            _conn.CreateFunction( "is_member", ( string role ) => Login.Roles.Contains( role ) || ( role == "db_owner" && Login.Roles.Contains( "sysadmin" ) ) ? 1 : 0 );
            Database = name;
        }

        private byte[] Rpc( byte[] m )
        {
            int pos = SkipAllHeaders( m );
            int nameLength = BitConverter.ToUInt16( m, pos );
            pos += 2;
            string proc;
            if( nameLength == 0xFFFF )
            {
                proc = BitConverter.ToUInt16( m, pos ) == 10 ? "sp_executesql" : "proc id " + BitConverter.ToUInt16( m, pos );
                pos += 2;
            }
            else
            {
                proc = Ucs2( m, pos, nameLength * 2 );
                pos += nameLength * 2;
            }
            pos += 2;
            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while( pos < m.Length && m[pos] != 0x80 && m[pos] != 0xFF )
                {
                    string name = Ucs2( m, pos + 1, m[pos] * 2 );
                    pos += 1 + m[pos] * 2 + 1;
                    values.Add( new KeyValuePair<string, object>( name, TdsValues.Read( m, ref pos ) ) );
                }
                // Only sp_executesql runs; any other stored procedure gets error 2812, where SQL
                // Server would execute it.
                if( !proc.Equals( "sp_executesql", StringComparison.OrdinalIgnoreCase ) || values.Count == 0 )
                    throw new SqlError( 2812, 16, "Could not find stored procedure '" + proc + "'." );
            }
            catch( SqlError e )
            {
                return new TokenWriter().Error( e, _state.ServerName ).Done( 0xFE, DoneError, 0, 0 ).ToArray();
            }
            var parameters = new List<SqliteParameter>();
            // Values 0 and 1 are the statement and its parameter declaration. The declaration is
            // skipped, so each parameter's type comes from its sent value, not from the declared
            // T-SQL type.
            for( int i = 2; i < values.Count; i++ )
                parameters.Add( new SqliteParameter( values[i].Key, values[i].Value ) );
            return Execute( (string)values[0].Value, parameters, true );
        }

        private byte[] Execute( string sql, List<SqliteParameter> parameters, bool rpc )
        {
            var w = new TokenWriter();
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            ushort status = 0;
            long affected = -1;
            try
            {
                string rest = SqlTranslator.SplitUse( sql, name =>
                {
                    string db = _state.FindDatabase( name );
                    if( db == null )
                        throw new SqlError( 911, 16, "Database '" + name + "' does not exist. Make sure that the name is entered correctly." );
                    string old = Database;
                    UseDatabase( db );
                    w.EnvChange( 1, db, old );
                } );
                if( rest.Trim().Length > 0 && !SqlTranslator.SchemaStatement( rest, _conn ) )
                    affected = Run( SqlTranslator.Translate( rest, _state ), parameters, w, done );
            }
            catch( SqlError e )
            {
                w.Error( e, _state.ServerName );
                status = DoneError;
            }
            catch( SqliteException e )
            {
                // SQLite failures all become error 50000 at severity 16 with SQLite's own message,
                // not the numbers and texts SQL Server would give.
                w.Error( new SqlError( 50000, 16, e.Message ), _state.ServerName );
                status = DoneError;
            }
            if( affected >= 0 )
                status |= DoneCount;
            if( rpc )
            {
                w.Byte( 0x79 ).Int( status == DoneError ? -6 : 0 );
                w.Done( 0xFE, status, 0xE0, Math.Max( affected, 0 ) );
            }
            else
                w.Done( 0xFD, status, 0, Math.Max( affected, 0 ) );
            return w.ToArray();
        }

        private long Run( string sql, List<SqliteParameter> parameters, TokenWriter w, byte done )
        {
            RefreshSystemTables();
            using( SqliteCommand cmd = _conn.CreateCommand() )
            {
                cmd.CommandText = sql;
                foreach( SqliteParameter p in parameters )
                    cmd.Parameters.Add( p );
                using( SqliteDataReader reader = cmd.ExecuteReader() )
                {
                    do
                    {
                        if( reader.FieldCount == 0 )
                            continue;
                        var rows = new List<object[]>();
                        while( reader.Read() )
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues( row );
                            rows.Add( row );
                        }
                        var names = new string[reader.FieldCount];
                        for( int i = 0; i < names.Length; i++ )
                            names[i] = reader.GetName( i );
                        TdsValues.WriteResult( w, names, rows );
                        w.Done( done, DoneMore | DoneCount, 0xC1, rows.Count );
                    }
                    while( reader.NextResult() );
                    return reader.RecordsAffected;
                }
            }
        }

        /// <summary>
        /// sysdatabases and sysprocesses are temporary tables of this connection, filled from the
        /// server's state before each statement.
        /// </summary>
        private void RefreshSystemTables()
        {
            using( SqliteCommand cmd = _conn.CreateCommand() )
            {
                // These tables hold only the columns listed here, far fewer than SQL Server's. A
                // dbid is the position in Databases(), master being 1 and the rest alphabetical,
                // so adding a database renumbers those after it, unlike SQL Server's fixed ids.
                cmd.CommandText = "CREATE TEMP TABLE IF NOT EXISTS sysdatabases (dbid INTEGER, name TEXT);" +
                    "CREATE TEMP TABLE IF NOT EXISTS sysprocesses (spid INTEGER, loginame TEXT, hostname TEXT, program_name TEXT, dbid INTEGER);" +
                    "DELETE FROM temp.sysdatabases; DELETE FROM temp.sysprocesses;";
                cmd.ExecuteNonQuery();
                List<string> databases = _state.Databases();
                cmd.CommandText = "INSERT INTO temp.sysdatabases (dbid, name) VALUES (@id, @name)";
                for( int i = 0; i < databases.Count; i++ )
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue( "@id", i + 1 );
                    cmd.Parameters.AddWithValue( "@name", databases[i] );
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = "INSERT INTO temp.sysprocesses (spid, loginame, hostname, program_name, dbid) VALUES (@spid, @login, @host, @program, @dbid)";
                foreach( TdsSession s in _state.LiveSessions() )
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue( "@spid", s.Spid );
                    cmd.Parameters.AddWithValue( "@login", s.LoginName );
                    cmd.Parameters.AddWithValue( "@host", s.HostName ?? "" );
                    cmd.Parameters.AddWithValue( "@program", s.ProgramName ?? "" );
                    cmd.Parameters.AddWithValue( "@dbid", databases.IndexOf( s.Database ) + 1 );
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
