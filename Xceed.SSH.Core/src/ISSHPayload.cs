/*
 * Payload that reports its current size, reads from a stream while updating a count, and writes
 * with an int result.
 */
using System.IO;

namespace Xceed.SSH.Core 
{
  public interface ISSHPayload
  {
    int DoGetCurrentSize();
    void DoRead( Stream stream, ref int count );
    int DoWrite( Stream stream );
  }
}
