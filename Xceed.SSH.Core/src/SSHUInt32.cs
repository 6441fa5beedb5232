/**************************************************************************\

  Module:       SSHUInt32.cs

  Description:  Struct used for encoding/decoding SSH unsigned 32bit integers.

\**************************************************************************/

using System.IO;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// A big-endian 32-bit integer. Values are passed as int with the bit pattern kept, so unsigned
  /// values above int.MaxValue show up as negative.
  /// </summary>
  public struct SSHUInt32
  {
    public SSHUInt32( int value )
    {
      this.m_value = (uint)value;
    }

    public const int Size = 4;
    internal const uint SizeU = 4;

    public static int Read( byte[] buffer, int offset )
    {
      // The most significant byte comes first. 00 00 01 02 gives 258, and a first byte of 0x80 or
      // more gives a negative int.
      return ( ( buffer[ offset++ ] << 24 ) | ( buffer[ offset++ ] << 16 ) | ( buffer[ offset++ ] << 8 ) | ( buffer[ offset ] ) );
    }

    public static int Read( Stream stream )
    {
      int tempByte;

      tempByte = stream.ReadByte();
      // End of stream at any of the four bytes throws. Bytes read before that point are already
      // consumed.
      if( tempByte < 0 )
        throw new EndOfStreamException();

      int result = ( tempByte << 24 );

      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        throw new EndOfStreamException();

      result |= ( tempByte << 16 );


      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        throw new EndOfStreamException();

      result |= ( tempByte << 8 );

      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        throw new EndOfStreamException();

      result |= tempByte;


      return result;
    }

    public static int Read( Stream stream, ref int count )
    {
      int result = SSHUInt32.Read( stream );
      // 4 is added only after a full read; if the read throws, count is unchanged.
      count += 4;
      return result;
    }

    /// <summary>
    /// On a short stream this returns the bits gathered so far, and count shows how many bytes were
    /// read (0 to 4). Example: only 01 02 available gives 0x01020000 with count increased by 2.
    /// </summary>
    public static int TryRead( Stream stream, ref int count )
    {
      uint value = 0;
      int tempByte;

      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        return (int)value;

      value = (uint)tempByte;
      value <<= 24;

      count++;

      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        return (int)value;

      value |= ( ( (uint)tempByte ) << 16 );

      count++;


      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        return (int)value;

      value |= ( ( (uint)tempByte ) << 8 );

      count++;

      tempByte = stream.ReadByte();
      if( tempByte < 0 )
        return (int)value;

      value |= (uint)tempByte;

      count++;

      return (int)value;
    }

    public static bool TryRead( Stream stream, out int value, ref int count )
    {
      int numberOfBytes = 0;
      value = SSHUInt32.TryRead( stream, ref numberOfBytes );
      count += (int)numberOfBytes;
      // Returns true only when all four bytes arrived. The caller's count grows by the bytes
      // actually read, even on failure.
      return ( numberOfBytes == 4 );
    }

    public static int Write( int value, byte[] buffer, int offset )
    {
      int local = value;
      // The int shifts right with sign extension, but the byte cast keeps only the low 8 bits, so
      // negative values still encode correctly. Example: 258 becomes 00 00 01 02.
      byte tempByte = (byte)( local >> 24 );

      buffer[ offset++ ] = tempByte;

      tempByte = (byte)( ( local & 0x00ff0000 ) >> 16 );

      buffer[ offset++ ] = tempByte;
      tempByte = (byte)( ( local & 0x0000ff00 ) >> 8 );

      buffer[ offset++ ] = tempByte;

      tempByte = (byte)( local & 0xff );

      buffer[ offset ] = tempByte;

      return 4;
    }

    internal static int Write( uint value, byte[] buffer, int offset )
    {
      // The uint overload writes the same bytes, with no sign extension involved.
      byte tempByte = (byte)( value >> 24 );

      buffer[ offset++ ] = tempByte;

      tempByte = (byte)( ( value & 0x00ff0000 ) >> 16 );

      buffer[ offset++ ] = tempByte;
      tempByte = (byte)( ( value & 0x0000ff00 ) >> 8 );

      buffer[ offset++ ] = tempByte;

      tempByte = (byte)( value & 0xff );

      buffer[ offset ] = tempByte;

      return 4;
    }

    public static int Write( int value, Stream stream )
    {
      // The cast keeps the bit pattern, so -1 is written as FF FF FF FF.
      return SSHUInt32.Write( (uint)value, stream );
    }

    public static void Write( int value, Stream stream, ref int count )
    {
      int localCount = SSHUInt32.Write( (uint)value, stream );
      count += localCount;
    }

    internal static int Write( uint value, Stream stream )
    {
      byte tempByte = (byte)( value >> 24 );

      stream.WriteByte( tempByte );

      tempByte = (byte)( ( value & 0x00ff0000 ) >> 16 );

      stream.WriteByte( tempByte );


      tempByte = (byte)( ( value & 0x0000ff00 ) >> 8 );

      stream.WriteByte( tempByte );

      tempByte = (byte)( value & 0xff );

      stream.WriteByte( tempByte );

      return 4;
    }

    public void Increment()
    {
      // In an unchecked context this wraps, so 0xFFFFFFFF becomes 0; decrementing 0 gives
      // 0xFFFFFFFF, which Value reads as -1.
      this.m_value++;
    }

    public void Decrement()
    {
      this.m_value--;
    }

    public int Value
    {
      get
      {
        // The getter reinterprets the stored bits as int, and the setter does the reverse.
        return (int)this.m_value;
      }
      set
      {
        this.m_value = (uint)value;
      }
    }

    private uint m_value;
  }

}
