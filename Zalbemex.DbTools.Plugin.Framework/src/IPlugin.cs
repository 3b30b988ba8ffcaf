/*
 * Defines what the host needs from every plugin: initialization with or without a connection, the
 * window and server panel it shows, close checks, and access to the host's database and
 * application services. Collected exceptions, a parameter bag and the Connected event let the host
 * see results and react when a connection is made.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;

using Zalbemex.DbTools.Common;


namespace Zalbemex.DbTools.Plugin.Framework
{
	/// <summary>
	/// Contract between all plugins 
	/// </summary>
    public interface IPlugin
	{
        string DisplayName { get; }

        void Init();

        void Init(RecentConnection connection);

		bool Activated();

		void Close();

		Control GetWindow();

		PluginTypes PluginType { get; }

        RecentConnection Connection { get; set; }

        string FileName { get; set; }

        IDbConnection NativeConnection { get; }

        event EventHandler Connected;

		IPluginFactory PluginFactory { get; }

        /// <summary>
        /// PluginBase returns true by default, so the host closes such plugins without asking.
        /// </summary>
        bool CanClose(bool confirm);

        Control GetServerInformationalPanel();

        IDatabaseServices DatabaseServices { get; }

        IApplicationServices ApplicationServices { get; }

        List<Exception> Exceptions { get; }

        List<Exception> NonCriticalExceptions { get; }

        void DeinstallUI(bool showWarning, bool showErrors);

        Dictionary<string, object> Parameters { get; }

        void ShowModal();

        bool IsSysAdminServerRole();

        void SendReport();
    }
}
