/*
 * Names host and user key algorithms as protocol strings and offers two ordered arrays. The
 * default list contains every full name, and a second list holds the high-security choices. The
 * two base-name constants are prefixes for the ECDSA and EdDSA families rather than algorithm
 * names, and neither array contains them.
 */
namespace Xceed.SSH.Core
{
  public static class SSHPublicKeyMethods
  {
    #region Public Constants

    // -draft-ietf-curdle-ssh-ecc-06
    public const string SshDssPublicKeyAlgorithm = "ssh-dss";
    public const string SshRsaPublicKeyAlgorithm = "ssh-rsa";
    /// <summary>
    /// rsa-sha2-256 and rsa-sha2-512 use the same RSA keys as ssh-rsa with a different signature
    /// hash, so the three sit side by side in the default list.
    /// </summary>
    public const string SshRsaSha256PublicKeyAlgorithm = "rsa-sha2-256"; // RFC 8332  
    public const string SshRsaSha512PublicKeyAlgorithm = "rsa-sha2-512"; // RFC 8332
    public const string SshEcDsaPublicKeyAlgorithmBaseName = "ecdsa-sha2-";
    public const string SshEcDsaNistP256PublicKeyAlgorithm = "ecdsa-sha2-nistp256";
    public const string SshEcDsaNistP384PublicKeyAlgorithm = "ecdsa-sha2-nistp384";
    public const string SshEcDsaNistP521PublicKeyAlgorithm = "ecdsa-sha2-nistp521";
    public const string SshEcDsaSecP256K1PublicKeyAlgorithm = "ecdsa-sha2-1.3.132.0.10";

    // RFC 8709 and draft-ietf-curdle-ssh-curves-11
    public const string SshEdDsaPublicKeyAlgorithmBaseName = "ssh-";
    public const string SshEdDsa25519PublicKeyAlgorithm = "ssh-ed25519"; // RFC 8709
    public const string SshEdDsa448PublicKeyAlgorithm = "ssh-ed448"; // draft-ietf-curdle-ssh-curves-11
    #endregion

    #region Public Fields

    /// <summary>
    /// The default order is the ECDSA names, then RSA with SHA-256 ahead of SHA-512 and plain
    /// ssh-rsa, then ssh-dss, with the EdDSA names last.
    /// </summary>
    public static readonly string[] DefaultPublicKeyAlgorithms = new string[]
            {
                SshEcDsaSecP256K1PublicKeyAlgorithm,
                SshEcDsaNistP256PublicKeyAlgorithm,
                SshEcDsaNistP384PublicKeyAlgorithm,
                SshEcDsaNistP521PublicKeyAlgorithm,
                SshRsaSha256PublicKeyAlgorithm,
                SshRsaSha512PublicKeyAlgorithm,
                SshRsaPublicKeyAlgorithm,
                SshDssPublicKeyAlgorithm,
                SshEdDsa25519PublicKeyAlgorithm,
                SshEdDsa448PublicKeyAlgorithm
            };
    #endregion

    /// <summary>
    /// This list keeps ECDSA first but reverses the RSA order to SHA-512 before SHA-256. It drops
    /// ssh-rsa and ssh-dss.
    /// </summary>
    public static readonly string[] HighSecurityPublicKeyAlgorithms = new string[]
    {
            // Key algorithms
            SshEcDsaSecP256K1PublicKeyAlgorithm,
            SshEcDsaNistP256PublicKeyAlgorithm,
            SshEcDsaNistP384PublicKeyAlgorithm,
            SshEcDsaNistP521PublicKeyAlgorithm,
            SshRsaSha512PublicKeyAlgorithm,
            SshRsaSha256PublicKeyAlgorithm,
            SshEdDsa25519PublicKeyAlgorithm,
            SshEdDsa448PublicKeyAlgorithm
    };
  }
}
