/*
 * Requires every key and signature payload to report its algorithm name string.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public abstract class SshPublicKeyAlgorithmPayload : SSHPayload
  {
    public abstract string PublicKeyAlgorithmString
    {
      get;
    }
  }
}
