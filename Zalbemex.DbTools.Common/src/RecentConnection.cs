/*
 * Represents a database or file connection entry. Most of its values live as named entries in the
 * HashbasedValueCollection base: server, database, owner, table, user, authentication mode, server
 * type, and the encrypted password in Data. Password, LastAccessTime, FileName and
 * EffectiveServerName are plain fields kept outside that collection. Equality matches on file name
 * when both sides have one, and otherwise on six collection values compared case-insensitively. As
 * an IComparer it orders entries by ServerName, which RegistryStorageManager.Sort uses by
 * instantiating the item type.
 */
namespace Zalbemex.DbTools.Common
{
    using System;
    using System.Collections;
    using Zalbemex.DbTools.Studio.Common;
    using Microsoft.Win32;

    /// <summary>
    /// Summary description for RecentConnection.
    /// </summary>
    public class RecentConnection : HashbasedValueCollection, IComparer
    {
        /// <summary>
        /// Plain-text password held only in this field. PasswordInRegistry is the separate,
        /// collection-backed encrypted form.
        /// </summary>
        private string _password;
        /// <summary>
        /// MinValue marks "not connected". Connected and Disconnect both rely on it.
        /// </summary>
        private System.DateTime _lastAccessTime = System.DateTime.MinValue;
        private string _fileName = string.Empty;
        private string _instanceName = string.Empty;

        public RecentConnection()
        {
            // The default is written into the collection, so a fresh entry already carries a
            // ServerType value.
            ServerType = Common.ServerType.MsSqlServer;
        }

        /// <summary>
        /// Builds a dotted display name from the parts that are set. For example, ServerName ""
        /// with database "Sales" and table "Orders" gives "(local).Sales.Orders".
        /// </summary>
        public override string ToString()
        {
            string tempName = ServerName;

            if( tempName == null || tempName.Length == 0 )
                tempName = "(local)";

            if( DatabaseName != null && DatabaseName.Length > 0 )
                tempName += "." + DatabaseName;

            if( TableOwnerName != null && TableOwnerName.Length > 0 )
                tempName += "." + TableOwnerName;

            if( TableName != null && TableName.Length > 0 )
                tempName += "." + TableName;

            return tempName;
        }

        public override bool Equals( object obj )
        {
            if( obj == null ) return false;

            RecentConnection conn = obj as RecentConnection;

            if( conn == null ) return false;
            // A case-insensitive file-name match decides equality outright. If either name is
            // empty, or the names differ, comparison falls through to the connection fields.
            if( conn.FileName != null && conn.FileName.Length > 0 && FileName != null && FileName.Length > 0 &&
                String.Compare( conn.FileName, FileName, true ) == 0 )
                return true;

            // String.Compare treats two nulls as equal but null and "" as different. Password,
            // LastAccessTime, FileName and EffectiveServerName take no part in this comparison.
            bool res1 = String.Compare( conn.DatabaseName, DatabaseName, true ) == 0;
            bool res2 = String.Compare( conn.ServerName, ServerName, true ) == 0;
            bool res3 = String.Compare( conn.TableName, TableName, true ) == 0;
            bool res4 = String.Compare( conn.UserName, UserName, true ) == 0;
            bool res5 = conn.ServerType.Equals( ServerType );
            bool res6 = String.Compare( conn.TableOwnerName, TableOwnerName, true ) == 0;

            if( res1 && res2 && res3 && res4 && res5 && res6 ) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // XORs case-insensitive hashes of the same six fields Equals compares. The ?? "" guard
            // makes null and empty strings hash alike.
            StringComparer cmp = StringComparer.CurrentCultureIgnoreCase;
            return cmp.GetHashCode( ServerName ?? "" ) ^ cmp.GetHashCode( DatabaseName ?? "" ) ^ cmp.GetHashCode( TableName ?? "" ) ^ cmp.GetHashCode( UserName ?? "" ) ^
                    ServerType.GetHashCode() ^ cmp.GetHashCode( TableOwnerName ?? "" );
        }

        /// <summary>
        /// Only FileName is set, so the entry keeps the default MsSqlServer type and empty
        /// connection fields.
        /// </summary>
        public static RecentConnection FromFile( string fileName )
        {
            RecentConnection conn = new RecentConnection();

            conn.FileName = fileName;

            return conn;
        }

        /// <summary>
        /// Copies both the collection-backed values and the plain fields into a new instance.
        /// </summary>
        public RecentConnection Clone()
        {
            var clone = new RecentConnection();

            clone.TableName = TableName;
            clone.UserName = UserName;
            clone.Password = Password;
            // Reading decrypts this entry's Data, and assigning re-encrypts it into the clone's
            // Data.
            clone.PasswordInRegistry = PasswordInRegistry;
            clone.ServerName = ServerName;
            clone.AuthenticationMode = AuthenticationMode;
            clone.DatabaseName = DatabaseName;
            clone.LastAccessTime = LastAccessTime;
            clone.ServerType = ServerType;
            clone.TableOwnerName = TableOwnerName;
            clone.EffectiveServerName = EffectiveServerName;
            clone.FileName = FileName;

            return clone;
        }

        /// <summary>
        /// Summary description for TableOwnerName.
        /// </summary>
        public string TableOwnerName
        {
            get { return (string)this["TableOwnerName"]; }
            set { this["TableOwnerName"] = value; }
        }
        /// <summary>
        /// Summary description for ServerName.
        /// </summary>
        public string ServerName
        {
            get { return (string)this["ServerName"]; }
            set { this["ServerName"] = value; }
        }
        /// <summary>
        /// Summary description for DatabaseName.
        /// </summary>
        public string DatabaseName
        {
            get { return (string)this["DatabaseName"]; }
            set { this["DatabaseName"] = value; }
        }
        /// <summary>
        /// Summary description for UserName.
        /// </summary>
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }
        /// <summary>
        /// Summary description for AuthenticationMode.
        /// </summary>
        public AuthenticationMode AuthenticationMode
        {
            get
            {
                try
                {
                    // The value is parsed from its string form because registry loading stores
                    // strings while the setter stores the enum itself. Numeric text also parses,
                    // so "1" yields SQLServer.
                    return (AuthenticationMode)Enum.Parse( typeof( AuthenticationMode ), this["AuthenticationMode"].ToString() );
                }
                catch
                {
                    // Any parse failure yields SQLServer.
                    return Zalbemex.DbTools.Common.AuthenticationMode.SQLServer;
                }
            }
            set { this["AuthenticationMode"] = value; }
        }
        /// <summary>
        /// Summary description for ServerType.
        /// </summary>
        public ServerType ServerType
        {
            get
            {
                try
                {
                    // Parsed the same way as AuthenticationMode, with MsSqlServer returned when
                    // parsing fails.
                    return (ServerType)Enum.Parse( typeof( ServerType ), this["ServerType"].ToString() );
                }
                catch
                {
                    return Zalbemex.DbTools.Common.ServerType.MsSqlServer;
                }
            }
            set { this["ServerType"] = value; }
        }
        /// <summary>
        /// Summary description for Password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// Summary description for PasswordInRegistry.
        /// </summary>
        public string PasswordInRegistry
        {
            get
            {
                // With no stored Data there is nothing to decrypt, so the result is null.
                if( Data == null ) return null;

                return EncryptionServices.DecryptTextFromBase64( Data );
            }
            set
            {
                // Null clears Data. Any other value is stored encrypted as base64 text.
                if( value == null )
                    Data = null;
                else
                    Data = EncryptionServices.EncryptTextToBase64( value );
            }
        }
        /// <summary>
        /// Summary description for Data.
        /// </summary>
        public string Data
        {
            get { return (string)this["Data"]; }
            set { this["Data"] = value; }
        }
        /// <summary>
        /// Summary description for TableName.
        /// </summary>
        public string TableName
        {
            get { return (string)this["TableName"]; }
            set { this["TableName"] = value; }
        }
        /// <summary>
        /// Summary description for LastAccessTime.
        /// </summary>
        public System.DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
            set { _lastAccessTime = value; }
        }
        /// <summary>
        /// Summary description for Connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                // True while the last access is under 30 minutes old. If last access was 10:00,
                // this is true at 10:29 and false at 10:30. MinValue always gives false.
                return ( DateTime.Now - _lastAccessTime ).TotalMinutes < 30;
            }
        }

        /// <summary>
        /// Summary description for Disconnect.
        /// </summary>
        public void Disconnect()
        {
            // Resetting to MinValue makes Connected false immediately.
            LastAccessTime = DateTime.MinValue;
        }


        /// <summary>
        /// Summary description for FileName.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string EffectiveServerName
        {
            get { return _instanceName; }
            set { _instanceName = value; }
        }

        #region IComparer Members

        /// <summary>
        /// Both arguments must be RecentConnection instances. The comparison is culture-sensitive
        /// and case-sensitive, and null server names sort first.
        /// </summary>
        public int Compare( object x, object y )
        {
            return String.Compare( ( x as RecentConnection ).ServerName, ( y as RecentConnection ).ServerName );
        }

        #endregion
    }
}
