/*
 * Gathers servers registered in SQL Server tool settings from two stores: a registry key and an
 * RegSrvr.xml file under the user's roaming application data. Both readers append to one shared
 * list, registry first, and swallow every exception. A missing or malformed source therefore adds
 * nothing, or only the entries read before the failure. Entries found in both stores appear twice.
 */
namespace Zalbemex.DbTools.Common
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using Microsoft.Win32;

    public class RegisteredServers
    {
        public static List<RecentConnection> GetRegisteredServersFromSQL()
        {
            List<RecentConnection> result = new List<RecentConnection>();

            ReadFromEM2000( result );
            ReadFromMS2005( result );

            return result;
        }

        private static void ReadFromEM2000( List<RecentConnection> result )
        {
            try
            {
                // If the key is missing, OpenSubKey returns null and the next call throws. The
                // empty catch then ends this reader.
                RegistryKey key = Registry.CurrentUser.OpenSubKey( @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\Registered Servers X\SQL Server Group", false );

                string[] names = key.GetValueNames();

                foreach( string name in names )
                {
                    // Only binary values count as servers. The value name becomes the server name,
                    // and Windows authentication is assumed.
                    if( key.GetValueKind( name ) == RegistryValueKind.Binary )
                    {
                        RecentConnection conn = new RecentConnection();
                        conn.ServerName = name;
                        conn.ServerType = ServerType.MsSqlServer;
                        conn.AuthenticationMode = AuthenticationMode.Windows;
                        result.Add( conn );
                    }
                }
                key.Close();
            }
            catch
            {
            }
        }

        private static void ReadFromMS2005( List<RecentConnection> result )
        {
            try
            {
                // UserAppDataPath ends in company, product and version folders. Three
                // GetDirectoryName calls climb back to the roaming AppData root, so
                // ...\AppData\Roaming\Co\Prod\1.0 becomes ...\AppData\Roaming.
                string userdir = Path.GetDirectoryName( Path.GetDirectoryName( Path.GetDirectoryName( System.Windows.Forms.Application.UserAppDataPath ) ) );
                string filepath = Path.Combine( userdir, @"Microsoft\Microsoft SQL Server\90\Tools\Shell\RegSrvr.xml" );

                if( File.Exists( filepath ) )
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs or entities are not fetched while loading.
                    doc.XmlResolver = null;

                    doc.Load( filepath );

                    foreach( XmlNode child in doc["RegisteredServers"].ChildNodes )
                    {
                        // Only ServerType groups whose name attribute is "Database Engine" are
                        // read.
                        if( child.Name != "ServerType" || child.Attributes["name"].Value != "Database Engine" )
                            continue;

                        foreach( XmlNode node in child.ChildNodes )
                        {
                            if( node.Name != "Server" )
                                continue;

                            // A missing ConnectionInformation element throws here, which the outer
                            // catch turns into stopping the scan.
                            string authenticationType = node ["ConnectionInformation"] ["AuthenticationType"].InnerText;

                            var conn = new RecentConnection();

                            conn.ServerName = node["ConnectionInformation"]["ServerName"].InnerText;
                            conn.ServerType = ServerType.MsSqlServer;

                            // AuthenticationType "1" means SQL Server login and also reads
                            // UserName. Any other value is taken as Windows authentication.
                            if( authenticationType == "1" )
                            {
                                conn.AuthenticationMode = AuthenticationMode.SQLServer;
                                conn.UserName = node["ConnectionInformation"]["UserName"].InnerText;
                            }
                            else
                            {
                                conn.AuthenticationMode = AuthenticationMode.Windows;
                            }

                            result.Add( conn );
                        }
                    }

                }
            }
            catch
            {
            }
        }

        public RegisteredServers() { }
    }
}
