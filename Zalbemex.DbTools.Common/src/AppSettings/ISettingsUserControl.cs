/*
 * Interface for a settings control that offers Init, Apply, and ValidateSettings returning a bool.
 */
namespace Zalbemex.DbTools.Common.AppSettings
{
    public interface ISettingsUserControl
    {
        void Apply();
        void Init();
        bool ValidateSettings();
    }
}
