namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// Represents a simple modal dialog that can be shown on a plugin's main thread during
    /// time consumniing background operations.  Since plugins should not create UI components
    /// or be dependant on the host environment so much, they have no reference to the main progress dialog
    /// form in the common assembly.  This interface allowns a plugin to display progress information 
    /// on a separate thread that it creates which will not "lock" the user interface on the
    /// plugin's window/thread.
    /// </summary>
    public interface IProgressDialog
    {
        /// <summary>
        /// Modal: the thread that calls it waits until CloseDialog is called from another thread.
        /// </summary>
        void ShowModal(string caption);
        void CloseDialog();
        /// <summary>
        /// The meaning and range of progress are left to the implementation.
        /// </summary>
        void UpdateProgress(string message, int progress);
    }
}
