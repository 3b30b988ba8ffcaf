/*
 * These tests drive the Studio's main form, plug-in loader, recent-server store, connection
 * dialog, exception and progress dialogs, and color settings. Before each form-based test,
 * StartLikeTheStudio uses reflection to point the service locator at the Studio's assembly. It
 * also installs a fresh static plug-in loader and wipes the recent-servers registry key. Forms,
 * the server explorer and the recent list are reached through static members of MainForm, so tests
 * that create forms share that state and rebuild it on start. Message boxes are answered by
 * caption through Dialogs.CloseWhenShown, which also collects what was shown. The helpers find
 * controls depth-first and invoke private handlers by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Controls;
using Zalbemex.DbTools.Examples;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Studio;
using Zalbemex.DbTools.Studio.AppSettings;
using Zalbemex.DbTools.Studio.ApplicationServices;
using Zalbemex.DbTools.Studio.Forms;

namespace Zalbemex.DbTools.Tests
{
    public class StudioTests
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER that holds the recent servers; tests delete it so each
        /// starts with an empty list and leaves none behind.
        /// </summary>
        private const string ServersKey = @"Software\Zalbemex\DbTools\RecentServers";

        /// <summary>
        /// The Studio's start: its exe is the entry assembly that the service locator scans, and
        /// the plug-ins are the dlls beside it (here the test folder, which holds the example).
        /// </summary>
        private static void StartLikeTheStudio()
        {
            // GetField returns null if the private field is renamed, so SetValue would then throw
            // a NullReferenceException rather than silently skip the setup.
            typeof( ApplicationServices ).GetField( "_asm", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, typeof( Program ).Assembly );
            // The loader is a static on Program, so replacing it here gives each test a loader of
            // its own instead of one left behind by an earlier test.
            Program.pluginLoader = new PluginLoader( "*.dll" );
            // Passing false makes a missing key a no-op instead of an ArgumentException.
            Registry.CurrentUser.DeleteSubKeyTree( ServersKey, false );
        }

        /// <summary>
        /// Pre-order search: each child is tested before its own descendants and before its later
        /// siblings, so the first match in Controls order wins; returns null when nothing matches.
        /// </summary>
        private static T Find<T>( Control parent ) where T : Control
        {
            foreach( Control c in parent.Controls )
            {
                T found = c as T ?? Find<T>( c );
                if( found != null )
                    return found;
            }
            return null;
        }

        /// <summary>
        /// GetMethod matches by name only: an overloaded name throws AmbiguousMatchException, and a
        /// public method of that name is not found, giving a NullReferenceException. Exceptions
        /// from the method itself arrive wrapped in TargetInvocationException.
        /// </summary>
        private static object Call( object target, string method, params object[] args )
        {
            return target.GetType().GetMethod( method, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( target, args );
        }

        /// <summary>
        /// The form's first TreeView in search order, taken as the server explorer's tree.
        /// </summary>
        private static TreeView Tree( MainForm form )
        {
            return Find<TreeView>( form );
        }

        [Fact]
        public void PluginLoaderFindsTheExampleFactory()
        {
            // Built directly with the same pattern, so the single factory found is the one from
            // the example plug-in beside the test assembly.
            var loader = new PluginLoader( "*.dll" );
            IPluginFactory factory = Assert.Single( loader.PluginFactories );
            Assert.IsType<ExamplePluginFactory>( factory );
            loader.AddPluginAssembly( "Zalbemex.DbTools.Common.dll" );   // no factory in it: nothing added
            Assert.Single( loader.PluginFactories );

            // A plug-in whose base class's assembly is missing, and one whose factory interface is
            // only named IPluginFactory: both are skipped.
            string dir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
            Directory.CreateDirectory( dir );
            // This assembly is run-only and never written to disk, so the Derived type saved next
            // has a base class whose assembly cannot be found when the file is loaded.
            Type missing = AppDomain.CurrentDomain.DefineDynamicAssembly( new AssemblyName( "MissingBase" ), AssemblyBuilderAccess.Run )
                .DefineDynamicModule( "MissingBase" ).DefineType( "Base", TypeAttributes.Public ).CreateType();
            var orphan = AppDomain.CurrentDomain.DefineDynamicAssembly( new AssemblyName( "Orphan" ), AssemblyBuilderAccess.Save, dir );
            orphan.DefineDynamicModule( "Orphan", "Orphan.dll" ).DefineType( "Derived", TypeAttributes.Public, missing ).CreateType();
            orphan.Save( "Orphan.dll" );
            var other = AppDomain.CurrentDomain.DefineDynamicAssembly( new AssemblyName( "Other" ), AssemblyBuilderAccess.Save, dir );
            ModuleBuilder module = other.DefineDynamicModule( "Other", "Other.dll" );
            // An interface with the same simple name as the real one, but in another assembly and
            // namespace, so that a match by name alone would wrongly accept Factory.
            Type named = module.DefineType( "Zalbemex.Other.IPluginFactory", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract ).CreateType();
            module.DefineType( "Zalbemex.Other.Factory", TypeAttributes.Public, null, new[] { named } ).CreateType();
            other.Save( "Other.dll" );
            // Neither call may throw or add a factory: the count stays at the single example
            // factory.
            loader.AddPluginAssembly( Path.Combine( dir, "Orphan.dll" ) );
            loader.AddPluginAssembly( Path.Combine( dir, "Other.dll" ) );
            Assert.Single( loader.PluginFactories );
            Directory.Delete( dir, true );
        }

        [Fact]
        public void RecentServersSurviveARestart()
        {
            StartLikeTheStudio();
            var first = new MainForm();
            first.Show();
            // The password is set after the initializer, so it is stored through the same property
            // the assertion reads back.
            var conn = new RecentConnection { ServerName = "SavedServer", UserName = "sa", AuthenticationMode = AuthenticationMode.SQLServer };
            conn.PasswordInRegistry = "Secret1";
            MainForm.ServerExplorer.AddServer( conn );
            // AddServer builds the tree node and Add records the entry in the recent list; the
            // second form should rebuild both.
            MainForm.RecentServersManager.Add( conn );
            first.Close();

            var second = new MainForm();
            second.Show();
            // Exactly one entry must come back, including its password.
            var saved = (RecentConnection)Assert.Single( MainForm.RecentServersManager.Items.Cast<object>() );
            Assert.Equal( "SavedServer", saved.ServerName );
            Assert.Equal( "Secret1", saved.PasswordInRegistry );
            // The root node is looked up by its key nodeServers, and its only child must be the
            // saved server.
            Assert.Equal( "SavedServer", Assert.Single( Tree( second ).Nodes["nodeServers"].Nodes.Cast<TreeNode>() ).Text );
            second.Close();
            Registry.CurrentUser.DeleteSubKeyTree( ServersKey, false );
        }

        [Fact]
        public void ServerNodeOpensThePluginInTabsUpToTheLimit()
        {
            StartLikeTheStudio();
            // Run before the form exists, so the example is not deployed on the server and the
            // expanded node offers Install rather than Open.
            var db = new SqlServerTraceServices();
            RecentConnection conn = SqlServerTraceServicesTests.Conn();
            db.UnprepareScriptDeployment( conn, "example" );
            var form = new MainForm();
            form.Show();
            XPTabControl tabs = Find<XPTabControl>( form );

            // Expanding a connected server lists the example's install command and, being the
            // only plug-in node, opens it at once.
            conn.LastAccessTime = DateTime.Now;
            TreeNode server = MainForm.ServerExplorer.AddServer( conn );
            server.Expand();
            Assert.Equal( "Install Example", Assert.Single( server.Nodes.Cast<TreeNode>() ).Text );
            XPTabPage page = Assert.Single( tabs.TabPages.Cast<XPTabPage>() );
            // The example's page shows a ListBox, and both the items and their order must match.
            Assert.Equal( new object[] { "Inventory", "Sales" }, ( (ListBox)page.Control ).Items.Cast<object>().ToArray() );

            // Mono raises NodeMouseClick for a click on the +/- box too: that click is the tree's.
            TreeView tree = Tree( form );
            // The y value is the vertical middle of the node's row. The loop scans x from 0 up to
            // the node's left edge for the first pixel the tree reports as the +/- box; First
            // throws if no such pixel exists.
            int y = server.Bounds.Top + server.Bounds.Height / 2;
            int box = Enumerable.Range( 0, server.Bounds.Left ).First( x => tree.HitTest( x, y ).Location == TreeViewHitTestLocations.PlusMinus );
            // The private handler gets a click on the +/- box. The node still being expanded and
            // no second tab being opened show that the handler left that click to the tree.
            Call( MainForm.ServerExplorer, "treeConnections_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs( server, MouseButtons.Left, 1, box, y ) );
            Assert.True( server.IsExpanded );
            Assert.Single( tabs.TabPages.Cast<XPTabPage>() );

            // With the example now opened, the refresh relabels the node from Install to Open.
            MainForm.ServerExplorer.RefreshPluginState();
            Assert.Equal( "Open Example", server.Nodes[0].Text );

            // Plug-ins open through this service interface, so pages opened here and through the
            // form count toward the same limit.
            var services = (IApplicationServices)ApplicationServices.GetService( typeof( IApplicationServices ) );
            Guid exampleId = Program.pluginLoader.PluginFactories[0].PluginId;
            services.OpenPlugin( exampleId, conn );
            IPlugin third = form.OpenPlugin( exampleId, conn );
            // Three pages: the one opened on expand plus the two just opened.
            Assert.Equal( 3, tabs.TabPages.Count );

            // The fourth request is refused with one warning, answered OK, and no page is added.
            List<string> warned = Dialogs.CloseWhenShown( "Server Max reached", DialogResult.OK );
            Assert.Null( form.OpenPlugin( exampleId, conn ) );
            Assert.Single( warned );
            Assert.Equal( 3, tabs.TabPages.Count );

            // Closing a plug-in removes its page and closes the plug-in's native connection.
            services.ClosePlugin( third, false );
            Assert.Equal( 2, tabs.TabPages.Count );
            Assert.Equal( System.Data.ConnectionState.Closed, third.NativeConnection.State );

            // The first item of the page context menu takes the count from two pages to one.
            tabs.PageContextMenuStrip.Items[0].PerformClick();
            Assert.Single( tabs.TabPages.Cast<XPTabPage>() );

            // Disconnecting the server closes every page still open for it.
            form.OnServerDisconnect( conn );
            Assert.Empty( tabs.TabPages );
            form.Close();
        }

        [Fact]
        public void ServersAreRemovedAndClearedFromTheTree()
        {
            StartLikeTheStudio();
            var form = new MainForm();
            form.Show();
            TreeView tree = Tree( form );
            foreach( string name in new[] { "One", "Two" } )
            {
                var conn = new RecentConnection { ServerName = name };
                MainForm.ServerExplorer.AddServer( conn );
                MainForm.RecentServersManager.Add( conn );
            }
            TreeNode servers = tree.Nodes["nodeServers"];

            // Node keys here are the lowercased server name, so "one" finds the node added for
            // "One".
            tree.SelectedNode = servers.Nodes["one"];
            // Answers Yes to the confirmation captioned with the product name; asked gets one
            // entry per box shown.
            List<string> asked = Dialogs.CloseWhenShown( Studio.Properties.Resources.ProductName, DialogResult.Yes );
            // Goes through the tree's protected OnKeyDown as a key press would, and removes both
            // the node and the recent entry.
            Call( tree, "OnKeyDown", new KeyEventArgs( Keys.Delete ) );
            Assert.Single( asked );
            Assert.Equal( new[] { "Two" }, servers.Nodes.Cast<TreeNode>().Select( n => n.Text ).ToArray() );
            Assert.Equal( "Two", ( (RecentConnection)Assert.Single( MainForm.RecentServersManager.Items.Cast<object>() ) ).ServerName );

            asked = Dialogs.CloseWhenShown( Studio.Properties.Resources.ProductName, DialogResult.Yes );
            // The handler is called with a null sender; after the Yes answer, the tree and the
            // recent list are both empty.
            Call( MainForm.ServerExplorer, "menuClearServersList_Click", null, EventArgs.Empty );
            Assert.Single( asked );
            Assert.Empty( servers.Nodes );
            Assert.Empty( MainForm.RecentServersManager.Items );
            form.Close();
        }

        [Fact]
        public void ConnectionDialogTestsTheConnectionAndKeepsItOpenOnFailure()
        {
            var conn = SqlServerTraceServicesTests.Conn( password: "wrong" );
            var form = new ServerConnectionForm( conn );
            int ticks = 0;
            // A Forms timer ticks on the UI thread inside ShowDialog's modal loop. Only the first
            // tick after a reset clicks the accept button, so each reset allows exactly one more
            // attempt.
            var clicker = new System.Windows.Forms.Timer { Interval = 300 };
            clicker.Tick += delegate
            {
                if( ++ticks == 1 )
                    form.AcceptButton.PerformClick();
            };
            // The callback runs while the error box is still up: the dialog must still be visible,
            // and the password is corrected before the box closes.
            List<string> errors = Dialogs.CloseWhenShown( Studio.Properties.Resources.ProductName, DialogResult.OK, error =>
            {
                // The failed test keeps the dialog; the right password then passes.
                Assert.True( form.Visible );
                conn.Password = "Secret1";
                form.Connection = conn;
                ticks = 0;
            } );
            clicker.Start();
            DialogResult result = form.ShowDialog();
            clicker.Stop();

            // One error comes from the wrong password; the second attempt succeeds and the dialog
            // closes with OK.
            Assert.Single( errors );
            Assert.Equal( DialogResult.OK, result );
            Assert.True( conn.Connected );
            Assert.Equal( "stubhost", conn.EffectiveServerName );
        }

        [Fact]
        public void ExceptionDialogLogsAndListsTheExceptions()
        {
            // A unique marker ties the caption and the log line to this run, since the log file
            // may hold entries from earlier runs.
            string marker = Guid.NewGuid().ToString();
            string[] listed = null;
            List<string> closed = Dialogs.CloseWhenShown( "Errors " + marker, DialogResult.OK,
                f => listed = Find<ListBox>( f ).Items.Cast<string>().ToArray() );

            new ApplicationServicesImpl().ShowExceptionDialog( new List<Exception> { new ArgumentException( marker ), new TimeoutException( "late" ) }, "Errors " + marker, "2 errors" );

            Assert.Single( closed );
            // Each item reads as the short type name, a colon and the message, in the order the
            // exceptions were given.
            Assert.Equal( new[] { "ArgumentException: " + marker, "TimeoutException: late" }, listed );
            // The log names the full type name after FATAL.
            Assert.Contains( "FATAL System.ArgumentException: " + marker, System.IO.File.ReadAllText( LogManager.Instance.LogFileName ) );
        }

        [Fact]
        public void ProgressFormIsModalWhileItsThreadRuns()
        {
            IProgressForm progress = new ApplicationServicesImpl().ProgressForm;
            object seen = null;
            bool activeWhileRunning = false;
            // The worker gets the parameter passed to ShowProgressForm, and it queries, updates
            // and closes the form from its own thread.
            var thread = new Thread( p =>
            {
                seen = p;
                activeWhileRunning = progress.IsProgressFormActive();
                progress.UpdateProgress( 50, "half way" );
                progress.CloseProgressForm( DialogResult.Abort );
            } );

            // Blocks until the form closes; the worker's CloseProgressForm sets the result
            // returned here.
            DialogResult result = progress.ShowProgressForm( "Working", thread, "param" );

            Assert.Equal( DialogResult.Abort, result );
            Assert.Equal( "param", seen );
            Assert.True( activeWhileRunning );
            // Once the form has closed, it no longer reports itself as active.
            Assert.False( progress.IsProgressFormActive() );
        }

        [Fact]
        public void ColorSettingsAreSavedPerUserAndReadBack()
        {
            // Starting with no saved colors means the default must apply.
            Registry.CurrentUser.DeleteSubKeyTree( @"Software\Zalbemex\DbTools\Colors", false );
            var settings = new ColorSettings();
            Assert.Equal( SystemColors.Info, settings.MeasurementColumnBackColor );
            settings.MeasurementColumnBackColor = Color.Navy;
            settings.Save();

            // A new instance must read the saved value back from the registry.
            Assert.Equal( Color.Navy, new ColorSettings().MeasurementColumnBackColor );
            Registry.CurrentUser.DeleteSubKeyTree( @"Software\Zalbemex\DbTools\Colors", false );
        }
    }
}
