/*
 * Encodes and decodes 16-bit values as two big-endian bytes. Values are stored unsigned but
 * exposed as signed Int16, so the bit pattern is kept and values above 0x7FFF appear negative. The
 * overloads mirror SSHInt64: array forms take an offset and return the size, and stream forms
 * throw EndOfStreamException on a missing byte.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
   public struct SSHUInt16
   {
      public const int Size = 2;
      internal const uint SizeU = 2;

      public SSHUInt16 ( Int16 value )
      {
         m_value = ( UInt16 )value;
      }

      private UInt16 m_value;

      public Int16 Value
      {
         get
         {
            return ( Int16 )m_value;
         }
         set
         {
            m_value = ( UInt16 )value;
         }
      }

      /// <summary>
      /// Two bytes must exist from offset; for example, bytes 0x80 0x01 form 0x8001, which reads
      /// back as -32767.
      /// </summary>
      public static Int16 Read ( byte[] buffer, int offset )
      {
         return ( Int16 )( ( UInt16 )( ( buffer [ offset++ ] << 8 ) |
                                      buffer [ offset ] ) );
      }

      public static Int16 Read ( Stream stream )
      {
         int value;

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         UInt16 returnValue = ( UInt16 )( value << 8 );

         if( ( value = stream.ReadByte() ) < 0 )
            throw new EndOfStreamException();

         return ( Int16 )( returnValue | ( UInt16 )value );
      }

      public static Int16 Read ( Stream stream, ref int count )
      {
         Int16 result = SSHUInt16.Read( stream );
         count += 2;
         return result;
      }

      public static int Write ( Int16 value, byte[] buffer, int offset )
      {
         UInt16 uint16Value = ( UInt16 )value;

         byte currentByte = ( byte )( ( uint16Value & 0xFF00 ) >> 8 );
         buffer[ offset++ ] = currentByte;

         currentByte = ( byte )( uint16Value & 0xFF );
         buffer[ offset ] = currentByte;

         return SSHUInt16.Size;
      }

      public static int Write ( Int16 value, Stream stream )
      {
         // The UInt16 cast selects the internal overload; without it, this method would call
         // itself.
         return SSHUInt16.Write( ( UInt16 )value, stream );
      }

      internal static int Write ( UInt16 value, Stream stream )
      {
         byte currentByte = ( byte )( ( value & 0xFF00 ) >> 8 );
         stream.WriteByte( currentByte );

         currentByte = ( byte )( value & 0xFF );
         stream.WriteByte( currentByte );

         return SSHUInt16.Size;
      }

      public static void Write ( Int16 value, Stream stream, ref int count )
      {
         int tempCount = SSHUInt16.Write( ( UInt16 )value, stream );
         count += tempCount;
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
