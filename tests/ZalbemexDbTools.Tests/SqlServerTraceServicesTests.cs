using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Studio.ApplicationServices;

namespace Zalbemex.DbTools.Tests
{
    /// <summary>
    /// Runs against the SQL Server stand-in that tests/run.sh starts (see the README).
    /// </summary>
    public class SqlServerTraceServicesTests
    {
        /// <summary>
        /// "host,port" is the form SqlClient takes for a server with an explicit port.
        /// </summary>
        public static readonly string Server = Environment.GetEnvironmentVariable( "SQLSTUB_SERVER" ) ?? "127.0.0.1,14333";

        public static RecentConnection Conn( string user = "sa", string password = "Secret1", string database = null )
        {
            return new RecentConnection { ServerName = Server, UserName = user, Password = password, DatabaseName = database, AuthenticationMode = AuthenticationMode.SQLServer };
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own services
        /// object.
        /// </summary>
        private readonly SqlServerTraceServices _db = new SqlServerTraceServices();

        [Fact]
        public void TestConnectionSetsTheEffectiveNameAndAWrongPasswordThrows()
        {
            RecentConnection conn = Conn();
            Assert.True( _db.TestConnection( conn ) );
            // The effective name is the one the server reports, stubhost, not the address that was
            // dialled.
            Assert.Equal( "stubhost", conn.EffectiveServerName );

            var ex = Assert.Throws<SqlException>( () => _db.TestConnection( Conn( password: "wrong" ) ) );
            Assert.Contains( "Login failed for user 'sa'", ex.Message );
        }

        [Fact]
        public void GetDatabasesListsTheUserDatabases()
        {
            // The list is compared exactly and in order, so an extra database or another order
            // fails.
            Assert.Equal( new[] { "Inventory", "Sales" }, _db.GetDatabases( Conn() ) );
        }

        [Fact]
        public void QueriesWithAndWithoutParametersReadersAndNonQueries()
        {
            RecentConnection conn = Conn( database: "Sales" );
            // The GUID suffix gives each run its own table.
            string table = "Orders" + Guid.NewGuid().ToString( "N" );
            _db.ExecuteNonQuery( conn, "CREATE TABLE [" + table + "] (Id int, Customer nvarchar(50), Total float)" );
            // The return value is the affected row count: two inserted tuples give 2.
            Assert.Equal( 2, _db.ExecuteNonQuery( conn, "INSERT INTO " + table + " VALUES (1, N'Ann', 10.5), (2, N'Bob', 20)" ) );

            DataTable all = _db.ExecuteSql( conn, "SELECT Id, Customer FROM " + table + " ORDER BY Id" );
            Assert.Equal( 2, all.Rows.Count );
            Assert.Equal( typeof( int ), all.Columns["Id"].DataType );
            Assert.Equal( "Bob", all.Rows[1]["Customer"] );

            DataTable one = _db.ExecuteSql( conn, "SELECT Customer, Total FROM " + table + " WHERE Id = @id AND Customer = @name",
                new[] { "@id", "@name" }, new object[] { 2, "Bob" } );
            // The two parameters pick the single row (2, Bob), and its Total comes back as the
            // double 20.0.
            Assert.Equal( 20.0, Assert.Single( one.Rows.Cast<DataRow>() )["Total"] );

            IDbConnection outConn;
            // ExecuteReader hands back its connection through the out argument; the reader is
            // disposed first and the caller then closes that connection.
            using( IDataReader reader = _db.ExecuteReader( conn, "SELECT Customer FROM " + table + " WHERE Total > @min", out outConn, new[] { "@min" }, new object[] { 15.0 } ) )
            {
                Assert.True( reader.Read() );
                Assert.Equal( "Bob", reader.GetString( 0 ) );
                Assert.False( reader.Read() );
            }
            outConn.Close();

            // A query on an unknown table surfaces as SqlException instead of being swallowed.
            Assert.Throws<SqlException>( () => _db.ExecuteSql( conn, "SELECT * FROM NoSuchTable" ) );
        }

        [Fact]
        public void VersionAndSchemaSupportComeFromTheBanner()
        {
            Assert.Equal( 10, _db.GetServerVersion( Conn() ) );
            Assert.True( _db.HasSchemaSupport( Conn() ) );
        }

        [Fact]
        public void ScriptDeploymentCreatesTheSchemaOnceAndDropsIt()
        {
            RecentConnection conn = Conn( database: "Inventory" );
            string schema = "deploy" + Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
            string count = "select count(*) from sys.schemas where name = @name";

            Assert.True( _db.PrepareScriptDeployment( conn, schema ) );
            // A second call for a schema that already exists still reports success.
            Assert.True( _db.PrepareScriptDeployment( conn, schema ) );
            Assert.Equal( 1, _db.ExecuteSql( conn, count, new[] { "@name" }, new object[] { schema } ).Rows[0][0] );
            // The schema is created only in Inventory, the connection's database, so Sales has
            // none.
            Assert.Equal( 0, _db.ExecuteSql( Conn( database: "Sales" ), count, new[] { "@name" }, new object[] { schema } ).Rows[0][0] );

            Assert.True( _db.UnprepareScriptDeployment( conn, schema ) );
            Assert.Equal( 0, _db.ExecuteSql( conn, count, new[] { "@name" }, new object[] { schema } ).Rows[0][0] );
            Assert.True( _db.UnprepareScriptDeployment( conn, schema ) );   // a failed drop is ignored
        }

        [Fact]
        public void AgentAndDatabaseInUseFollowTheLiveSessions()
        {
            // Clearing the pools first ends idle sessions left by earlier tests, so only this
            // test's sessions count.
            SqlConnection.ClearAllPools();
            RecentConnection conn = Conn();
            _db.TestConnection( conn );   // leaves idle pooled sessions of this process
            // Idle pooled sessions of this process count neither as the agent nor as a database in
            // use.
            Assert.False( _db.IsAgentRunning( conn ) );
            Assert.False( _db.IsDatabaseInUse( conn ) );

            // The agent connection is not pooled and carries an application name starting with
            // SQLAgent, so disposing it ends its session at once.
            using( var agent = new SqlConnection( "server=" + Server + ";user id=sa;password=Secret1;Pooling=false;Application Name=SQLAgent - Generic Refresher" ) )
            using( var other = new SqlConnection( _db.GetConnectionString( conn ) ) )
            {
                agent.Open();
                other.Open();
                Assert.True( _db.IsAgentRunning( conn ) );
                Assert.True( _db.IsDatabaseInUse( conn ) );
            }
            // The disposed "other" connection stays idle in the pool until the pools are cleared;
            // after that, no agent session is left.
            SqlConnection.ClearAllPools();
            Assert.False( _db.IsAgentRunning( conn ) );
        }

        [Fact]
        public void ServerRoleChecksFollowTheLoginsRoles()
        {
            Assert.True( _db.IsSysAdminServerRole( Conn() ) );
            Assert.False( _db.IsSecurityAdminServerRole( Conn() ) );
            // The security login is expected to hold the securityadmin role but not sysadmin, and
            // sa the reverse.
            Assert.False( _db.IsSysAdminServerRole( Conn( "security", "Sec1" ) ) );
            Assert.True( _db.IsSecurityAdminServerRole( Conn( "security", "Sec1" ) ) );
            Assert.False( _db.TestConnectionDbOwnerForMsdb( Conn() ) );   // USE of a database the server lacks fails
        }
    }
}
