/*
 * Names the key-exchange algorithms as protocol strings and groups them into four ordered arrays.
 * These are a default list, a high-security list, and two lists restricted to SHA-1 and to SHA-2
 * methods. ExtensionInformationClient is the last entry in every array, after the real algorithms,
 * and ExtensionInformationServer appears in none of them. The ecdh base-name constant is the
 * prefix shared by the four ecdh-sha2 names rather than an algorithm of its own.
 */
namespace Xceed.SSH.Core
{
  public static class SSHKeyExchangeMethods
  {
    #region Public Constants

    public const string DiffieHellmanGroup1SHA1 = "diffie-hellman-group1-sha1";
    public const string DiffieHellmanGroup14SHA1 = "diffie-hellman-group14-sha1";
    public const string DiffieHellmanGroup14SHA256 = "diffie-hellman-group14-sha256";
    public const string DiffieHellmanGroup15SHA512 = "diffie-hellman-group15-sha512";
    public const string DiffieHellmanGroup16SHA512 = "diffie-hellman-group16-sha512";
    public const string DiffieHellmanGroupExchangeSHA1 = "diffie-hellman-group-exchange-sha1";
    public const string DiffieHellmanGroupExchangeSHA256 = "diffie-hellman-group-exchange-sha256";
    public const string ExtensionInformationClient = "ext-info-c";
    public const string ExtensionInformationServer = "ext-info-s";

    // -draft-ietf-curdle-ssh-ecc-06
    public const string EllipticCurveDiffieHellmanKeyExchangeBaseName = "ecdh-sha2-";
    public const string EllipticCurveDiffieHellmanKeyExchangeNistP256 = "ecdh-sha2-nistp256";
    public const string EllipticCurveDiffieHellmanKeyExchangeNistP384 = "ecdh-sha2-nistp384";
    public const string EllipticCurveDiffieHellmanKeyExchangeNistP521 = "ecdh-sha2-nistp521";
    /// <summary>
    /// This name carries a dotted object identifier after the ecdh-sha2- prefix instead of a short
    /// curve name such as nistp256.
    /// </summary>
    public const string EllipticCurveDiffieHellmanKeyExchangeSecP256K1 = "ecdh-sha2-1.3.132.0.10";

    // RFC 8731 and draft-ietf-curdle-ssh-curves-11
    public const string DiffieHellmanCurve25519 = "curve25519-sha256"; // RFC 8731 - implemented as 'X25519'
    public const string DiffieHellmanCurve448 = "curve448-sha512"; // draft-ietf-curdle-ssh-curves-11 - implemented as 'X448'

    // draft-ietf-curdle-ssh-pq-ke.txt
    public const string MLKem768NistP256Sha256 = "mlkem768nistp256-sha256";
    public const string MLKem1024NistP384Sha384 = "mlkem1024nistp384-sha384";
    public const string MLKem768X25519Sha256 = "mlkem768x25519-sha256";

    #endregion

    #region Public Fields

    /// <summary>
    /// The default order puts the four ecdh-sha2 names first, then the curve and ML-KEM hybrid
    /// methods, then the fixed and negotiated Diffie-Hellman groups. diffie-hellman-group1-sha1 is
    /// the last real algorithm in the list.
    /// </summary>
    public static readonly string[] DefaultKeyExchangeMethods = new string[]
        {
            EllipticCurveDiffieHellmanKeyExchangeSecP256K1,
            EllipticCurveDiffieHellmanKeyExchangeNistP256,
            EllipticCurveDiffieHellmanKeyExchangeNistP384,
            EllipticCurveDiffieHellmanKeyExchangeNistP521,
            DiffieHellmanCurve25519,
            DiffieHellmanCurve448,
            MLKem768X25519Sha256,
            MLKem768NistP256Sha256,
            MLKem1024NistP384Sha384,
            DiffieHellmanGroup14SHA256,
            DiffieHellmanGroup15SHA512,
            DiffieHellmanGroup16SHA512,
            DiffieHellmanGroupExchangeSHA256,
            DiffieHellmanGroup14SHA1,
            DiffieHellmanGroupExchangeSHA1,
            DiffieHellmanGroup1SHA1, // not recommended, but works.
            ExtensionInformationClient,
        };
    #endregion

    /// <summary>
    /// The high-security order leads with the ML-KEM hybrids. Compared with the default list it
    /// drops only group1-sha1 and keeps the other SHA-1 methods.
    /// </summary>
    public static readonly string[] HighSecurityKeyExchangeMethods = new string[]
    {
            // Key exchange
            MLKem1024NistP384Sha384,
            MLKem768X25519Sha256,
            MLKem768NistP256Sha256,
            DiffieHellmanCurve25519,
            DiffieHellmanCurve448,
            EllipticCurveDiffieHellmanKeyExchangeSecP256K1,
            EllipticCurveDiffieHellmanKeyExchangeNistP256,
            EllipticCurveDiffieHellmanKeyExchangeNistP384,
            EllipticCurveDiffieHellmanKeyExchangeNistP521,
            DiffieHellmanGroupExchangeSHA256,
            DiffieHellmanGroupExchangeSHA1,
            DiffieHellmanGroup16SHA512,
            DiffieHellmanGroup15SHA512,
            DiffieHellmanGroup14SHA256,
            DiffieHellmanGroup14SHA1,
            ExtensionInformationClient
    };

    /// <summary>
    /// Holds the three SHA-1 based exchanges plus ext-info-c.
    /// </summary>
    public static readonly string[] SHA1KeyExchangeMethods = new string[]
    {
            // SHA-1 
            DiffieHellmanGroupExchangeSHA1,
            DiffieHellmanGroup1SHA1,
            DiffieHellmanGroup14SHA1,
            ExtensionInformationClient
    };

    /// <summary>
    /// Holds the SHA-2 family methods except mlkem1024nistp384-sha384, plus ext-info-c, and none of
    /// the SHA-1 methods.
    /// </summary>
    public static readonly string[] SHA2KeyExchangeMethods = new string[]
    {
            // SHA-2 
            MLKem768X25519Sha256,
            MLKem768NistP256Sha256,
            DiffieHellmanCurve25519,
            DiffieHellmanCurve448,
            EllipticCurveDiffieHellmanKeyExchangeSecP256K1,
            EllipticCurveDiffieHellmanKeyExchangeNistP256,
            EllipticCurveDiffieHellmanKeyExchangeNistP384,
            EllipticCurveDiffieHellmanKeyExchangeNistP521,
            DiffieHellmanGroupExchangeSHA256,
            DiffieHellmanGroup16SHA512,
            DiffieHellmanGroup15SHA512,
            DiffieHellmanGroup14SHA256,
            ExtensionInformationClient
    };
  }
}
