/*
 * A process-wide singleton that writes log lines of the form "time LEVEL text" to one fixed file
 * under local application data. WriteFatal records an exception's full ToString text, and
 * WriteInformation joins a title and a message. Both go through Write, which takes a lock so
 * appends from different threads do not interleave.
 */
using System;
using System.IO;

namespace Zalbemex.DbTools.Common.Logging
{
    /// <summary>
    /// Appends dated entries to a plain text log in the user's local application data folder.
    /// </summary>
    public class LogManager
    {
        private static LogManager _instance = new LogManager();
        /// <summary>
        /// Guards the file append. It only serializes writers that share this instance inside one
        /// process.
        /// </summary>
        private object _lock = new object();

        public static LogManager Instance
        {
            get { return _instance; }
        }

        public string LogFileName
        {
            get
            {
                return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
                    Path.Combine( "Zalbemex", "DbTools.log" ) );
            }
        }

        public void WriteFatal( Exception ex )
        {
            Write( "FATAL", ex.ToString() );
        }

        public void WriteInformation( string title, string message )
        {
            Write( "INFO", title + ": " + message );
        }

        private void Write( string level, string text )
        {
            lock( _lock )
            {
                // Creates the log folder on the first write. Does nothing when the folder already
                // exists.
                Directory.CreateDirectory( Path.GetDirectoryName( LogFileName ) );
                // The "s" format gives a sortable local time with no time zone. Each entry ends
                // with the platform newline.
                File.AppendAllText( LogFileName, DateTime.Now.ToString( "s" ) + " " + level + " " + text + Environment.NewLine );
            }
        }
    }
}
