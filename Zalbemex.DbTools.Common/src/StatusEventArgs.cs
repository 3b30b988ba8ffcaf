/*
 * Event data for StatusEventHandler, carrying one flag that is fixed in the constructor and
 * reports whether the operation is completed.
 */
namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for statusEventArgs.
    /// </summary>
    public class StatusEventArgs : System.EventArgs
    {
        private bool _completed;

        public StatusEventArgs( bool completed )
        {
            _completed = completed;
        }

        public bool IsCompleted
        {
            get { return _completed; }
        }
    }
}
