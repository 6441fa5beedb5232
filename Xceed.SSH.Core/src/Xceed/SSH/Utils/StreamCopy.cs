using System;
using System.IO;

namespace Xceed.SSH.Utils
{
  public class StreamCopy
  {
    #region Public Delegates

    public delegate void OnBytesWritten(long bytesWritten);

    #endregion

    public static long Copy(Stream source, Stream dest)
    {
      return Copy(source, dest, -1, 8192, null);
    }

    public static long Copy(Stream source, Stream dest, long size)
    {
      return Copy(source, dest, size, 8192, null);
    }

    public static long Copy(Stream source, Stream dest, long size, int bufferSize)
    {
      return Copy(source, dest, size, bufferSize, null);
    }

    public static long Copy(Stream source, Stream dest, long size, OnBytesWritten onBytesWritten)
    {
      return Copy(source, dest, size, 8192, onBytesWritten);
    }

    public static long Copy(Stream source, Stream dest, long size, int bufferSize, OnBytesWritten onBytesWritten)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      if (dest == null)
        throw new ArgumentNullException("dest");

      if (size < -1 || size == 0)
        throw new ArgumentOutOfRangeException("size", "The size can be -1 for up to end-of-stream copy, or a value greater than 0.");

      byte[] buf = new byte[bufferSize];

      long totalBytesWritten = 0;

      // loop until size bytes is reached, or if EOS==-1
      while ((size == -1) || (totalBytesWritten < size))
      {
        // read in at most buf.Length bytes
        int numBytesToWrite = buf.Length;

        if ((size != -1) && (numBytesToWrite > (size - totalBytesWritten)))
          numBytesToWrite = (int)(size - totalBytesWritten);

        int numBytesRead = source.Read(buf, 0, numBytesToWrite);

        if (numBytesRead == 0)
        {
          if (size == -1)
          {
            // in the case of a EOS copy, it's ok for
            // the source to have no more data
            size = totalBytesWritten;

            // break from the while loop
          }
          else
            throw new EndOfStreamException("Premature end of stream reached.");
        }
        else
        {
          // write out the bytes to the output stream
          dest.Write(buf, 0, numBytesRead);

          if (onBytesWritten != null)
            onBytesWritten(numBytesRead);

          // move to the next batch of bytes in the input stream
          totalBytesWritten += numBytesRead;
        }
      }

      return size;
    }
  }
}
