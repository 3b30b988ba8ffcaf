/*
 * Tests for shared library pieces: recent items saved to and loaded from the current user's
 * registry and listed in a menu, registered servers read from a registry key and an XML file, an
 * RSS feed cached and turned into HTML, properties exposed through PropertyHolderBase, and fatal
 * errors written to the log. The registry, file and RSS tests write real keys and files under the
 * current user's profile or the temp folder and delete some of them afterwards, so they depend on
 * the machine they run on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Common.Rss;

namespace Zalbemex.DbTools.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Registry subkey under HKEY_CURRENT_USER that the first test saves to, loads from and
        /// then deletes.
        /// </summary>
        private const string TestKey = @"Software\Zalbemex\DbTools.Tests";

        [Fact]
        public void RecentItemsRoundTripThroughRegistryWithRememberedPassword()
        {
            // The loading manager below gets the same item type, so the items it reads back can be
            // cast to RecentConnection.
            var saved = new RegistryStorageManager { RecentItemType = typeof( RecentConnection ) };
            var conn = new RecentConnection { ServerName = "srvB", UserName = "sa", AuthenticationMode = AuthenticationMode.SQLServer };
            conn.PasswordInRegistry = "p@ss";
            saved.Add( conn );
            saved.Add( new RecentConnection { ServerName = "srvA", AuthenticationMode = AuthenticationMode.Windows } );
            saved.Add( conn.Clone() );   // an equal item is not added twice
            saved.Add( new RecentConnection { AuthenticationMode = AuthenticationMode.Windows } );   // the local server
            saved.Save( TestKey );
            // The hash ignores the case of server and user names: "srvB"/"sa" and "SRVB"/"SA" hash
            // alike, and the password does not enter it, since the second object has none.
            Assert.Equal( conn.GetHashCode(), new RecentConnection { ServerName = "SRVB", UserName = "SA" }.GetHashCode() );

            var loaded = new RegistryStorageManager { RecentItemType = typeof( RecentConnection ) };
            loaded.Load( TestKey );
            // The key is gone right after Load, so every check below looks only at what was read
            // into memory.
            Registry.CurrentUser.DeleteSubKeyTree( TestKey );

            // Four adds with one equal clone skipped leave 3 items.
            Assert.Equal( 3, loaded.Items.Count );
            // The item without a server name comes back first, ahead of "srvA" and "srvB".
            Assert.Null( ( (RecentConnection)loaded.Items[0] ).ServerName );
            var first = (RecentConnection)loaded.Items[1];
            var second = (RecentConnection)loaded.Items[2];
            Assert.Equal( "srvA", first.ServerName );   // sorted by server name
            Assert.Equal( AuthenticationMode.Windows, first.AuthenticationMode );
            Assert.Null( first.PasswordInRegistry );
            Assert.Equal( "srvB", second.ServerName );
            Assert.Equal( "p@ss", second.PasswordInRegistry );
            // Data holds the stored form of the password, which must differ from the plain text
            // while PasswordInRegistry gives the plain text back.
            Assert.NotEqual( "p@ss", second.Data );   // not stored in the clear
            // ServerType is never set here, yet the loaded item reports MsSqlServer.
            Assert.Equal( ServerType.MsSqlServer, second.ServerType );
        }

        [Fact]
        public void RecentItemsMenuListsItemsAndHonoursTheCount()
        {
            var manager = new RegistryStorageManager { RecentItemType = typeof( RecentFilesNode ) };
            // Files f1 to f11 are added in that order, so f11 is the newest.
            for( int i = 1; i <= 11; i++ )
                manager.Add( new RecentFilesNode { FileName = "f" + i + ".trc" } );
            var menu = new ToolStripMenuItem();
            manager.MenuItem = menu;

            Assert.Equal( 11, menu.DropDownItems.Count );
            // The newest item comes first: f11 is added last and is shown as item 1, with "&"
            // marking its access key.
            Assert.Equal( "&1 f11.trc", menu.DropDownItems[0].Text );
            // Item 10 is f2, and its access key falls on the 0, giving "1&0".
            Assert.Equal( "1&0 f2.trc", menu.DropDownItems[9].Text );
            // Each menu entry carries the item itself in its Tag.
            Assert.Same( manager.Items[0], menu.DropDownItems[0].Tag );

            // Lowering the count trims the menu that is already attached, not only menus built
            // later.
            manager.MruListCount = 2;
            Assert.Equal( 2, menu.DropDownItems.Count );
        }

        [Fact]
        public void RegisteredServersAreReadFromThe2005FileAndThe2000Key()
        {
            string em2000 = @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\Registered Servers X\SQL Server Group";
            using( RegistryKey key = Registry.CurrentUser.CreateSubKey( em2000 ) )
            {
                // The binary value is taken as a server, while the string value is not, as the
                // expected list shows.
                key.SetValue( "OLDSRV", new byte[] { 1, 2 }, RegistryValueKind.Binary );
                key.SetValue( "NotAServer", "text" );
            }
            // UserAppDataPath ends in company, product and version folders; stripping three levels
            // leaves the roaming application data folder.
            string userdir = Path.GetDirectoryName( Path.GetDirectoryName( Path.GetDirectoryName( Application.UserAppDataPath ) ) );
            string dir = Path.Combine( userdir, Path.Combine( "Microsoft", Path.Combine( "Microsoft SQL Server", Path.Combine( "90", Path.Combine( "Tools", "Shell" ) ) ) ) );
            Directory.CreateDirectory( dir );
            // The file lists two Database Engine servers and one Analysis Services server; only
            // the Database Engine ones are expected back.
            File.WriteAllText( Path.Combine( dir, "RegSrvr.xml" ),
                "<RegisteredServers><ServerType name=\"Database Engine\">" +
                "<Server><ConnectionInformation><ServerName>NEWSRV</ServerName><AuthenticationType>1</AuthenticationType><UserName>bob</UserName></ConnectionInformation></Server>" +
                "<Server><ConnectionInformation><ServerName>WINSRV</ServerName><AuthenticationType>0</AuthenticationType></ConnectionInformation></Server>" +
                "</ServerType><ServerType name=\"Analysis Services\"><Server><ConnectionInformation><ServerName>OLAP</ServerName><AuthenticationType>0</AuthenticationType></ConnectionInformation></Server></ServerType></RegisteredServers>" );
            try
            {
                var servers = RegisteredServers.GetRegisteredServersFromSQL();

                // The registry server comes first, followed by the file's servers in file order.
                Assert.Equal( new[] { "OLDSRV", "NEWSRV", "WINSRV" }, servers.ConvertAll( s => s.ServerName ).ToArray() );
                Assert.Equal( AuthenticationMode.Windows, servers[0].AuthenticationMode );
                // AuthenticationType 1 gives SQL Server authentication with the user name; 0 gives
                // Windows authentication.
                Assert.Equal( AuthenticationMode.SQLServer, servers[1].AuthenticationMode );
                Assert.Equal( "bob", servers[1].UserName );
                Assert.Equal( AuthenticationMode.Windows, servers[2].AuthenticationMode );
            }
            finally
            {
                // Cleanup sits in finally, so the key and folder are removed even when an
                // assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree( @"Software\Microsoft\Microsoft SQL Server" );
                Directory.Delete( Path.Combine( userdir, "Microsoft" ), true );
            }
        }

        [Fact]
        public void RssFeedIsCachedAndTurnedIntoHtml()
        {
            // GetTempFileName creates an empty file; the feed written to it is passed as a file
            // URI, so no network is used.
            string feed = Path.GetTempFileName();
            File.WriteAllText( feed, "<rss version=\"2.0\"><channel><title>News</title><item><title>Release 2</title><link>http://localhost/r2</link><description>Out now</description></item></channel></rss>" );
            var loader = new RssLoader( "Zalbemex.DbTools.Common.Rss.Rss.xslt", new Uri( feed ).AbsoluteUri );
            // A cache left by an earlier run is removed, so CacheExists below reflects this run
            // only.
            if( loader.CacheExists )
                File.Delete( loader.CacheFileName );

            using( var browser = new WebBrowser() )
            {
                loader.Init( browser );
                // Polls up to 100 times at 50 ms, about 5 seconds, for the cache file to appear,
                // then waits 200 ms more before the browser is disposed.
                for( int i = 0; i < 100 && !loader.CacheExists; i++ )
                    Thread.Sleep( 50 );
                Thread.Sleep( 200 );
            }
            Assert.True( loader.CacheExists );
            Assert.Contains( "Release 2", File.ReadAllText( loader.CacheFileName ) );

            // The private GetHtmlFromCache is called through reflection, so renaming it breaks
            // this test at run time, not at compile time.
            var html = (string)typeof( RssLoader ).GetMethod( "GetHtmlFromCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).Invoke( loader, null );
            Assert.Contains( "<h3>News</h3>", html );
            Assert.Contains( "<a href=\"http://localhost/r2\">Release 2</a>", html );
            File.Delete( feed );
        }

        /// <summary>
        /// One property has a published name and one does not; the dynamic properties are 42 and
        /// DBNull.
        /// </summary>
        private class Holder : PropertyHolderBase
        {
            public Holder( bool readOnly ) : base( readOnly ) { }

            [PublishedName( "Shown name" )]
            public string Shown { get; set; }

            public string Hidden { get; set; }

            public override System.Collections.Generic.Dictionary<string, object> GenerateDynamicProperties()
            {
                return new System.Collections.Generic.Dictionary<string, object> { { "Rows", 42 }, { "Empty", DBNull.Value } };
            }
        }

        [Fact]
        public void PublishedNamePropertiesAreTheOnlyOnesShown()
        {
            var holder = new Holder( false ) { Shown = "a", Hidden = "b" };
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties( holder );

            // Only Shown carries PublishedName, so Hidden is not listed.
            Assert.Equal( 1, props.Count );
            Assert.Equal( "Shown name", props[0].DisplayName );
            Assert.False( props[0].IsReadOnly );
            props[0].SetValue( holder, "changed" );
            Assert.Equal( "changed", holder.Shown );

            // Passing true to the constructor makes the published property read-only.
            Assert.True( TypeDescriptor.GetProperties( new Holder( true ) )[0].IsReadOnly );

            holder.DynamicPropertiesGeneration = true;
            props = TypeDescriptor.GetProperties( holder );
            // Once dynamic generation is on, the dictionary entries replace the published
            // properties, so Shown is no longer listed either.
            Assert.Equal( 1, props.Count );   // null and DBNull values are left out
            Assert.Equal( "Rows", props[0].Name );
            Assert.Equal( 42, props[0].GetValue( holder ) );
        }

        [Fact]
        public void FatalErrorIsWrittenToTheLog()
        {
            // A fresh GUID as the message keeps the check from matching earlier entries in the log
            // file.
            string marker = Guid.NewGuid().ToString();
            LogManager.Instance.WriteFatal( new InvalidOperationException( marker ) );

            string log = File.ReadAllText( LogManager.Instance.LogFileName );
            // The expected entry is "FATAL", then the exception's full type name, a colon and its
            // message.
            Assert.Contains( "FATAL System.InvalidOperationException: " + marker, log );
        }
    }
}
