using System;
using System.Collections.Generic;

using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Interface that defines the services supported by the host application.
    /// The host application (e.g DBTools) must implement this interface and register it with the framework so
    /// that plugins can invoke these services during execution.
    /// </summary>
    public interface IApplicationServices
    {
        /// <summary>
        /// Returns the connection chosen by the user.
        /// </summary>
        RecentConnection ConnectToTheServer();
        RecentConnection ConnectToTheServer(RecentConnection connection);
        RecentConnection ConnectToDatabase();

        /// <summary>
        /// Opens the plugin whose factory has the given PluginId on the given connection.
        /// </summary>
        void OpenPlugin(Guid pluginId, RecentConnection conn);

        void ClosePlugin(IPlugin plugin, 
            bool confirm);

        void ShowExceptionDialog(List<Exception> exceptions, string caption, string statusText);

        IProgressForm ProgressForm { get; }

        /// <summary>
        /// Records an unrecoverable error in the host log.
        /// </summary>
        void LOG_WriteFatal(Exception ex);
    }
}
