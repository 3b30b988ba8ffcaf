/*
 * Marks an assembly as a plugin and records its name, PluginTypes value and version. The only
 * constructor sets all three once, and they are exposed read-only, so the attribute cannot change
 * after it is created.
 */
using System;

namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Identifies the assembly as a plugin
    /// </summary>
    [Serializable, 
    AttributeUsage(AttributeTargets.Assembly)]
    public sealed class  PluginAttribute : Attribute
    {
        private string name = String.Empty;
        private PluginTypes type = PluginTypes.NoConnection;
        private string version = String.Empty;

        public PluginAttribute(string name, PluginTypes type, string version)
        {
            this.name = name;
            this.type = type;
            this.version = version;
        }

        public string Name
        {
            get { return name; }
        }

        public PluginTypes Type
        {
            get { return type; }
        }

        public string Version
        {
            get { return version; }
        }
    }
}
