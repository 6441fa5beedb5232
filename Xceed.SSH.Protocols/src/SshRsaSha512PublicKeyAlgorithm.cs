/*
 * Specializes the RSA host-key algorithm to PKCS#1 v1.5 signatures over SHA-512, named
 * rsa-sha2-512; all other behaviour comes from SshRsaPublicKeyAlgorithm.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class SshRsaSha512PublicKeyAlgorithm : SshRsaPublicKeyAlgorithm
  {
    public override HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA512CryptoServiceProvider();
    }

    public override AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key )
    {
      var formatter = new RSAPKCS1SignatureFormatter( key );
      // The name must match CreateHashAlgorithm's SHA-512 digest, or the signer and verifier would
      // disagree.
      formatter.SetHashAlgorithm( "SHA512" );

      return formatter;
    }

    public override AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      var deformatter = new RSAPKCS1SignatureDeformatter( key );
      deformatter.SetHashAlgorithm( "SHA512" );

      return deformatter;
    }

    public override string ToString()
    {
      return "rsa-sha2-512";
    }
  }
}
