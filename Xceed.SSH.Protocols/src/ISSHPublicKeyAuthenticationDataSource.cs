/*
 * Declares a single Read that consumes a stream with passphrase bytes and returns nothing, so any
 * result stays in the implementer.
 */
using System.IO;

namespace Xceed.SSH.Protocols
{
  public interface ISSHPublicKeyAuthenticationDataSource
  {
    void Read( Stream stream, byte[] passphrase );
  }
}
