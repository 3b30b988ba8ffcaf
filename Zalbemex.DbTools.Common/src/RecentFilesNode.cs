/*
 * Recent-file entry whose path is stored under the "FileName" key of the value collection.
 * Equality and hashing ignore case on that path, so RegistryStorageManager.Add treats paths
 * differing only in case as duplicates.
 */
using Zalbemex.DbTools.Studio.Common;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for RecentFilesNode.
    /// </summary>
    public class RecentFilesNode : HashbasedValueCollection
    {
        public override string ToString()
        {
            // A missing value or any exception while reading it makes the display text "-".
            try
            {
                object val = this["FileName"];

                if(val != null)
                {
                    return val.ToString();
                }
            }
            catch
            {
            }
            return "-";
        }

        public override bool Equals( object obj )
        {
            if( obj is RecentFilesNode )
            {
                RecentFilesNode node = obj as RecentFilesNode;
                return string.Compare( node.FileName, FileName, true ) == 0;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // A null path hashes to 0, matching Equals, where two null paths compare equal.
            return FileName == null ? 0 : System.StringComparer.CurrentCultureIgnoreCase.GetHashCode( FileName );
        }

        public string FileName // File path name Get; Set method
        {
            get { return (string)this["FileName"]; }
            set { this["FileName"] = value; }
        }

        public RecentFilesNode() {}
    }
}
