// SQL Server stand-in: turns the T-SQL that the Studio sends into SQLite SQL. Not SQL Server.
using System;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public static class SqlTranslator
    {
        private const string Name = @"(\[(?:[^\]]|\]\])+\]|[^\s;\[\]]+)";
        /// <summary>
        /// Only a USE at the very start of the batch switches database here; SQL Server honours USE
        /// anywhere in a batch, but a later one goes to SQLite unchanged.
        /// </summary>
        private static readonly Regex Use = new Regex( @"^\s*USE\s+" + Name + @"\s*;?", RegexOptions.IgnoreCase );
        /// <summary>
        /// Matches only a bare schema name, so an AUTHORIZATION clause or schema elements fall
        /// through to SQLite. Every schema created here gets principal 1, whatever owner SQL Server
        /// would record.
        /// </summary>
        private static readonly Regex Schema = new Regex( @"^\s*(CREATE|DROP)\s+SCHEMA\s+" + Name + @"\s*;?\s*$", RegexOptions.IgnoreCase );

        /// <summary>
        /// Takes each leading USE off the batch, switching the session's database, and returns the rest.
        /// </summary>
        public static string SplitUse( string sql, Action<string> use )
        {
            Match m;
            while( ( m = Use.Match( sql ) ).Success )
            {
                use( Unbracket( m.Groups[1].Value ) );
                sql = sql.Substring( m.Length );
            }
            return sql;
        }

        /// <summary>
        /// CREATE SCHEMA and DROP SCHEMA keep the schema in the database's sys_schemas table.
        /// </summary>
        public static bool SchemaStatement( string sql, SqliteConnection conn )
        {
            Match m = Schema.Match( sql );
            if( !m.Success )
                return false;
            string name = Unbracket( m.Groups[2].Value );
            using( SqliteCommand cmd = conn.CreateCommand() )
            {
                cmd.Parameters.AddWithValue( "@name", name );
                bool create = m.Groups[1].Value.Equals( "CREATE", StringComparison.OrdinalIgnoreCase );
                cmd.CommandText = create
                    ? "INSERT OR IGNORE INTO sys_schemas (name, principal_id) VALUES (@name, 1)"
                    : "DELETE FROM sys_schemas WHERE name = @name";
                if( cmd.ExecuteNonQuery() == 0 )
                    throw create
                        ? new SqlError( 2714, 16, "There is already an object named '" + name + "' in the database." )
                        : new SqlError( 3701, 11, "Cannot drop the schema '" + name + "', because it does not exist or you do not have permission." );
            }
            return true;
        }

        /// <summary>
        /// Outside string literals: N'..' loses its N, [names] become "names", @@VERSION and
        /// @@SERVERNAME become literals, master.dbo. prefixes of the system tables go, sys.schemas
        /// is sys_schemas.
        /// </summary>
        public static string Translate( string sql, ServerState state )
        {
            var result = new StringBuilder();
            var plain = new StringBuilder();
            int i = 0;
            while( i < sql.Length )
            {
                char c = sql[i];
                if( c == '\'' )
                {
                    int n = plain.Length;
                    if( n > 0 && char.ToUpperInvariant( plain[n - 1] ) == 'N' && ( n == 1 || !IsIdentifierChar( plain[n - 2] ) ) )
                        plain.Length = n - 1;
                    result.Append( Rewrite( plain.ToString(), state ) );
                    plain.Clear();
                    int j = i + 1;
                    while( j < sql.Length )
                    {
                        if( sql[j] == '\'' && j + 1 < sql.Length && sql[j + 1] == '\'' )
                            j += 2;
                        else if( sql[j] == '\'' )
                            break;
                        else
                            j++;
                    }
                    result.Append( sql, i, Math.Min( j + 1, sql.Length ) - i );
                    i = j + 1;
                }
                else if( c == '[' )
                {
                    int j = sql.IndexOf( ']', i + 1 );
                    while( j > 0 && j + 1 < sql.Length && sql[j + 1] == ']' )
                        j = sql.IndexOf( ']', j + 2 );
                    if( j < 0 )
                        j = sql.Length;
                    plain.Append( '"' ).Append( Unbracket( sql.Substring( i, Math.Min( j + 1, sql.Length ) - i ) ).Replace( "\"", "\"\"" ) ).Append( '"' );
                    i = j + 1;
                }
                else
                {
                    plain.Append( c );
                    i++;
                }
            }
            result.Append( Rewrite( plain.ToString(), state ) );
            return result.ToString();
        }

        private static string Rewrite( string text, ServerState state )
        {
            text = Regex.Replace( text, @"@@VERSION\b", Literal( state.Version ), RegexOptions.IgnoreCase );
            text = Regex.Replace( text, @"@@SERVERNAME\b", Literal( state.ServerName ), RegexOptions.IgnoreCase );
            text = Regex.Replace( text, @"\bmaster\s*\.\s*(dbo\s*)?\.\s*(?=(sysdatabases|sysprocesses)\b)", "", RegexOptions.IgnoreCase );
            return Regex.Replace( text, @"\bsys\s*\.\s*schemas\b", "sys_schemas", RegexOptions.IgnoreCase );
        }

        private static string Literal( string value )
        {
            return "'" + value.Replace( "'", "''" ) + "'";
        }

        private static bool IsIdentifierChar( char c )
        {
            return char.IsLetterOrDigit( c ) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        private static string Unbracket( string name )
        {
            if( name.StartsWith( "[" ) )
                return name.Substring( 1, Math.Max( 0, name.Length - 2 ) ).Replace( "]]", "]" );
            return name;
        }
    }
}
