/*
 * Stands in for SSH compression when none is in use: the context calls and Dispose do nothing, and
 * GetCompressionStream hands back the stream it was given, so data passes through unchanged.
 */
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class NoCompressionAlgorithm : ISSHCompressionAlgorithm
  {
    #region IDisposeable Members
    public void Dispose()
    {
    }
    #endregion

    #region ISSHCompressionAlgorithm Members
    public void CreateCompressionContext()
    {
    }

    public void ReleaseCompressionContext()
    {
    }

    public Stream GetCompressionStream( Stream innerStream )
    {
      return innerStream;
    }
    #endregion
  }
} // namespace Xceed.SSH.Protocols
