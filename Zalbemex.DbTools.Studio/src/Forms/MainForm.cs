/*
 * Hosts the Server Explorer and the plug-in tabs, and publishes itself and its shared managers
 * through static properties. The recent-server lists are loaded from the registry in the
 * constructor and saved on close. OnLoad creates one instance of every plug-in factory and
 * registers its commands with the explorer. OpenPlugin initializes a plug-in, stores its window in
 * _plugins and adds a tab. ClosePlugin, OnServerDisconnect and the tab's PageClosing handler
 * remove the _plugins entry and close the plug-in. The dictionary keyed by window is what links a
 * tab page back to its plug-in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Controls;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Studio.Controls;
using Const=Zalbemex.DbTools.Studio.Properties.Resources;

namespace Zalbemex.DbTools.Studio.Forms
{
    /// <summary>
    /// The main window: the Server Explorer beside a tab area for plug-in windows, and a status bar.
    /// The recent servers and connections are loaded from the registry at start and saved on close.
    /// </summary>
    public class MainForm : Form
    {
        private const string RecentServersKey = @"Software\Zalbemex\DbTools\RecentServers";
        private const string RecentConnectionsKey = @"Software\Zalbemex\DbTools\RecentConnections";

        /// <summary>
        /// Set by the constructor. The static accessors are meaningful only after a MainForm has
        /// been built.
        /// </summary>
        private static MainForm _instance;
        private static RegistryStorageManager _recentServersManager;
        private static RegistryStorageManager _recentConnectionsManager;
        private static ServerExplorerCtrl _serverExplorer;

        private XPTabControl tabPlugins = new XPTabControl();
        private ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        /// <summary>
        /// Maps each tab's window to the plug-in that made it. Pages and plug-ins are found through
        /// this map in both directions.
        /// </summary>
        private Dictionary<Control, IPlugin> _plugins = new Dictionary<Control, IPlugin>();

        public MainForm()
        {
            _instance = this;
            _recentServersManager = new RegistryStorageManager();
            _recentServersManager.RecentItemType = typeof( RecentConnection );
            _recentServersManager.Load( RecentServersKey );
            _recentConnectionsManager = new RegistryStorageManager();
            _recentConnectionsManager.RecentItemType = typeof( RecentConnection );
            _recentConnectionsManager.Load( RecentConnectionsKey );

            _serverExplorer = new ServerExplorerCtrl();
            _serverExplorer.Dock = DockStyle.Fill;
            tabPlugins.Dock = DockStyle.Fill;
            ContextMenuStrip pageMenu = new ContextMenuStrip();
            // Closing from the menu goes through AskCanClosePage, so the PageClosing handler below
            // decides and closes the plug-in.
            pageMenu.Items.Add( "Close", null, delegate { if( tabPlugins.SelectedTabPage != null ) tabPlugins.AskCanClosePage( tabPlugins.SelectedTabPage ); } );
            tabPlugins.PageContextMenuStrip = pageMenu;
            tabPlugins.PageClosing += new EventHandler<XPTabPageCancelEventArgs>( tabPlugins_PageClosing );
            tabPlugins.SelectedIndexChanged += new EventHandler<XPTabPageChangeEventArgs>( tabPlugins_SelectedIndexChanged );

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add( _serverExplorer );
            split.Panel2.Controls.Add( tabPlugins );
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add( statusLabel );
            // The split container is added before the status strip, so the strip docks to the
            // bottom first and the split fills the rest.
            Controls.Add( split );
            Controls.Add( statusStrip );

            Text = Const.ProductName;
            ClientSize = new Size( 900, 600 );
            split.SplitterDistance = 250;
            StatusText = Strings.Caption_Ready;
        }

        public static MainForm Instance
        {
            get { return _instance; }
        }

        public static RegistryStorageManager RecentServersManager
        {
            get { return _recentServersManager; }
        }

        public static RegistryStorageManager RecentConnectionsManager
        {
            get { return _recentConnectionsManager; }
        }

        public static ServerExplorerCtrl ServerExplorer
        {
            get { return _serverExplorer; }
        }

        public string StatusText
        {
            get { return statusLabel.Text; }
            set { statusLabel.Text = value; }
        }

        /// <summary>
        /// Each loaded factory gets one initialized instance and its commands in the explorer,
        /// then the explorer fills its tree.
        /// </summary>
        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );
            foreach( IPluginFactory factory in Program.pluginLoader.PluginFactories )
            {
                IPlugin plugin = factory.CreatePluginInstance();
                plugin.Init();
                Program.pluginLoader.InitializedPlugins.Add( plugin );
                _serverExplorer.RegisterPluginCommands( factory );
            }
            _serverExplorer.PluginRegistrationComplete();
            _serverExplorer.RefreshData();
        }

        protected override void OnFormClosed( FormClosedEventArgs e )
        {
            // Writes back the two lists loaded in the constructor, under the same keys.
            _recentServersManager.Save( RecentServersKey );
            _recentConnectionsManager.Save( RecentConnectionsKey );
            base.OnFormClosed( e );
        }

        /// <summary>
        /// A plug-in is visible in the explorer when its assembly's Plugin attribute has the
        /// ServerAnalysis flag.
        /// </summary>
        public bool IsPluginVisible( IPluginFactory factory )
        {
            PluginAttribute attr = (PluginAttribute)Attribute.GetCustomAttribute( factory.GetType().Assembly, typeof( PluginAttribute ) );
            // A bit test: any other flags set alongside ServerAnalysis still count as visible.
            return attr != null && ( attr.Type & PluginTypes.ServerAnalysis ) == PluginTypes.ServerAnalysis;
        }

        public IPlugin OpenPlugin( Guid pluginId, RecentConnection conn )
        {
            foreach( IPluginFactory factory in Program.pluginLoader.PluginFactories )
            {
                // Only the first factory with a matching id is used. An unknown id returns null.
                if( factory.PluginId == pluginId )
                    return OpenPlugin( factory, conn, null );
            }
            return null;
        }

        public IPlugin OpenPlugin( IPluginFactory factory )
        {
            return OpenPlugin( factory, null, null );
        }

        /// <summary>
        /// Creates the plug-in (or takes the given instance), connects it and shows its window in a
        /// server tab; an instance already shown is selected. Returns null when the plug-in could
        /// not connect or the tab limit refused it.
        /// </summary>
        public IPlugin OpenPlugin( IPluginFactory factory, RecentConnection conn, IPlugin instance )
        {
            // A null instance matches no stored window, so a new plug-in is always created.
            Control shown = FindWindow( instance );
            if( shown != null )
            {
                tabPlugins.SelectedTabPage = FindPage( shown );
                return instance;
            }

            IPlugin plugin = instance ?? factory.CreatePluginInstance();
            Control window;
            try
            {
                if( conn != null )
                    plugin.Init( conn );
                else
                    plugin.Init();
                window = plugin.GetWindow();
            }
            catch( Exception ex )
            {
                LogManager.Instance.WriteFatal( ex );
                MessageBox.Show( ex.Message, Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return null;
            }

            // Stored before the tab is added so that the PageClosing handler can find this plug-in
            // for the window if the collection refuses the page.
            _plugins[window] = plugin;
            // With a connection, the caption appends the connection's ToString text to the plug-in
            // name.
            string caption = conn == null ? factory.PluginName : factory.PluginName + " - " + conn;
            if( tabPlugins.TabPages.Add( caption, false, window ) == null )
                return null;
            return plugin;
        }

        /// <summary>
        /// Asks the plug-in whether it can close, then removes its tab and closes it.
        /// </summary>
        public void ClosePlugin( IPlugin plugin, bool confirm )
        {
            // A plug-in that refuses keeps its tab and stays open.
            if( !plugin.CanClose( confirm ) )
                return;
            Control window = FindWindow( plugin );
            if( window != null )
            {
                // The entry is removed before the page, so if removing the page raises
                // PageClosing, the handler finds no plug-in and does not close it a second time.
                _plugins.Remove( window );
                XPTabPage page = FindPage( window );
                if( page != null )
                    tabPlugins.TabPages.Remove( page );
            }
            plugin.Close();
        }

        /// <summary>
        /// Closes the plug-ins connected to the server that was disconnected.
        /// </summary>
        public void OnServerDisconnect( RecentConnection conn )
        {
            // Iterates a copy because ClosePlugin removes entries from _plugins, and changing a
            // dictionary while enumerating it throws.
            foreach( IPlugin plugin in new List<IPlugin>( _plugins.Values ) )
            {
                // Closes without asking for confirmation, since the server is already gone.
                if( conn.Equals( plugin.Connection ) )
                    ClosePlugin( plugin, false );
            }
        }

        private XPTabPage FindPage( Control window )
        {
            foreach( XPTabPage page in tabPlugins.TabPages )
            {
                if( page.Control == window )
                    return page;
            }
            return null;
        }

        /// <summary>
        /// A linear search by value. It returns the first window whose plug-in is the same
        /// reference.
        /// </summary>
        private Control FindWindow( IPlugin plugin )
        {
            foreach( KeyValuePair<Control, IPlugin> pair in _plugins )
            {
                if( pair.Value == plugin )
                    return pair.Key;
            }
            return null;
        }

        /// <summary>
        /// A page closing from its menu, or refused by the tab limit, closes its plug-in; only an
        /// open page asks the plug-in to confirm.
        /// </summary>
        private void tabPlugins_PageClosing( object sender, XPTabPageCancelEventArgs e )
        {
            IPlugin plugin;
            // Pages whose window no plug-in owns, including ones already removed from the map,
            // close without any checks.
            if( e.TabPage.Control == null || !_plugins.TryGetValue( e.TabPage.Control, out plugin ) )
                return;
            // The page is still in the collection only when it was open. That result is passed as
            // the confirm flag.
            if( !plugin.CanClose( tabPlugins.TabPages.IndexOf( e.TabPage ) > -1 ) )
            {
                // Cancelling keeps both the page and the plug-in.
                e.Cancel = true;
                return;
            }
            _plugins.Remove( e.TabPage.Control );
            plugin.Close();
        }

        private void tabPlugins_SelectedIndexChanged( object sender, XPTabPageChangeEventArgs e )
        {
            // Only windows that implement IPluginPage are told that they were hidden or shown. The
            // previous page is hidden before the new one is shown.
            if( e.PreviousPage != null && e.PreviousPage.Control is IPluginPage )
                ( (IPluginPage)e.PreviousPage.Control ).OnHide();
            if( e.TabPage != null && e.TabPage.Control is IPluginPage )
                ( (IPluginPage)e.TabPage.Control ).OnShow();
        }
    }
}
