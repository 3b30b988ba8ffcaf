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
        private PluginLoader _watcher;

        /// <summary>
        /// All loading happens in the constructor; the resulting loader is kept only in a private
        /// field.
        /// </summary>
        public PluginRegistrar(string pluginPattern)
        {
            StubLoad(pluginPattern);
        }

        private void StubLoad(
            string  assembliesPattern)
        {
            _watcher = new PluginLoader(assembliesPattern);
        }
    }
}
