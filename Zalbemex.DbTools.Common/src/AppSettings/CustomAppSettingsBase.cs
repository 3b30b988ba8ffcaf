using System.Configuration;

namespace Zalbemex.DbTools.Common.AppSettings
{
    /// <summary>
    /// Base of the program's settings classes; each names its own settings provider.
    /// </summary>
    public abstract class CustomAppSettingsBase : ApplicationSettingsBase
    {
    }
}
