namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Loads the plugins matching a file pattern
    /// </summary>
    /// <remarks>
    /// This class will create instances of "PluginFactory" and load them
    /// into managed memory.
    /// </remarks>
    public sealed class  PluginRegistrar
    {
        private PluginLoader _loader;

        /// <summary>
        /// All loading happens in the constructor; the resulting loader is kept only in a private
        /// field.
        /// </summary>
        public PluginRegistrar(string pluginPattern)
        {
            LoadPlugins(pluginPattern);
        }

        private void LoadPlugins(
            string  assembliesPattern)
        {
            _loader = new PluginLoader(assembliesPattern);
        }
    }
}
