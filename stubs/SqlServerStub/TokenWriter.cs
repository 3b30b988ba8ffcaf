// SQL Server stand-in: writes TDS tokens (little-endian, UCS-2 strings). Not SQL Server.
using System;
using System.IO;
using System.Text;

namespace SqlServerStub
{
    public class TokenWriter
    {
        private readonly MemoryStream _out = new MemoryStream();

        public TokenWriter Byte( byte value ) { _out.WriteByte( value ); return this; }
        public TokenWriter Bytes( byte[] value ) { _out.Write( value, 0, value.Length ); return this; }
        public TokenWriter UShort( int value ) { return Bytes( BitConverter.GetBytes( (ushort)value ) ); }
        public TokenWriter Int( int value ) { return Bytes( BitConverter.GetBytes( value ) ); }
        public TokenWriter ULong( ulong value ) { return Bytes( BitConverter.GetBytes( value ) ); }

        public TokenWriter BVarchar( string value )
        {
            return Byte( (byte)value.Length ).Bytes( Encoding.Unicode.GetBytes( value ) );
        }

        public TokenWriter UsVarchar( string value )
        {
            return UShort( value.Length ).Bytes( Encoding.Unicode.GetBytes( value ) );
        }

        public TokenWriter EnvChange( byte type, string newValue, string oldValue )
        {
            return Byte( 0xE3 ).UShort( 3 + 2 * ( newValue.Length + oldValue.Length ) ).Byte( type ).BVarchar( newValue ).BVarchar( oldValue );
        }

        public TokenWriter Done( byte token, ushort status, ushort command, long count )
        {
            return Byte( token ).UShort( status ).UShort( command ).ULong( (ulong)count );
        }

        public TokenWriter Error( SqlError e, string serverName )
        {
            // State and line number are fixed at 1 and the procedure name is empty, whereas SQL
            // Server sends the values that belong to the error.
            var body = new TokenWriter().Int( e.Number ).Byte( 1 ).Byte( e.Class ).UsVarchar( e.Message )
                .BVarchar( serverName ).BVarchar( "" ).Int( 1 ).ToArray();
            return Byte( 0xAA ).UShort( body.Length ).Bytes( body );
        }

        public byte[] ToArray()
        {
            return _out.ToArray();
        }
    }
}
