/*
 * Base for message payloads. Every read and write overload is routed through one virtual method,
 * which calls the abstract DoRead or DoWrite that a subclass supplies. Byte-array overloads wrap
 * the data in a MemoryStream, and the counting overloads add bytes to a total the caller holds.
 */
using System.IO;


namespace Xceed.SSH.Core
{
   public abstract class SSHPayload
   {
      public virtual int GetCurrentSize ()
      {
         uint currentSize = 0;
         currentSize += ( uint )this.DoGetCurrentSize();
         return ( int )currentSize;
      }

      protected abstract int DoGetCurrentSize ();

      public void ReadPayload ( byte[] bytes )
      {
         // The stream is read-only, and the byte count is discarded.
         using( MemoryStream stream = new MemoryStream( bytes, false ) )
         {
            int count = 0;
            this.ReadPayload( stream, ref count );
         }
      }

      public int ReadPayload ( Stream stream )
      {
         int count = 0;
         this.ReadPayload( stream, ref count );
         return count;
      }

      public virtual void ReadPayload ( Stream stream, ref int count )
      {
         this.DoRead( stream, ref count );
      }

      protected abstract void DoRead ( Stream stream, ref int count );

      public byte[] WritePayload ()
      {
         byte[] buffer;

         using( MemoryStream stream = new MemoryStream() )
         {
            int count = 0;
            this.WritePayload( stream, ref count );
            buffer = stream.ToArray();
         }

         return buffer;
      }

      public int WritePayload ( Stream stream )
      {
         int count = 0;
         this.WritePayload( stream, ref count );
         return count;
      }

      /// <summary>
      /// Returns the running total, not this payload's size: count 10 on entry with DoWrite
      /// returning 5 gives 15.
      /// </summary>
      public virtual int WritePayload ( Stream stream, ref int count )
      {
         uint sizeWritten = 0;
         sizeWritten += ( uint )this.DoWrite( stream );
         count += ( int )sizeWritten;
         return count;
      }

      protected abstract int DoWrite ( Stream stream );

   }
}
