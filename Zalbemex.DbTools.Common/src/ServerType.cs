/*
 * Enums for server kind, authentication mode and trace mode, plus delegates for text and status
 * events. RecentConnection persists enum member names, so renaming a member makes saved entries
 * fall back to defaults.
 */
namespace Zalbemex.DbTools.Common
{
    public enum ServerType
    {
        MsSqlServer,
        Sybase,
        Oracle,
        DB2,
        Interbase
    }

    public enum AuthenticationMode
    {
        Windows,
        SQLServer
    }

    public enum TraceMode
    {
        None,
        TracePoints,
        TracePointsWithVariables,
        Enveloped,
        TempTables,
        AffectedData
    }

    public delegate void TextEventHandler( object sender, TextEventArgs e );
    public delegate void StatusEventHandler( object sender, StatusEventArgs e );
}
