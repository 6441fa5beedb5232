/*
 * Encodes and decodes signed 64-bit integers as eight big-endian bytes, most significant byte
 * first, over byte arrays and streams, and also wraps one such value as a mutable struct. The
 * array overloads work at an offset the caller gives; they neither check bounds nor advance the
 * caller's offset, so the caller adds Size itself. The stream overloads throw EndOfStreamException
 * when a byte is missing. The ref-count overloads add the eight bytes they consume or produce to a
 * running total, so a caller can sum the size of a whole message across several fields.
 */
using System.IO;

namespace Xceed.SSH.Core
{
   public struct SSHInt64
   {
      /// <summary>
      /// Byte length of the encoding; SizeU holds the same value as a uint.
      /// </summary>
      public const int Size = 8;
      internal const uint SizeU = 8;

      public SSHInt64 ( long value )
      {
         m_value = value;
      }

      private long m_value;

      public long Value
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
      /// Eight readable bytes must exist from offset, or the array indexer throws; for example,
      /// bytes 00 00 00 00 00 00 01 02 give 258, and a first byte of 0x80 or higher gives a
      /// negative value.
      /// </summary>
      public static long Read ( byte[] buffer, int offset )
      {
         return ( ( ( long )buffer [ offset++ ] << 56 ) |
                  ( ( long )buffer [ offset++ ] << 48 ) |
                  ( ( long )buffer [ offset++ ] << 40 ) |
                  ( ( long )buffer [ offset++ ] << 32 ) |
                  ( ( long )buffer [ offset++ ] << 24 ) |
                  ( ( long )buffer [ offset++ ] << 16 ) |
                  ( ( long )buffer [ offset++ ] << 8 ) |
                  ( long )buffer [ offset++ ] );
      }

      public static long Read ( Stream stream )
      {
         int value;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         // Each byte is widened to long before shifting, because an int shift count is taken
         // modulo 32, so shifting an int by 56 would act as a shift by 24.
         long returnValue = ( long )value << 56;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         returnValue |= ( long )value << 48;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         returnValue |= ( long )value << 40;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         returnValue |= ( long )value << 32;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         returnValue |= ( long )value << 24;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         returnValue |= ( long )value << 16;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         // The last two bytes fit in 32 bits, so the uint form is enough and widens to long
         // without sign extension.
         returnValue |= ( uint )( value << 8 );

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         return returnValue | ( uint )value;
      }

      public static long Read ( Stream stream, ref int count )
      {
         long result = SSHInt64.Read( stream );
         count += 8;
         return result;
      }

      /// <summary>
      /// The arithmetic shift of a negative value fills with sign bits, but the byte cast keeps
      /// only the low eight, so -1 writes eight 0xFF bytes; the method returns the byte count, not
      /// the new offset.
      /// </summary>
      public static int Write ( long value, byte[] buffer, int offset )
      {
         byte currentByte = ( byte )( value >> 56 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF000000000000 ) >> 48 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF0000000000 ) >> 40 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF00000000 ) >> 32 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF000000 ) >> 24 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF0000 ) >> 16 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( ( value & 0xFF00 ) >> 8 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( value & 0xFF );
         buffer[ offset ] = currentByte;

         return SSHInt64.Size;
      }

      public static int Write ( long value, Stream stream )
      {
         int count = 0;
         SSHInt64.Write( value, stream, ref count );
         return count;
      }

      /// <summary>
      /// Uses the same byte order as the array overload, one WriteByte call per byte.
      /// </summary>
      public static void Write ( long value, Stream stream, ref int count )
      {
         byte currentByte = ( byte )( value >> 56 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF000000000000 ) >> 48 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF0000000000 ) >> 40 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF00000000 ) >> 32 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF000000 ) >> 24 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF0000 ) >> 16 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( ( value & 0xFF00 ) >> 8 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( value & 0xFF );
         stream.WriteByte( currentByte );

         count += SSHInt64.Size;
      }

      public void Increment ()
      {
         m_value++;
      }

      public void Decrement ()
      {
         m_value--;
      }
   }
}
