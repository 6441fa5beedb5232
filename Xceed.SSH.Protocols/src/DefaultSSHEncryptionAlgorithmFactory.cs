/*
 * Turns an SSH cipher name into a new encryption algorithm instance, or into null when the name is
 * null, empty or unlisted. The layout matches the other default factories: an early return for
 * null or empty input, then an ordinal if/else chain in which the first exact match constructs the
 * object. Each call creates a new instance, and an unknown name produces null rather than an
 * exception. CBC, CTR, GCM, ArcFour and "none" variants each map to their own class, with key size
 * encoded in the class chosen.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHEncryptionAlgorithmFactory : ISSHEncryptionAlgorithmFactory
  {
    public ISSHEncryptionAlgorithm Create( string algorithmName )
    {
      // Stays null unless a branch below matches. The method returns this null for both empty and
      // unrecognized input.
      ISSHEncryptionAlgorithm algorithm = null;
      if( string.IsNullOrEmpty( algorithmName ) )
        return algorithm;

      // Ordinal, case-sensitive matching. "AES128-CBC" yields null. The GCM branches hand the
      // matched name to the constructor, so the "@openssh.com" and plain spellings share a class
      // but keep their own names. "arcfour" is tested after "arcfour256" and "arcfour128", but
      // exact comparison makes this order irrelevant.
      if( StringComparer.Ordinal.Compare( algorithmName, "aes128-cbc" ) == 0 )
        algorithm = new Aes128CbcEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-cbc" ) == 0 )
        algorithm = new Aes256CbcEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes192-cbc" ) == 0 )
        algorithm = new Aes192CbcEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes128-ctr" ) == 0 )
        algorithm = new Aes128CtrEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-ctr" ) == 0 )
        algorithm = new Aes256CtrEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes192-ctr" ) == 0 )
        algorithm = new Aes192CtrEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes128-gcm@openssh.com" ) == 0 )
        algorithm = new Aes128GcmEncryptionAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-gcm@openssh.com" ) == 0 )
        algorithm = new Aes256GcmEncryptionAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes128-gcm" ) == 0 )
        algorithm = new Aes128GcmEncryptionAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "aes256-gcm" ) == 0 )
        algorithm = new Aes256GcmEncryptionAlgorithm( algorithmName );
      else if( StringComparer.Ordinal.Compare( algorithmName, "3des-cbc" ) == 0 )
        algorithm = new TripleDesCbcEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "3des-ctr" ) == 0 )
        algorithm = new TripleDesCtrEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "arcfour256" ) == 0 )
        algorithm = new ArcFour256EncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "arcfour128" ) == 0 )
        algorithm = new ArcFour128EncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "arcfour" ) == 0 )
        algorithm = new ArcFourEncryptionAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "none" ) == 0 )
        algorithm = new NoEncryptionAlgorithm();

      // Unmatched names such as "aes192-gcm" arrive here with algorithm still null.
      return algorithm;
    }
  }
}
