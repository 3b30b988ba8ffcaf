/*
 * Describes the object the loader creates once for each plugin assembly and then uses to create
 * plugin instances from a connection, from no connection or from a file. Besides creation, it
 * supplies the command names, images, icon and settings the host shows for the plugin, along with
 * license checks and a lookup of instances already installed on a server.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;

using Zalbemex.DbTools.Common.AppSettings;
using Zalbemex.DbTools.Common;


namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Represents an object which can create instances of a plugin
    /// </summary>
	public interface IPluginFactory
	{
        /// <summary>
        /// PluginLoader keys its factory dictionary by this value using Add, so two loaded
        /// factories that return the same id make loading throw an ArgumentException.
        /// </summary>
        Guid PluginId { get; }

        String FileCommandNameOpenFile { get; }
        String ServerCommandName { get; }
        String ServerCommandNameInstall { get; }
        String ServerCommandNameOpen { get; }
        String DatabaseCommandName { get; }

        IPlugin CreatePluginInstance(RecentConnection connection);
        IPlugin CreatePluginInstance(RecentConnection connection, bool silentMode);
        IPlugin CreatePluginInstance();
        IPlugin CreatePluginInstanceFromFile();

        event EventHandler PluginCreated;

        Image PluginImage24x24 { get; }
        Image PluginImage16x16 { get; }

        String SettingsSectionName { get; }

        ApplicationSettingsBase Settings { get; }

        ISettingsUserControl SettingsControl { get; }

        bool IsPluginInstalled(RecentConnection conn);

        Icon MainIcon { get; }

        String PluginName { get; }

        void ConfirmLicense(RecentConnection conn);

        void VerifyLicense(RecentConnection conn);

        List<IPlugin> GetInstalledInstances(RecentConnection conn);
    }
}
