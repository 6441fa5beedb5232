/*
 * Declares three hybrid key exchange variants, each passing an ML-KEM parameter set and a
 * classical curve Diffie-Hellman exchange to the MLKemHybridKeyExchange base and reporting its
 * algorithm name through ToString. Two use the Weierstrass exchange over NIST P-256 or P-384; one
 * uses a Montgomery-curve exchange over Curve25519.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class MLKem768x25519Sha256 : MLKemHybridKeyExchange
  {
    public MLKem768x25519Sha256()
      : base( new Xceed.SSH.Protocols.MLKem.MLKem768(), new MontgomeryEllipticCurveDiffieHellmanKeyExchange( EllipticCurve25519.Default ) )
    {
    }

    public override string ToString()
    {
      return "mlkem768x25519-sha256";
    }
  }

  public class MLKem768NistP256Sha256 : MLKemHybridKeyExchange
  {
    public MLKem768NistP256Sha256()
      : base( new Xceed.SSH.Protocols.MLKem.MLKem768(), new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveNistP256.Default ) )
    {
    }

    public override string ToString()
    {
      return "mlkem768nistp256-sha256";
    }
  }

  public class MLKem1024NistP384Sha384 : MLKemHybridKeyExchange
  {
    public MLKem1024NistP384Sha384()
      : base( new Xceed.SSH.Protocols.MLKem.MLKem1024(), new EllipticCurveDiffieHellmanKeyExchange( EllipticCurveNistP384.Default ) )
    {
    }

    public override string ToString()
    {
      return "mlkem1024nistp384-sha384";
    }
  }
}
