/*
 * Handles multi-precision integers held as raw big-endian byte arrays and hands the wire format, a
 * length-prefixed byte string, to SSHString for every read and write. The int-array constructor
 * packs each int into four big-endian bytes, and GetSize reports the prefix plus the data length.
 * Every overload with a littleEndian flag throws NotImplementedException when the flag is true, so
 * only big-endian data is handled. Array reads copy the payload after checking its stated length
 * against the buffer, and stream reads collect bytes in bounded chunks.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
   public struct SSHMPInt
   {
      public const int BaseSize = 4;
      internal const uint BaseSizeU = 4;

      public SSHMPInt ( byte[] value )
      {
         m_value = value;
      }

      /// <summary>
      /// Example: { 0x01020304, -1 } becomes 01 02 03 04 FF FF FF FF; a negative int is
      /// reinterpreted as uint, so its bits are kept.
      /// </summary>
      public SSHMPInt ( int[] value )
      {
         m_value = new byte[ value.Length * 4 ];

         uint currentValue;
         int offset = 0;
         foreach( int item in value )
         {
            currentValue = ( uint )item;

            m_value[ offset + 3 ] = ( byte )( currentValue & ( uint )0xFF );
            currentValue = currentValue >> 8;
            m_value[ offset + 2 ] = ( byte )( currentValue & ( uint )0xFF );
            currentValue = currentValue >> 8;
            m_value[ offset + 1 ] = ( byte )( currentValue & ( uint )0xFF );
            currentValue = currentValue >> 8;
            m_value[ offset ] = ( byte )( currentValue & ( uint )0xFF );

            offset += 4;
         }
      }

      private byte[] m_value;

      public byte[] Value
      {
         get
         {
            return m_value;
         }
         set
         {
            m_value = value;
         }
      }

      /// <summary>
      /// A null array counts as empty, so the result is the 4-byte base alone; a 20-byte array
      /// gives 24.
      /// </summary>
      public static int GetSize ( byte[] data )
      {
         uint size = SSHMPInt.BaseSizeU;

         if( data != null )
            size += ( uint )data.Length;

         return ( int )size;
      }

      /// <summary>
      /// Stores the copied bytes in this instance and returns their length.
      /// </summary>
      public int Read ( byte[] buffer, int offset )
      {
         return SSHMPInt.Read( buffer, offset, out m_value );
      }

      public static int Read ( byte[] buffer, int offset, out int dataOffset )
      {
         return SSHString.Read( buffer, offset, out dataOffset );
      }

      public static int Read ( byte[] buffer, int offset, out byte[] data )
      {
         int dataOffset, dataLength;
         dataLength = SSHString.Read( buffer, offset, out dataOffset );

         // The stated length is rejected before any allocation: with a 20-byte buffer, dataOffset
         // 8 and dataLength 16, only 12 bytes remain, so it throws. Subtracting from buffer.Length
         // avoids the overflow that dataOffset + dataLength could hit.
         if( ( dataLength < 0 ) || ( dataOffset < 0 ) || ( dataOffset > buffer.Length ) || ( dataLength > buffer.Length - dataOffset ) )
            throw new ArgumentException( "The MPInt length exceeds the available data in the buffer.", "buffer" );

         data = new byte[ dataLength ];
         Buffer.BlockCopy( buffer, dataOffset, data, 0, dataLength );

         return dataLength;
      }

      public static int Read ( Stream stream )
      {
         return SSHString.Read( stream );
      }

      public static int Read ( Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength, bool littleEndian )
      {
         if( littleEndian )
            throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );

         return SSHString.Read( stream, maxLength, data, dataOffset, dataLength );
      }

      public static void Read ( Stream stream, out byte[] data, bool littleEndian, ref int count )
      {
         if( littleEndian )
            throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );

         // The cast to uint turns a negative length into a value above Int32.MaxValue; for
         // example, -1 becomes 0xFFFFFFFF and is rejected by the check below.
         uint dataLength = ( uint )SSHString.Read( stream );

         if( dataLength > Int32.MaxValue )
            throw new NotSupportedException( "Reading SSHMPInt values larger than int.MaxValue is not supported yet." );

         data = SSHMPInt.ReadBytes( stream, ( int )dataLength );

         count += ( int )dataLength;
      }

      /// <summary>
      /// Reads exactly length bytes and grows the output as data arrives, instead of allocating the
      /// full declared size up front, with at most 4096 bytes per read; length 0 returns an empty
      /// array without reading.
      /// </summary>
      private static byte[] ReadBytes ( Stream stream, int length )
      {
         using( MemoryStream output = new MemoryStream() )
         {
            byte[] chunk = new byte[ Math.Min( length, 4096 ) ];
            int remaining = length;

            while( remaining > 0 )
            {
               int read = stream.Read( chunk, 0, Math.Min( remaining, chunk.Length ) );

               // Stream.Read returns 0 at end of stream, so a short stream ends here instead of
               // looping forever.
               if( read <= 0 )
                  throw new EndOfStreamException();

               output.Write( chunk, 0, read );
               remaining -= read;
            }

            return output.ToArray();
         }
      }

      public static int Read ( Stream stream, Stream outputStream, bool littleEndian )
      {
         return SSHMPInt.Read( stream, outputStream, littleEndian, false );
      }

      public static int Read ( Stream stream, Stream outputStream, bool littleEndian, bool clone )
      {
         if( littleEndian )
            throw new NotImplementedException( "Reading a MPInt data into little endian order is not implemented yet." );

         return SSHString.Read( stream, outputStream, clone );
      }

      public static int Write ( byte[] data, int dataOffset, int count, byte[] buffer, int offset )
      {
         return SSHMPInt.Write( data, dataOffset, count, buffer, offset, false );
      }

      public static int Write ( byte[] data, int dataOffset, int count, byte[] buffer, int offset, bool littleEndian )
      {
         if( littleEndian )
            throw new NotImplementedException( "Writing a MPInt byte array organized in little endian order is not implemented yet." );

         return SSHString.Write( data, dataOffset, count, buffer, offset );
      }

      public static int Write ( byte[] data, Stream stream )
      {
         return SSHMPInt.Write( data, stream, false );
      }

      public static int Write ( byte[] data, Stream stream, bool littleEndian )
      {
         // A null array is written as an empty one.
         if( data == null )
            data = new byte[ 0 ];

         return SSHMPInt.Write( data, 0, data.Length, stream, littleEndian );
      }

      public static int Write ( byte[] data, int dataOffset, int count, Stream stream )
      {
         return SSHMPInt.Write( data, dataOffset, count, stream, false );
      }

      public static int Write ( byte[] data, int dataOffset, int count, Stream stream, bool littleEndian )
      {
         if( littleEndian )
            throw new NotImplementedException( "Writing a MPInt byte array organized in little endian order is not implemented yet." );

         return SSHString.Write( data, dataOffset, count, stream );
      }

      public static int Write ( Stream data, int count, Stream outputStream, bool littleEndian )
      {
         if( littleEndian )
            throw new NotImplementedException( "Writing a MPInt data organized in little endian order is not implemented yet." );

         return SSHString.Write( data, count, outputStream );
      }
   }
}
