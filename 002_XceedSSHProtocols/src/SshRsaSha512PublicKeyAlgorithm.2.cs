/*
 * Binds the RSA public-key algorithm to SHA-512: CreateHashAlgorithm supplies the digest, PKCS #1
 * v1.5 signing and verifying are set to the same hash, and ToString gives the protocol name.
 */
using System;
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
      RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter( key );
      // This name must match the hash from CreateHashAlgorithm, or signatures over that digest
      // won't verify.
      rsaFormatter.SetHashAlgorithm( "SHA512" );

      return rsaFormatter;
    }

    public override AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter( key );
      rsaDeformatter.SetHashAlgorithm( "SHA512" );

      return rsaDeformatter;
    }

    public override String ToString()
    {
      return "rsa-sha2-512";
    }
  }
}
