/**************************************************************************\

  Module:       SSHString.cs

  Description:  Struct used for encoding/decoding SSH strings.

\**************************************************************************/

using System;
using System.IO;
using System.Text;


namespace Xceed.SSH.Core
{
  /// <summary>
  /// An SSH string is a 4-byte big-endian length followed by that many raw bytes. These helpers
  /// size, read and write such strings for arrays and streams, with optional per-chunk callbacks
  /// and a length-bounded write stream.
  /// </summary>
  public struct SSHString
  {
    public const int BaseSize = SSHUInt32.Size;
    internal const uint BaseSizeU = SSHUInt32.SizeU;

    /// <summary>
    /// The chunk size for stream-to-stream copies.
    /// </summary>
    public const int DefaultBufferSize = 65536;

    // by default - SSHString sizes are capped at 64MB for security reasons
    // alternatively, Reading a value - too large value will throw.
    public const int MaxReadSize = 64 * 1024 * 1024;

    /// <summary>
    /// Called after each chunk is read. Buffer and offset are passed by ref so the callback can
    /// move the offset or swap in another buffer. The return value is the room for the next chunk;
    /// zero or less stops reading.
    /// </summary>
    public delegate int ProcessReadData( ref byte[] buffer, ref int offset, int count );

    /// <summary>
    /// A null string is sized as empty, which is just the 4-byte prefix.
    /// </summary>
    public static int GetSize( string data, System.Text.Encoding encoding )
    {
      uint size = SSHString.BaseSizeU;

      if( data != null )
        size += (uint)encoding.GetByteCount( data );

      return (int)size;
    }

    public static int GetSize( byte[] data )
    {
      if( data != null )
        return GetSize( data, data.Length );
      // A null array also gives 4.
      return GetSize( data, 0 );
    }

    /// <summary>
    /// The count is trusted and not checked against data.Length.
    /// </summary>
    public static int GetSize( byte[] data, int count )
    {
      uint size = SSHString.BaseSizeU;

      if( data != null )
        size += (uint)count;

      return (int)size;
    }

    public static int Read( byte[] buffer, int offset, out int dataOffset )
    {
      // Only the prefix is decoded. dataOffset is set past it, so offset 10 gives dataOffset 14,
      // and the body is left for the caller.
      int length = SSHUInt32.Read( buffer, offset );
      dataOffset = offset + SSHString.BaseSize;
      return length;
    }

    public static int Read( Stream stream )
    {
      // Only the 4-byte prefix is consumed; the caller must read the body that follows.
      return SSHUInt32.Read( stream );
    }

    public static int Read( Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength )
    {
      uint maxLengthU = (uint)maxLength;
      uint length = (uint)SSHUInt32.Read( stream );

      // The comparison is unsigned, so a prefix with its high bit set, which is negative as an
      // int, counts as huge and is rejected. For example, 0xFFFFFFFF exceeds any positive
      // maxLength.
      if( length <= maxLengthU )
      {
        // The callback moves the offset forward and caps each chunk at dataLength. As a result,
        // data must have room for the full length starting at dataOffset, or the stream read
        // throws.
        SSHString.ReadData( stream, length, data, dataOffset, dataLength, delegate( ref byte[] buffer, ref int offset, int read )
         {
           offset += read;
           return dataLength;
         } );
      }
      else
        throw new InvalidLengthException( maxLength, (int)length );

      return (int)length;
    }

    public static int Read( Stream stream, int maxLength, byte[] data, int dataOffset, int dataLength, ProcessReadData processReadData )
    {
      uint maxLengthU = (uint)maxLength;
      uint length = (uint)SSHUInt32.Read( stream );

      if( length <= maxLengthU )
      {
        // Same length check as above, but the caller's callback decides where each chunk goes and
        // when to stop.
        SSHString.ReadData( stream, length, data, dataOffset, dataLength, processReadData );
      }
      else
        throw new InvalidLengthException( maxLength, (int)length );

      return (int)length;
    }

    public static void Read( Stream stream, out byte[] data, ref int count )
    {
      uint _count = 0u;
      _count += (uint)SSHUInt32.Read( stream );

      // The cap is checked before allocating, so a hostile prefix cannot force a huge array. The
      // unsigned value also turns a high-bit prefix into a rejection.
      if( _count > SSHString.MaxReadSize )
        throw new NotSupportedException( string.Format( "SSHString size is suspiciously large at {0} bytes. Max size is capped at {1} for safety.", _count, SSHString.MaxReadSize ) );

      data = new byte[ _count ];

      // The array is sized exactly to the length, and the callback only moves the offset, so the
      // whole body lands in data in order.
      SSHString.ReadData( stream, _count, data, 0, (int)_count, delegate( ref byte[] buffer, ref int offset, int read )
      {
        offset += read;
        return (int)_count;
      } );

      // The count grows by the body length only; the 4 prefix bytes are not included.
      count += (int)_count;
    }

    public static int Read( Stream stream, Stream outputStream )
    {
      return SSHString.Read( stream, outputStream, false );
    }

    public static int Read( Stream stream, Stream outputStream, bool clone )
    {
      int length = SSHUInt32.Read( stream );
      uint lengthU = (uint)length;
      uint count = (uint)length;
      // The copy buffer is capped at DefaultBufferSize and shrunk to the length. A zero-length
      // string gets an empty buffer and the loop is skipped.
      uint bufferSize = SSHString.DefaultBufferSize;

      bufferSize = Math.Min( bufferSize, lengthU );

      if( clone )
      {
        SSHUInt32.Write( lengthU, outputStream );
        // With clone, the prefix is written again to outputStream and included in the result. A
        // 100-byte body returns 104 with clone and 100 without.
        lengthU += SSHString.BaseSizeU;
      }

      byte[] tempBuffer = new byte[ bufferSize ];
      while( count > 0 )
      {
        int toRead = (int)Math.Min( bufferSize, count );

        toRead = stream.Read( tempBuffer, 0, toRead );
        // Ending before the declared length throws, but any chunks already copied stay in
        // outputStream.
        if( toRead <= 0 )
          throw new EndOfStreamException();

        count -= (uint)toRead;

        outputStream.Write( tempBuffer, 0, toRead );
      }

      return (int)lengthU;
    }

    public static string Read( Stream stream, Encoding encoding )
    {
      int count = 0;
      return SSHString.Read( stream, encoding, ref count );
    }

    public static string Read( Stream stream, Encoding encoding, ref int count )
    {
      string result;

      // TryRead's result is ignored. A truncated prefix gives an empty string instead of an
      // exception, and count still includes the prefix bytes that were read.
      SSHString.TryRead( stream, encoding, out result, ref count );

      return result;
    }

    public static string Read( byte[] buffer, int bufferOffset, int bufferCount, Encoding encoding )
    {
      int count = 0;
      return SSHString.Read( buffer, bufferOffset, bufferCount, encoding, ref count );
    }

    public static string Read( byte[] buffer, int bufferOffset, int bufferCount, Encoding encoding, ref int count )
    {
      // A negative bufferCount means "up to the end of the buffer".
      if( bufferCount < 0 )
        bufferCount = buffer.Length - bufferOffset;

      // bufferOffset is overwritten through the out parameter with the position just after the
      // prefix, where the body starts.
      uint readLength = (uint)SSHString.Read( buffer, bufferOffset, out bufferOffset );

      bufferCount -= SSHString.BaseSize;

      // The body must fit in what remains after the prefix. Example: bufferCount 10 leaves 6, so a
      // prefix of 8 throws ArgumentException.
      if( (uint)bufferCount < readLength )
        throw new ArgumentException( string.Format( "Remaining bufferCount ({0}) < amount of data to read ({1})", bufferCount, readLength ) );

      // Only the body length is added; the prefix is not counted.
      count += (int)readLength;

      return encoding.GetString( buffer, bufferOffset, (int)readLength );
    }

    public static bool TryRead( Stream stream, Encoding encoding, out string value, ref int count )
    {
      int numberOfBytes;
      // One Decoder is kept across chunks, so a multi-byte character split at a 1024-byte block
      // boundary still decodes correctly. The last chunk flushes it.
      Decoder decoder = encoding.GetDecoder();
      StringBuilder stringBuilder = new StringBuilder();

      if( SSHUInt32.TryRead( stream, out numberOfBytes, ref count ) )
      {
        // The full declared length is added to count before any body byte is read, on top of the
        // prefix bytes TryRead already counted. If the body ends early, count has already been
        // advanced.
        count += (int)numberOfBytes;
        uint blockSize = 1024;
        byte[] blockByteBuffer = new byte[ blockSize ];
        char[] blockCharBuffer = new char[ blockSize ];
        uint bytesLeftToRead = (uint)numberOfBytes;

        while( bytesLeftToRead > 0 )
        {
          int toRead = (int)Math.Min( blockSize, bytesLeftToRead );

          toRead = stream.Read( blockByteBuffer, 0, toRead );
          if( toRead <= 0 )
            throw new EndOfStreamException();

          bytesLeftToRead -= (uint)toRead;

          int charsRead = decoder.GetChars( blockByteBuffer, 0, toRead, blockCharBuffer, 0, bytesLeftToRead == 0 );
          stringBuilder.Append( blockCharBuffer, 0, charsRead );
        }

        value = stringBuilder.ToString();
        return true;
      }

      // This runs only when fewer than four prefix bytes could be read. The result is false and an
      // empty string.
      value = string.Empty;
      return false;
    }

    public static void ReadData( Stream stream, int count, byte[] buffer, int bufferOffset, int bufferLength )
    {
      // The default callback stops once the buffer is full. Example: an 8-byte buffer with count
      // 10 reads 8 bytes and then stops, leaving 2 bytes unread in the stream.
      SSHString.ReadData( stream, count, buffer, bufferOffset, bufferLength, new ProcessReadData( SSHString.DefaultProcessReadData ) );
    }

    public static void ReadData( Stream stream, int count, byte[] buffer, int bufferOffset, int bufferLength, ProcessReadData processReadData )
    {
      SSHString.ReadData( stream, (uint)count, buffer, bufferOffset, bufferLength, processReadData );
    }

    internal static void ReadData( Stream stream, uint count, byte[] buffer, int bufferOffset, int bufferLength, ProcessReadData processReadData )
    {
      uint bytesLeftToRead = count;

      while( bytesLeftToRead > 0 )
      {
        // Each chunk is limited both by the bytes still due and by the room the callback last
        // reported.
        int toRead = (int)Math.Min( bufferLength, bytesLeftToRead );

        toRead = stream.Read( buffer, bufferOffset, toRead );
        if( toRead <= 0 )
          throw new EndOfStreamException();

        bytesLeftToRead -= (uint)toRead;

        if( processReadData != null )
        {
          // A return of zero or less ends the loop even with bytes left. Without a callback, the
          // offset and length stay fixed, so every chunk overwrites the same region.
          if( ( bufferLength = processReadData( ref buffer, ref bufferOffset, toRead ) ) <= 0 )
            bytesLeftToRead = 0;
        }
      }
    }

    public static int DefaultProcessReadData( ref byte[] buffer, ref int offset, int count )
    {
      offset += count;
      // Moves past the bytes just read and reports the room left to the end of the array.
      return buffer.Length - offset;
    }

    public static int Write( byte[] data, int dataOffset, int count, byte[] buffer, int offset )
    {
      // The prefix goes first, then the body is copied right after it. The return is 4 + count.
      int numBytes = SSHUInt32.Write( count, buffer, offset );

      offset += numBytes;

      Buffer.BlockCopy( data, dataOffset, buffer, offset, count );
      numBytes += count;

      return numBytes;
    }

    public static int Write( byte[] data, Stream stream )
    {
      return SSHString.Write( data, 0, data.Length, stream );
    }

    public static void Write( byte[] data, Stream stream, ref int count )
    {
      uint localCount = (uint)SSHString.Write( data, 0, data.Length, stream );
      count += (int)localCount;
    }

    public static int Write( byte[] data, int dataOffset, int dataCount, Stream stream )
    {
      int count = 0;
      SSHString.Write( data, dataOffset, dataCount, stream, ref count );
      return count;
    }

    public static void Write( byte[] data, int dataOffset, int dataCount, Stream stream, ref int count )
    {
      // The prefix holds dataCount, and the running count grows by 4 + dataCount.
      int localCount = SSHUInt32.Write( dataCount, stream );

      stream.Write( data, dataOffset, dataCount );

      localCount += dataCount;

      count += localCount;
    }

    public static int Write( Stream data, int count, Stream outputStream )
    {
      uint countU = (uint)count;
      // The prefix is written from count before any data is copied. If data ends early, the
      // exception leaves a prefix with a short body in outputStream.
      uint writtenCount = (uint)SSHUInt32.Write( count, outputStream );
      uint bufferSize = SSHString.DefaultBufferSize;
      byte[] tempBuffer = new byte[ bufferSize ];

      while( countU > 0 )
      {
        int toRead = (int)Math.Min( bufferSize, countU );

        toRead = data.Read( tempBuffer, 0, toRead );
        if( toRead <= 0 )
          throw new EndOfStreamException();

        countU -= (uint)toRead;

        outputStream.Write( tempBuffer, 0, toRead );
      }

      writtenCount += (uint)count;

      // Returns 4 plus the declared count.
      return (int)writtenCount;
    }

    public static Stream Write( int numBytesToWrite, Stream outputStream, ref int count )
    {
      // The stream-aspect of the SSHString, by nature, renders impossible 
      // some manipulations otherwise possible in the SSHProtocol. Deferred writes to a 
      // defined range of the stream for example (ex: KEXINIT packets) require the use of a
      // MemoryStream, then, rewriting to the the SSHProtocol's SecureStreamWrapper in one shot.
      uint _numBytesToWrite = (uint)numBytesToWrite;
      // The prefix is written at once. The returned stream then enforces that exactly
      // numBytesToWrite body bytes follow.
      uint _count = (uint)SSHUInt32.Write( _numBytesToWrite, outputStream );

      Stream stream = new WriteStream( outputStream, _numBytesToWrite );

      _count += _numBytesToWrite;
      // count is advanced by the full 4 + n before the caller has written any body byte.
      count += (int)_count;

      return stream;
    }

    /// <summary>
    /// A write-only pass-through to outputStream with a byte quota. Writes over the quota throw,
    /// and disposing it with quota left throws.
    /// </summary>
    private class WriteStream : System.IO.Stream
    {
      public WriteStream( Stream outputStream, uint count )
      {
        m_outputStream = outputStream;
        m_originalCount = m_count = count;
      }

      protected override void Dispose( bool disposing )
      {
        if( disposing )
        {
          // The check runs only on Dispose(true). Only an explicit Dispose or Close reports a body
          // that came up short.
          if( m_count > 0 )
            throw new InvalidLengthException( "SSHString.Write()'s write stream closed with {1} bytes left to write out of {0}", (int)m_originalCount, (int)m_count );

          m_outputStream = null;
        }

        base.Dispose( disposing );
      }

      public override bool CanRead
      {
        get { return false; }
      }

      public override bool CanWrite
      {
        get { return true; }
      }

      public override bool CanSeek
      {
        get { return false; }
      }

      public override long Position
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      /// <summary>
      /// This is the declared total, not the number of bytes written so far.
      /// </summary>
      public override long Length
      {
        get { return m_originalCount; }
      }

      /// <summary>
      /// Does nothing and does not flush the underlying stream.
      /// </summary>
      public override void Flush()
      {
      }

      public override long Seek( long offset, SeekOrigin origin )
      {
        throw new NotSupportedException();
      }

      public override void SetLength( long value )
      {
        throw new NotSupportedException();
      }

      public override int Read( byte[] buffer, int offset, int count )
      {
        throw new NotSupportedException();
      }

      public override void Write( byte[] buffer, int offset, int count )
      {
        // A write larger than the remaining quota is rejected whole, so no partial bytes reach the
        // output.
        if( m_count >= count )
        {
          m_outputStream.Write( buffer, offset, count );

          m_count -= (uint)count;
        }
        else
          throw new InvalidLengthException( "Trying to write {1} bytes to a SSHString with {0} remaining", (int)m_count, count );
      }

      private Stream m_outputStream;
      private uint m_originalCount;
      private uint m_count;
    }

    public static int Write( string text, Encoding encoding, Stream stream )
    {
      int count = 0;
      SSHString.Write( text, encoding, stream, ref count );
      return count;
    }

    public static void Write( string text, Encoding encoding, Stream stream, ref int count )
    {
      // A null string is written as empty, which is four zero bytes.
      if( text == null )
        text = string.Empty;

      uint localCount;

      int byteCount = encoding.GetByteCount( text );
      localCount = (uint)SSHUInt32.Write( (int)byteCount, stream );

      byte[] data = encoding.GetBytes( text );
      // The byte count used for the prefix comes from the same encoding, so the prefix matches the
      // bytes written.
      stream.Write( data, 0, byteCount );

      localCount += (uint)byteCount;

      count += (int)localCount;
    }

  }
}
