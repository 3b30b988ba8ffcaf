using System;
using System.Windows.Forms;

using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Studio.Forms;

namespace Zalbemex.DbTools.Studio
{
    /// <summary>
    /// The Studio's entry point; plug-ins are the dlls beside the exe.
    /// </summary>
    public static class Program
    {
        public static PluginLoader pluginLoader;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            pluginLoader = new PluginLoader( "*.dll" );
            Application.Run( new MainForm() );
        }
    }
}
