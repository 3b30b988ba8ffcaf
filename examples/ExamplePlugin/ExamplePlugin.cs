/*
 * Registers a ServerAnalysis plug-in named Example and supplies its factory and its per-connection
 * plug-in. The factory returns fixed names and blank images, and its create methods all go through
 * the parameterless one, which raises PluginCreated. Only the connection overloads then call Init.
 * IsPluginInstalled asks the IDatabaseServices service whether sys.schemas holds a schema named
 * SchemaName. The plug-in prepares script deployment under that same name when connected, fills
 * its list box with the server's databases, and unprepares the name in DeinstallUI.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.AppSettings;
using Zalbemex.DbTools.Plugin.Framework;

[assembly: Plugin( "Example", PluginTypes.ServerAnalysis, "1.0" )]

namespace Zalbemex.DbTools.Examples
{
    /// <summary>
    /// An example plug-in: installing it on a server creates its schema, and its window lists the
    /// server's databases.
    /// </summary>
    public class ExamplePluginFactory : IPluginFactory
    {
        /// <summary>
        /// The install check, OnConnected and DeinstallUI all use this name. Changing it means
        /// schemas made under the old name no longer count as installed.
        /// </summary>
        internal const string SchemaName = "example";

        /// <summary>
        /// The sender is the new plug-in, raised before any Init, so handlers see an instance with
        /// no connection yet.
        /// </summary>
        public event EventHandler PluginCreated;

        /// <summary>
        /// A new Guid object on each read, but parsed from the same string, so the value never
        /// changes.
        /// </summary>
        public Guid PluginId { get { return new Guid( "{6F1D2C3A-8E54-4B7A-9C1E-2A3B4C5D6E7F}" ); } }
        public string PluginName { get { return "Example"; } }
        public string FileCommandNameOpenFile { get { return "Open Example file..."; } }
        public string ServerCommandName { get { return "Example"; } }
        public string ServerCommandNameInstall { get { return "Install Example"; } }
        public string ServerCommandNameOpen { get { return "Open Example"; } }
        public string DatabaseCommandName { get { return "Example"; } }
        /// <summary>
        /// Each read allocates a fresh blank bitmap rather than sharing one image.
        /// </summary>
        public Image PluginImage24x24 { get { return new Bitmap( 24, 24 ); } }
        public Image PluginImage16x16 { get { return new Bitmap( 16, 16 ); } }
        /// <summary>
        /// Null here and in the two settings members below: the example has no icon, settings or
        /// settings control.
        /// </summary>
        public Icon MainIcon { get { return null; } }
        public string SettingsSectionName { get { return "Example"; } }
        public ApplicationSettingsBase Settings { get { return null; } }
        public ISettingsUserControl SettingsControl { get { return null; } }

        public IPlugin CreatePluginInstance()
        {
            ExamplePlugin plugin = new ExamplePlugin();
            plugin.PluginFactory = this;
            if( PluginCreated != null )
                PluginCreated( plugin, EventArgs.Empty );
            return plugin;
        }

        /// <summary>
        /// The same as passing silentMode false.
        /// </summary>
        public IPlugin CreatePluginInstance( RecentConnection connection )
        {
            return CreatePluginInstance( connection, false );
        }

        /// <summary>
        /// silentMode is not used, so both connection overloads behave alike: create (raising
        /// PluginCreated), then Init with the connection.
        /// </summary>
        public IPlugin CreatePluginInstance( RecentConnection connection, bool silentMode )
        {
            IPlugin plugin = CreatePluginInstance();
            plugin.Init( connection );
            return plugin;
        }

        /// <summary>
        /// Throws instead of returning null, so a caller must avoid offering the open-file command
        /// or catch the exception.
        /// </summary>
        public IPlugin CreatePluginInstanceFromFile()
        {
            throw new NotSupportedException( "The example reads no files." );
        }

        public bool IsPluginInstalled( RecentConnection conn )
        {
            IDatabaseServices db = (IDatabaseServices)ApplicationServices.GetService( typeof( IDatabaseServices ) );
            // The schema name goes in as a parameter; any returned row counts as installed.
            return db.ExecuteSql( conn, "select name from sys.schemas where name = @name", new string[] { "@name" }, new object[] { SchemaName } ).Rows.Count > 0;
        }

        public List<IPlugin> GetInstalledInstances( RecentConnection conn )
        {
            // Always empty, even when IsPluginInstalled is true.
            return new List<IPlugin>();
        }

        public void ConfirmLicense( RecentConnection conn )
        {
            throw new NotSupportedException( "The example has no licence." );
        }

        public void VerifyLicense( RecentConnection conn )
        {
            throw new NotSupportedException( "The example has no licence." );
        }
    }

    public class ExamplePlugin : PluginBase
    {
        /// <summary>
        /// One list box per instance; GetWindow hands back this same control every time.
        /// </summary>
        private ListBox _databases = new ListBox();

        public override string DisplayName { get { return "Example"; } }

        /// <summary>
        /// Connecting installs the example's schema (once) and lists the databases.
        /// </summary>
        protected override void OnConnected()
        {
            DatabaseServices.PrepareScriptDeployment( Connection, ExamplePluginFactory.SchemaName );
            // Cleared first so a second connect does not list each database twice.
            _databases.Items.Clear();
            _databases.Items.AddRange( DatabaseServices.GetDatabases( Connection ) );
        }

        public override Control GetWindow()
        {
            return _databases;
        }

        public override Control GetServerInformationalPanel()
        {
            return null;
        }

        public override void DeinstallUI( bool showWarning, bool showErrors )
        {
            // showWarning and showErrors are ignored; the call goes straight to the service with
            // the schema name.
            DatabaseServices.UnprepareScriptDeployment( Connection, ExamplePluginFactory.SchemaName );
        }
    }
}
