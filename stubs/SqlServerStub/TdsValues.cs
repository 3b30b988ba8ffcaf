// SQL Server stand-in: reads RPC parameter values and writes result sets in TDS types. Not SQL Server.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace SqlServerStub
{
    public static class TdsValues
    {
        /// <summary>
        /// Every nvarchar column is described with this one fixed collation, whereas SQL Server
        /// sends the collation of each column.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>
        /// Reads one TYPE_INFO and value; null comes back as DBNull.
        /// </summary>
        public static object Read( byte[] m, ref int pos )
        {
            byte type = m[pos++];
            switch( type )
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = BitConverter.ToUInt16( m, pos );
                    pos += 2;
                    bool text = type != 0xA5 && type != 0xAD;
                    // The five collation bytes of a text parameter are skipped and varchar types
                    // are decoded as Latin-1, whereas SQL Server uses the code page of the sent
                    // collation.
                    if( text )
                        pos += 5;
                    byte[] data = max == 0xFFFF ? ReadPlp( m, ref pos ) : ReadUShortLength( m, ref pos );
                    if( data == null )
                        return DBNull.Value;
                    if( !text )
                        return data;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString( data ) : Encoding.Latin1.GetString( data );
                }
                case 0x38: pos += 4; return BitConverter.ToInt32( m, pos - 4 );
                case 0x7F: pos += 8; return BitConverter.ToInt64( m, pos - 8 );
                case 0x34: pos += 2; return (int)BitConverter.ToInt16( m, pos - 2 );
                case 0x30: pos += 1; return (int)m[pos - 1];
                case 0x32: pos += 1; return m[pos - 1] != 0 ? 1 : 0;
                case 0x3E: pos += 8; return BitConverter.ToDouble( m, pos - 8 );
                case 0x3B: pos += 4; return (double)BitConverter.ToSingle( m, pos - 4 );
            }
            if( type == 0x6A || type == 0x6C )
            {
                pos += 1;
                byte scale = m[pos + 1];
                pos += 2;
                int length = m[pos++];
                if( length == 0 )
                    return DBNull.Value;
                byte[] magnitude = new byte[length - 1];
                Buffer.BlockCopy( m, pos + 1, magnitude, 0, length - 1 );
                decimal value = (decimal)new BigInteger( magnitude, true ) / (decimal)Math.Pow( 10, scale );
                value = m[pos] == 1 ? value : -value;
                pos += length;
                return value;
            }
            pos++;   // the maximum length of a variable-length fixed type
            int len = m[pos++];
            int at = pos;
            pos += len;
            if( len == 0 )
                return DBNull.Value;
            switch( type )
            {
                case 0x26:
                    return len == 8 ? BitConverter.ToInt64( m, at ) : len == 4 ? BitConverter.ToInt32( m, at ) : len == 2 ? BitConverter.ToInt16( m, at ) : (object)(int)m[at];
                case 0x68:
                    return m[at] != 0 ? 1 : 0;
                case 0x6D:
                    return len == 8 ? BitConverter.ToDouble( m, at ) : BitConverter.ToSingle( m, at );
                case 0x6F:
                    if( len == 4 )
                        return new DateTime( 1900, 1, 1 ).AddDays( BitConverter.ToUInt16( m, at ) ).AddMinutes( BitConverter.ToUInt16( m, at + 2 ) );
                    return new DateTime( 1900, 1, 1 ).AddDays( BitConverter.ToInt32( m, at ) ).AddMilliseconds( BitConverter.ToUInt32( m, at + 4 ) * 10 / 3.0 );
                case 0x24:
                    byte[] guid = new byte[16];
                    Buffer.BlockCopy( m, at, guid, 0, 16 );
                    return new Guid( guid ).ToString();
            }
            // Types not handled above, such as money, date, time or datetime2, are refused here
            // with error 8016, whereas SQL Server accepts them as RPC parameters.
            throw new SqlError( 8016, 16, "The stand-in does not take parameters of TDS type 0x" + type.ToString( "X2" ) + "." );
        }

        private static byte[] ReadUShortLength( byte[] m, ref int pos )
        {
            int length = BitConverter.ToUInt16( m, pos );
            pos += 2;
            if( length == 0xFFFF )
                return null;
            byte[] data = new byte[length];
            Buffer.BlockCopy( m, pos, data, 0, length );
            pos += length;
            return data;
        }

        private static byte[] ReadPlp( byte[] m, ref int pos )
        {
            ulong total = BitConverter.ToUInt64( m, pos );
            pos += 8;
            if( total == ulong.MaxValue )
                return null;
            var data = new List<byte>();
            int chunk;
            while( ( chunk = BitConverter.ToInt32( m, pos ) ) != 0 )
            {
                for( int i = 0; i < chunk; i++ )
                    data.Add( m[pos + 4 + i] );
                pos += 4 + chunk;
            }
            pos += 4;
            return data.ToArray();
        }

        private enum Kind { Int, BigInt, Float, NVarChar, VarBinary }

        /// <summary>
        /// COLMETADATA and ROW tokens. Each column's type comes from its values: whole numbers are
        /// int when all fit, else bigint; strings or binaries over 8000 bytes go as (MAX) types.
        /// </summary>
        public static void WriteResult( TokenWriter w, string[] names, List<object[]> rows )
        {
            var kinds = new Kind[names.Length];
            var plp = new bool[names.Length];
            for( int c = 0; c < names.Length; c++ )
            {
                bool any = false, allLong = true, allNumber = true, allBinary = true, allInt = true;
                foreach( object[] row in rows )
                {
                    object v = row[c];
                    if( v is DBNull )
                        continue;
                    any = true;
                    allLong &= v is long;
                    allInt &= v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue;
                    allNumber &= v is long || v is double;
                    allBinary &= v is byte[];
                    int size = v is byte[] ? ( (byte[])v ).Length : Convert.ToString( v, System.Globalization.CultureInfo.InvariantCulture ).Length * 2;
                    plp[c] |= size > 8000;
                }
                // Types come from the values: whole numbers that all fit in 32 bits go as int, and
                // a column with no non-null value as nvarchar, whereas SQL Server reports each
                // column's declared type.
                kinds[c] = !any ? Kind.NVarChar : allInt ? Kind.Int : allLong ? Kind.BigInt : allNumber ? Kind.Float : allBinary ? Kind.VarBinary : Kind.NVarChar;
            }

            w.Byte( 0x81 ).UShort( names.Length );
            for( int c = 0; c < names.Length; c++ )
            {
                // Every column goes with user type 0 and only the nullable flag set, whereas SQL
                // Server sets the flags from each column's definition.
                w.Int( 0 ).UShort( 0x0001 );
                switch( kinds[c] )
                {
                    case Kind.Int: w.Byte( 0x26 ).Byte( 4 ); break;
                    case Kind.BigInt: w.Byte( 0x26 ).Byte( 8 ); break;
                    case Kind.Float: w.Byte( 0x6D ).Byte( 8 ); break;
                    case Kind.NVarChar: w.Byte( 0xE7 ).UShort( plp[c] ? 0xFFFF : 8000 ).Bytes( Collation ); break;
                    case Kind.VarBinary: w.Byte( 0xA5 ).UShort( plp[c] ? 0xFFFF : 8000 ); break;
                }
                w.BVarchar( names[c] );
            }

            foreach( object[] row in rows )
            {
                w.Byte( 0xD1 );
                for( int c = 0; c < names.Length; c++ )
                {
                    object v = row[c];
                    switch( kinds[c] )
                    {
                        case Kind.Int: if( v is DBNull ) w.Byte( 0 ); else w.Byte( 4 ).Int( (int)(long)v ); break;
                        case Kind.BigInt: if( v is DBNull ) w.Byte( 0 ); else w.Byte( 8 ).ULong( (ulong)(long)v ); break;
                        case Kind.Float: if( v is DBNull ) w.Byte( 0 ); else w.Byte( 8 ).Bytes( BitConverter.GetBytes( Convert.ToDouble( v ) ) ); break;
                        default:
                            byte[] data = v is DBNull ? null : v as byte[] ?? Encoding.Unicode.GetBytes( Convert.ToString( v, System.Globalization.CultureInfo.InvariantCulture ) );
                            if( plp[c] )
                            {
                                if( data == null )
                                    w.ULong( ulong.MaxValue );
                                else
                                {
                                    w.ULong( (ulong)data.Length );
                                    if( data.Length > 0 )
                                        w.Int( data.Length ).Bytes( data );
                                    w.Int( 0 );
                                }
                            }
                            else if( data == null )
                                w.UShort( 0xFFFF );
                            else
                                w.UShort( data.Length ).Bytes( data );
                            break;
                    }
                }
            }
        }
    }
}
