using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalbemex.DbTools.Studio.Common
{
    /// <summary>
    /// Protects text for the current user (DPAPI) and carries it as Base64, so a remembered
    /// password is never stored in the clear.
    /// </summary>
    public static class EncryptionServices
    {
        public static string EncryptTextToBase64( string text )
        {
            byte[] data = ProtectedData.Protect( Encoding.UTF8.GetBytes( text ), null, DataProtectionScope.CurrentUser );
            return Convert.ToBase64String( data );
        }

        public static string DecryptTextFromBase64( string base64 )
        {
            byte[] data = ProtectedData.Unprotect( Convert.FromBase64String( base64 ), null, DataProtectionScope.CurrentUser );
            return Encoding.UTF8.GetString( data );
        }
    }
}
