/*
 * Declares a progress event delegate and an event-args class that carries no data.
 */
namespace Zalbemex.DbTools.Common
{
    public delegate void ProgressEventHandler( object sender, ProgressEventArgs e );

    public class ProgressEventArgs : System.EventArgs
    {
    }
}
