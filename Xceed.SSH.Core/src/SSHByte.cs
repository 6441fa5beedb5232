/**************************************************************************\

  Module:       SSHByte.cs

  Description:  Struct used for encoding/decoding SSH bytes.

\**************************************************************************/

using System;
using System.IO;

namespace Xceed.SSH.Core
{
  /// <summary>
  /// Raw byte helpers for arrays and streams. Each method returns, or adds to a ref count, the
  /// number of bytes it moved.
  /// </summary>
  public struct SSHByte
  {
    public const int Size = 1;
    internal const uint SizeU = 1;

    public byte Value;

    public static byte Read( byte[] buffer, int offset )
    {
      // The only check is the array's own bounds check, which throws IndexOutOfRangeException on a
      // bad offset.
      return buffer[ offset ];
    }

    public static int Read( byte[] buffer, int bufferOffset, byte[] data )
    {
      return Read( buffer, bufferOffset, data, 0, data.Length );
    }

    public static int Read( byte[] buffer, int bufferOffset, byte[] data, int dataOffset, int dataCount )
    {
      int numRead = dataCount;
      // Exactly dataCount bytes are copied. Buffer.BlockCopy throws if either range is too short.
      // The return value is always dataCount, not what the source had left.
      Buffer.BlockCopy( buffer, bufferOffset, data, dataOffset, numRead );
      return numRead;
    }

    public static int Read( Stream stream, byte[] data, int dataOffset, int dataCount )
    {
      int numRead = 0;

      // A stream may hand the bytes over in several reads; only a read of none is its end.
      while( numRead < dataCount )
      {
        int read = stream.Read( data, dataOffset + numRead, dataCount - numRead );
        if( read <= 0 )
          throw new EndOfStreamException();
        numRead += read;
      }

      // On success this always equals dataCount. A dataCount of zero returns 0 without calling the
      // stream.
      return numRead;
    }

    public static void Read( Stream stream, byte[] data, int dataOffset, int dataCount, ref int count )
    {
      int numRead = SSHByte.Read( stream, data, dataOffset, dataCount );
      // The count grows only after every requested byte has arrived. If the stream ends first, the
      // exception leaves count unchanged even though some bytes were already consumed.
      count += numRead;
    }

    public static byte Read( Stream stream )
    {
      int readByte = stream.ReadByte();

      // ReadByte signals end of stream with -1. Turning that into an exception means callers never
      // see a sentinel value.
      if( readByte < 0 )
        throw new EndOfStreamException();

      return (byte)readByte;
    }

    public static byte Read( Stream stream, ref int count )
    {
      byte result = SSHByte.Read( stream );
      count++;
      return result;
    }

    public static int Write( byte value, byte[] buffer, int bufferOffset )
    {
      buffer[ bufferOffset ] = value;
      return 1;
    }

    public static int Write( byte[] data, byte[] buffer, int bufferOffset )
    {
      return SSHByte.Write( data, 0, data.Length, buffer, bufferOffset );
    }

    public static int Write( byte[] data, int dataOffset, int dataCount, byte[] buffer, int bufferOffset )
    {
      int numWritten = dataCount;

      // Like the array read above, the full dataCount is copied or Buffer.BlockCopy throws.
      // Nothing is written partially.
      Buffer.BlockCopy( data, dataOffset, buffer, bufferOffset, numWritten );

      return numWritten;
    }

    public static int Write( byte value, Stream stream )
    {
      int count = 0;
      // The single-byte write goes through the ref-count overload, so the return value is always
      // 1.
      SSHByte.Write( value, stream, ref count );
      return count;
    }

    public static void Write( byte value, Stream stream, ref int count )
    {
      stream.WriteByte( value );
      count++;
    }

    public static int Write( byte[] data, Stream stream )
    {
      return SSHByte.Write( data, 0, data.Length, stream );
    }

    public static int Write( byte[] data, int dataOffset, int dataCount, Stream stream )
    {
      // A null array or a zero count writes nothing and reports 0 bytes.
      if( ( data == null ) || ( dataCount == 0 ) )
        return 0;

      stream.Write( data, dataOffset, dataCount );
      return dataCount;
    }

  }
}
