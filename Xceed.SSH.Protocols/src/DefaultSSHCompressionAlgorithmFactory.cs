/*
 * Maps an SSH compression algorithm name to a new algorithm object. Only the exact, case-sensitive
 * name "none" is recognized; null, empty or any other name yields null.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHCompressionAlgorithmFactory : ISSHCompressionAlgorithmFactory
  {
    public ISSHCompressionAlgorithm Create( string algorithmName )
    {
      ISSHCompressionAlgorithm algorithm = null;

      if( string.IsNullOrEmpty( algorithmName ) )
        return algorithm;

      if( StringComparer.Ordinal.Compare( algorithmName, "none" ) == 0 )
        algorithm = new NoCompressionAlgorithm();

      return algorithm;
    }
  }
}
