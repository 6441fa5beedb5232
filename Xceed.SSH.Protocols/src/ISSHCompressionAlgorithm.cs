/*
 * Describes an SSH compression algorithm: a context is created and released, and an inner stream
 * is wrapped by GetCompressionStream; implementers must also be disposable.
 */
using System;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public interface ISSHCompressionAlgorithm : Xceed.SSH.Core.ISSHAlgorithm, System.IDisposable
  {
    void CreateCompressionContext();
    void ReleaseCompressionContext();

    Stream GetCompressionStream( Stream innerStream );
  }
}
