/*
 * Event data for TextEventHandler, with a settable Message and a Cancel flag. RssLoader's ShowText
 * wraps each display string in one and passes it to SetText on the UI thread.
 */
namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for TextEventArgs.
    /// </summary>
    public class TextEventArgs : System.EventArgs
    {
        private bool _cancel;
        private string _message = string.Empty;

        public TextEventArgs( string message )
        {
            // Whatever is passed, including null, replaces the empty default.
            _message = message;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }
    }
}
