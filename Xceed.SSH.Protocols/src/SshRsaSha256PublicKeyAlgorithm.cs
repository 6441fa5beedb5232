/*
 * Specializes the RSA host-key algorithm to PKCS#1 v1.5 signatures over SHA-256, named
 * rsa-sha2-256; everything not overridden here comes from SshRsaPublicKeyAlgorithm.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class SshRsaSha256PublicKeyAlgorithm : SshRsaPublicKeyAlgorithm
  {
    public override HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA256CryptoServiceProvider();
    }

    public override AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key )
    {
      var formatter = new RSAPKCS1SignatureFormatter( key );
      // The name must match CreateHashAlgorithm's SHA-256 digest, or the signer and verifier would
      // disagree.
      formatter.SetHashAlgorithm( "SHA256" );

      return formatter;
    }

    public override AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      var deformatter = new RSAPKCS1SignatureDeformatter( key );
      deformatter.SetHashAlgorithm( "SHA256" );

      return deformatter;
    }

    public override string ToString()
    {
      return "rsa-sha2-256";
    }
  }
}
