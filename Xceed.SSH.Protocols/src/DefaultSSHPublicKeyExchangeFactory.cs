/*
 * Maps an SSH host-key or signature algorithm name to a new public-key algorithm instance, or to
 * null for null, empty or unlisted names. The three RSA names each get their own class, so
 * "ssh-rsa" and "rsa-sha2-256" produce different objects. All ECDSA names share
 * SshEcDsaPublicKeyAlgorithm and are told apart by the curve singleton passed in. Matching is
 * ordinal and exact.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHPublicKeyExchangeFactory : ISSHPublicKeyAlgorithmFactory
  {
    public ISSHPublicKeyAlgorithm Create( string algorithmName )
    {
      // Stays null unless a branch below matches.
      ISSHPublicKeyAlgorithm algorithm = null;

      if( string.IsNullOrEmpty( algorithmName ) )
        return algorithm;

      // The first exact match wins. "ecdsa-sha2-1.3.132.0.10" selects the curve by its object
      // identifier rather than by a nistp label.
      if( StringComparer.Ordinal.Compare( algorithmName, "ssh-dss" ) == 0 )
        algorithm = new SshDssPublicKeyAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "ssh-rsa" ) == 0 )
        algorithm = new SshRsaPublicKeyAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "rsa-sha2-256" ) == 0 )
        algorithm = new SshRsaSha256PublicKeyAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "rsa-sha2-512" ) == 0 )
        algorithm = new SshRsaSha512PublicKeyAlgorithm();
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdsa-sha2-nistp256" ) == 0 )
        algorithm = new SshEcDsaPublicKeyAlgorithm( EllipticCurveNistP256.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdsa-sha2-nistp384" ) == 0 )
        algorithm = new SshEcDsaPublicKeyAlgorithm( EllipticCurveNistP384.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdsa-sha2-nistp521" ) == 0 )
        algorithm = new SshEcDsaPublicKeyAlgorithm( EllipticCurveNistP521.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdsa-sha2-1.3.132.0.10" ) == 0 )
        algorithm = new SshEcDsaPublicKeyAlgorithm( EllipticCurveSecp256k1.Default );

      // Unlisted names such as "ssh-ed25519" return null.
      return algorithm;
    }
  }
}
