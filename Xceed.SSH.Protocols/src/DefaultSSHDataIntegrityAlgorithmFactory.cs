/*
 * Turns an SSH data-integrity (MAC) algorithm name into a new algorithm instance, or into null
 * when the name is null, empty or not in the chain. Each call constructs a fresh object and keeps
 * no state between calls. The caller passes a name and gets either an implementation or null, and
 * no exception is raised for unknown names. Names are compared ordinally, so case, spacing and
 * suffixes must match exactly.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHDataIntegrityAlgorithmFactory : ISSHDataIntegrityAlgorithmFactory
  {
    public ISSHDataIntegrityAlgorithm Create( string algorithmName )
    {
      // Stays null unless a branch below matches. The method returns this null for both empty and
      // unrecognized input.
      ISSHDataIntegrityAlgorithm algorithm = null;

      // Null is caught here before any comparison. An empty name is also treated as "no algorithm"
      // rather than looked up.
      if( string.IsNullOrEmpty( algorithmName ) )
        return algorithm;

      if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha1" ) == 0 )
        algorithm = new HMacSha1DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha1-96" ) == 0 )
        algorithm = new HMacSha196DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-md5" ) == 0 )
        algorithm = new HMacMD5DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-md5-96" ) == 0 )
        algorithm = new HMacMD596DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "none" ) == 0 )
        algorithm = new NoDataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes128-gcm" ) == 0 )
        algorithm = new Aes128GcmDataIntegrityAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-gcm" ) == 0 )
        algorithm = new Aes256GcmDataIntegrityAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes128-gcm@openssh.com" ) == 0 )
        algorithm = new Aes128GcmDataIntegrityAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-gcm@openssh.com" ) == 0 )
        algorithm = new Aes256GcmDataIntegrityAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha2-256" ) == 0 )
        algorithm = new HMacSha2256DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha2-256-96" ) == 0 )
        algorithm = new HMacSha225696DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha2-512" ) == 0 )
        algorithm = new HMacSha2512DataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha2-256-etm@openssh.com" ) == 0 )
        algorithm = new HMacSha2256EtmDataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha2-512-etm@openssh.com" ) == 0 )
        algorithm = new HMacSha2512EtmDataIntegrityAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "hmac-sha1-etm@openssh.com" ) == 0 )
        algorithm = new HMacSha1EtmDataIntegrityAlgorithm();
      // A name that matched nothing reaches here with algorithm still null, for example
      // "hmac-sha2-384".
      return algorithm;
    }
  }
}
