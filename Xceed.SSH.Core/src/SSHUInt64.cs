/*
 * Encodes 64-bit integers as 8 bytes, most significant byte first, to and from byte arrays and
 * streams. The overloads taking ref count add the 8 bytes to a running total, and the array
 * writers return 8 so callers can advance their offset. An instance only wraps a ulong value that
 * can be stepped up or down.
 */
using System.IO;
#pragma warning disable 1591

namespace Xceed.SSH.Core
{
	public struct SSHUInt64
	{
		public const int Size = 8;
		internal const uint SizeU = 8;

        /// <summary>
        /// The cast keeps the bit pattern, so -1 is stored as 0xFFFFFFFFFFFFFFFF.
        /// </summary>
        public SSHUInt64( long value )
        {
            this.m_value = ( ulong )value;
        }

        /// <summary>
        /// Needs offset + 8 ≤ buffer.Length. Example: bytes 00 00 00 00 00 00 01 02 give 0x0102 =
        /// 258. A first byte of 0x80 or more yields a negative long.
        /// </summary>
        public static long Read( byte[] buffer, int offset )
		{
			return
				( ( long )buffer[ offset++ ] << 56 ) |
				( ( long )buffer[ offset++ ] << 48 ) |
				( ( long )buffer[ offset++ ] << 40 ) |
				( ( long )buffer[ offset++ ] << 32 ) |
				( ( long )buffer[ offset++ ] << 24 ) |
				( ( long )buffer[ offset++ ] << 16 ) |
				( ( long )buffer[ offset++ ] << 8 ) |
				( long )buffer[ offset ]
				;
		}

		/// <summary>
		/// Each byte is checked, so fewer than 8 available bytes throws EndOfStreamException; bytes
		/// read before the failure stay consumed.
		/// </summary>
		public static long Read( Stream stream )
		{
			int readByte = stream.ReadByte ( );
			if ( readByte < 0 )
				throw new EndOfStreamException();

			long value = ( ( long )readByte ) << 56;

			readByte = stream.ReadByte( );
			if ( readByte < 0 )
				throw new EndOfStreamException( );

			value |= ( ( long )readByte ) << 48;
			
			readByte = stream.ReadByte ( );
			if ( readByte < 0 )
				throw new EndOfStreamException();

			value |= ( ( long )readByte ) << 40;

			readByte = stream.ReadByte( );
			if ( readByte < 0 )
				throw new EndOfStreamException( );

			value |= ( ( long )readByte ) << 32;
			
			readByte = stream.ReadByte ( );
			if ( readByte < 0 )
				throw new EndOfStreamException();

			value |= ( ( long )readByte ) << 24;

			readByte = stream.ReadByte( );
			if ( readByte < 0 )
				throw new EndOfStreamException( );

			value |= ( ( long )readByte ) << 16;

			readByte = stream.ReadByte( );
			if ( readByte < 0 )
				throw new EndOfStreamException( );

			value |= ( ( long )readByte ) << 8;

			readByte = stream.ReadByte( );
			if ( readByte < 0 )
				throw new EndOfStreamException( );

			value |= ( uint )readByte;

			return value;
		}

		/// <summary>
		/// count grows by 8 only after a full read; on EndOfStreamException it is unchanged.
		/// </summary>
		public static long Read( Stream stream, ref int count )
		{
			long value = SSHUInt64.Read( stream );
			count += SSHUInt64.Size;
			return value;
		}

		public static int Write( long value, byte[] buffer, int offset )
		{
			byte b;
			long value64 = value;
			// Casting to byte keeps only the low 8 bits, so the sign bits that an arithmetic shift
			// brings in for negative values are discarded.
			b = ( byte )( value64 >> 56 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x00FF000000000000 ) >> 48 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x0000FF0000000000 ) >> 40 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x000000FF00000000 ) >> 32 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x00000000FF000000 ) >> 24 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x0000000000FF0000 ) >> 16 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value64 & 0x000000000000FF00 ) >> 8 );
			buffer[ offset ++ ] = b;
			b = ( byte )( value64 & 0x00000000000000FF );
			buffer[ offset ] = b;
			return SSHUInt64.Size;
		}

		/// <summary>
		/// Same byte layout as the long overload, applied to an unsigned value.
		/// </summary>
		internal static int Write( ulong value, byte[] buffer, int offset )
		{
			byte b;
			b = ( byte )( value >> 56 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x00FF000000000000 ) >> 48 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x0000FF0000000000 ) >> 40 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x000000FF00000000 ) >> 32 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x00000000FF000000 ) >> 24 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x0000000000FF0000 ) >> 16 );
			buffer[ offset ++ ] = b;
			b = ( byte )( ( value & 0x000000000000FF00 ) >> 8 );
			buffer[ offset ++ ] = b;
			b = ( byte )( value & 0x00000000000000FF );
			buffer[ offset ] = b;
			return SSHUInt64.Size;
		}

		public static int Write( long value, Stream stream )
		{
			return SSHUInt64.Write( ( ulong )value, stream );
		}

		/// <summary>
		/// Adds the 8 written bytes to count.
		/// </summary>
		public static void Write( long value, Stream stream, ref int count )
		{
			int sizeWritten = SSHUInt64.Write( ( ulong )value, stream );
			count += sizeWritten;
			return;
		}

		internal static int Write( ulong value, Stream stream )
		{
			byte b;
			b = ( byte )( value >> 56 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x00FF000000000000 ) >> 48 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x0000FF0000000000 ) >> 40 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x000000FF00000000 ) >> 32 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x00000000FF000000 ) >> 24 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x0000000000FF0000 ) >> 16 );
			stream.WriteByte( b );
			b = ( byte )( ( value & 0x000000000000FF00 ) >> 8 );
			stream.WriteByte( b );
			b = ( byte )( value & 0x00000000000000FF );
			stream.WriteByte( b );
			return SSHUInt64.Size;
		}

		/// <summary>
		/// SSHUInt64 is a struct, so calling this on a copy, such as a value returned by a
		/// property, changes only that copy.
		/// </summary>
		public void Increment( )
		{
			m_value++;
		}

		public void Decrement( )
		{
			m_value--;
		}

		/// <summary>
		/// Converts between ulong and long by keeping the bits, so stored values above
		/// long.MaxValue read back as negative numbers.
		/// </summary>
		public long Value
		{
			get
			{
				return ( long )m_value;
			}

            set
            {
                this.m_value = ( ulong )value;
            }
		}

		private ulong m_value;
    }
}
#pragma warning restore 1591
