/*
 * Maps an SSH key-exchange method name to a new key-exchange algorithm instance, or to null for
 * null, empty or unlisted names. Fixed-group Diffie-Hellman names each map to their own class, and
 * the two group-exchange names map to separate classes. All ECDH names share
 * EllipticCurveDiffieHellmanKeyExchange and differ only in the curve passed in. Matching is
 * ordinal and exact, and the first matching branch wins.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class DefaultSSHKeyExchangeAlgorithmFactory : ISSHKeyExchangeAlgorithmFactory
  {
    public ISSHKeyExchangeAlgorithm Create( string algorithmName )
    {
      // Stays null unless a branch below matches.
      ISSHKeyExchangeAlgorithm algorithm = null;

      if( string.IsNullOrEmpty( algorithmName ) )
        return algorithm;

      // The ECDH branches pass each curve's static Default, which creates at most one curve object
      // per process the first time it is read. Every key exchange built for that name shares that
      // curve instance. The "ecdh-sha2-1.3.132.0.10" name uses the curve's object identifier, the
      // same string EllipticCurveSecp256k1.Name returns.
      if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group1-sha1" ) == 0 )
        algorithm = new DiffieHellmanGroup1SHA1KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group14-sha1" ) == 0 )
        algorithm = new DiffieHellmanGroup14SHA1KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group14-sha256" ) == 0 )
        algorithm = new DiffieHellmanGroup14SHA256KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group15-sha512" ) == 0 )
        algorithm = new DiffieHellmanGroup15SHA512KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group16-sha512" ) == 0 )
        algorithm = new DiffieHellmanGroup16SHA512KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group-exchange-sha1" ) == 0 )
        algorithm = new DiffieHellmanGroupSHA1KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "diffie-hellman-group-exchange-sha256" ) == 0 )
        algorithm = new DiffieHellmanGroupSHA256KeyExchange();
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdh-sha2-nistp256" ) == 0 )
        algorithm = new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveNistP256.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdh-sha2-nistp384" ) == 0 )
        algorithm = new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveNistP384.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdh-sha2-nistp521" ) == 0 )
        algorithm = new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveNistP521.Default );
      else if( StringComparer.Ordinal.Compare( algorithmName, "ecdh-sha2-1.3.132.0.10" ) == 0 )
        algorithm = new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveSecp256k1.Default );

      // Null here means the name matched no branch, for example "curve25519-sha256".
      return algorithm;
    }
  }
}
