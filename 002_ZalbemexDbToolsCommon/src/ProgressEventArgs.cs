namespace Zalbemex.DbTools.Common
{
    public delegate void ProgressEventHandler( object sender, ProgressEventArgs e );

    public class ProgressEventArgs : System.EventArgs
    {
        private int _progress;
        private string _message;

        public ProgressEventArgs( int progress, string message )
        {
            _progress = progress;
            _message = message;
        }

        public int Progress
        {
            get { return _progress; }
        }

        public string Message
        {
            get { return _message; }
        }
    }
}
