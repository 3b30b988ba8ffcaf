using System;
using System.IO;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Reflection;

namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Manages loading plugins into managed memory
    /// </summary>
    public sealed class PluginLoader
    {
        #region Private fields
        private bool _showDatabases = false;
        private string _currentPath = String.Empty;
        private string _searchPattern = "*.dll";
        private Dictionary<Guid, IPluginFactory> _plugins = new Dictionary<Guid, IPluginFactory>();
        private List<IPluginFactory> _factories = new List<IPluginFactory>();
        private List<IPlugin> _initializedPlugins = new List<IPlugin>();

        #endregion

        #region Public interface
        public PluginLoader(
            string  assembliesPattern)
        {
            // Plugins are searched only in the application base directory, not in subfolders.
            this._currentPath = AppDomain.CurrentDomain.BaseDirectory;
            this._searchPattern = assembliesPattern;

            // Every matching file is tried; files that are not .NET assemblies are skipped
            // silently.
            string[] plugins = GetRequiredPluginsNames();
            for (int i = 0; i < plugins.Length; i++)
            {
                LoadPlugin(plugins[i], _plugins);
            }
        }

        public void AddPluginAssembly(string assemblyName)
        {
            // Path.Combine is applied again in LoadPlugin; an absolute path as second argument
            // wins, so the double combine is harmless.
            LoadPlugin(Path.Combine(_currentPath, assemblyName), _plugins);
        }


        private void LoadPlugin(string pluginName,
            Dictionary<Guid, IPluginFactory> plugins)
        {
            Type factoryType = null;
            Assembly pluginAsm = null;
            byte[] publicKey;
            Type[] types;

            try
            {
                // Any load failure, including bad images, access errors or dependencies that
                // can't be resolved, is swallowed and the file is ignored.
                pluginAsm = Assembly.LoadFrom(Path.Combine(this._currentPath, pluginName));
                publicKey = pluginAsm.GetName().GetPublicKey();
                types = pluginAsm.GetExportedTypes();
            }
            catch
            {
                return;             // file is not .NET assembly, or its types can't be loaded
            }

            //
            // Check if there are any "Plugin" class in this assembly
            //
            foreach (Type type in types)
            {
                Type[] typeInterfaces = type.GetInterfaces();
                foreach (Type typeInterface in typeInterfaces)
                {
                    // The interface is recognised by type identity: a same-named copy of
                    // IPluginFactory from another assembly could not be cast to it.
                    if (typeInterface == typeof(IPluginFactory))
                    {
                        // The break only leaves the interface loop; a later exported type can
                        // still replace the chosen factory type.
                        factoryType = type;
                        break;
                    }
                }
            }

            //
            // We found "IPluginFactory" class, so we should construct an instance of this assembly
            //
            if (factoryType != null)
            {
                // Requires a public parameterless constructor; a failure here is not caught and
                // propagates out of the constructor.
                IPluginFactory factory = Activator.CreateInstance(factoryType) as IPluginFactory;

                // Two factories with the same PluginId make Add throw ArgumentException.
                plugins.Add(factory.PluginId, factory);
                _factories.Add(factory);
            }
        }

        public string[] GetRequiredPluginsNames()
        {
            string[] files = Directory.GetFiles(
                this._currentPath, this._searchPattern, SearchOption.TopDirectoryOnly);
            return files;
        }

        public List <IPluginFactory> PluginFactories
        {
            get { return _factories; }
        }

        public List <IPlugin> InitializedPlugins
        {
            get { return _initializedPlugins; }
        }

        public bool ShowDatabases
        {
            get { return _showDatabases; }
            set { _showDatabases = value; }
        }
        #endregion
    }
}
