/*
 * Static readonly display names for server kinds. Note that SqlServer reads "SQL Server" while the
 * matching ServerType member is MsSqlServer.
 */
namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for ServerTypeNames.
    /// </summary>
    public class ServerTypeNames
    {

        public static readonly string SqlServer = "SQL Server";
        public static readonly string Sybase = "Sybase";
        public static readonly string Oracle = "Oracle";
        public static readonly string DB2 = "DB2";
        public static readonly string Interbase = "Interbase";

        public ServerTypeNames()
        {
        }
    }
}
