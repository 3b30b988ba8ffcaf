/*
 * Attribute that holds one name string, set in the constructor and read back through Name. It
 * stays empty unless a value is given.
 */
namespace Zalbemex.DbTools.Common
{
    using System;

    /// <summary>
    /// PublishedNameAttribute class
    /// </summary>
    public class PublishedNameAttribute : System.Attribute
    {
        private string _pubName = string.Empty;

        public PublishedNameAttribute( string pubName )
        {
            _pubName = pubName;
        }

        public string Name
        {
            get { return _pubName; }
        }
    }
}
