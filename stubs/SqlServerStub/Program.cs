// SQL Server stand-in: NOT SQL Server. A small TDS 7.4 server on 127.0.0.1 that hands the SQL it
// receives to SQLite (one file per database), so the Studio and its tests can run where no SQL
// Server can be had. See the README for its command line.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main( string[] args )
        {
            var state = new ServerState();
            int port = 0;
            for( int i = 0; i + 1 < args.Length; i += 2 )
            {
                string value = args[i + 1];
                switch( args[i] )
                {
                    case "--port": port = int.Parse( value ); break;
                    case "--data": state.DataDir = value; break;
                    case "--database": state.StartDatabases.Add( value ); break;
                    case "--version": state.Version = value; break;
                    case "--servername": state.ServerName = value; break;
                    case "--login": state.AddLogin( value ); break;
                    default: Console.Error.WriteLine( "unknown option " + args[i] ); return 2;
                }
            }
            if( port == 0 || state.DataDir == null )
            {
                Console.Error.WriteLine( "usage: SqlServerStub --port N --data DIR [--database NAME]... [--login user:password[:role,role]]... [--version BANNER] [--servername NAME]" );
                return 2;
            }
            state.Init();
            var listener = new TcpListener( IPAddress.Loopback, port );
            listener.Start();
            Console.WriteLine( "SQL Server stand-in listening on 127.0.0.1," + port );
            while( true )
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new TdsSession( client, state );
                new Thread( session.Run ) { IsBackground = true }.Start();
            }
        }
    }
}
