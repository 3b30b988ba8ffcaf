using System;
using System.Data;
using System.Data.SqlClient;

using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugin.Framework
{
    /// <summary>
    /// This interface must be implemented by the host application.  The actual database level implementation is
    /// left up to the host application so that plugins do not have to create their own connections to SQL Server.
    /// </summary>
    public interface IDatabaseServices
    {
        /// <summary>
        /// Used by PluginBase to open its own SqlConnection.
        /// </summary>
        string GetConnectionString(RecentConnection conn);

        bool IsAgentRunning(RecentConnection conn);

        DataTable ExecuteSql(RecentConnection conn, string sql);

        /// <summary>
        /// paramNames and paramValues are paired by position.
        /// </summary>
        DataTable ExecuteSql(RecentConnection conn, string sql,
            string[] paramNames, object[] paramValues);

        int ExecuteNonQuery(RecentConnection conn, string sql);

        /// <summary>
        /// The caller receives the connection behind the reader through outConn, so it can close it
        /// once reading is done.
        /// </summary>
        IDataReader ExecuteReader(RecentConnection conn, string sql,
            out IDbConnection outConn);

        IDataReader ExecuteReader(RecentConnection conn, string sql, 
            out IDbConnection outConn, string[] paramNames, object[] paramValues);

        bool PrepareScriptDeployment(RecentConnection conn, string schemaName);

        bool UnprepareScriptDeployment(RecentConnection conn, string schemaName);

        bool HasSchemaSupport(RecentConnection conn);

        /// <summary>
        /// Returns the server version as a single integer.
        /// </summary>
        int GetServerVersion(RecentConnection conn);

        String[] GetDatabases(RecentConnection conn);
        
        bool IsDatabaseInUse(RecentConnection conn);

        bool IsSysAdminServerRole(RecentConnection conn);

        bool IsSecurityAdminServerRole(RecentConnection conn);
    }
}
