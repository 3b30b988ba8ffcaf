namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// this interface must be implemented by classes which need activation 
    /// notifications (most probably those which are connection specific)
    /// </summary>
    public interface IPluginPage
    {
        /// <summary>
        /// Called when the page becomes visible; OnHide is its counterpart.
        /// </summary>
        void OnShow();
        void OnHide();
    }
}
