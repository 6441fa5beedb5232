/*
 * Implements the ssh-rsa public key algorithm with the platform RSACryptoServiceProvider. Wire
 * payloads are cast to their RSA types, and a failed cast is rethrown as
 * SSHPublicKeyAlgorithmException. Each value is re-encoded through BigInteger, and the private
 * key's CRT exponents are derived before import. Signing and verification use PKCS#1 v1.5 with
 * SHA-1.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPublicKeyAlgorithm : ISSHPublicKeyAlgorithm
  {
    /// <summary>
    /// This is virtual, but the formatter and verifier name "SHA1" separately, so a subclass that
    /// changes the hash must override those too.
    /// </summary>
    public virtual HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA1CryptoServiceProvider();
    }

    // Conversion
    public AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload )
    {
      SshRsaPublicKeyPayload sshRsaPublicKeyPayload;

      try
      {
        sshRsaPublicKeyPayload = (SshRsaPublicKeyPayload)publicKeyPayload;
      }
      catch( Exception except )
      {
        throw new SSHPublicKeyAlgorithmException( "SshRsaPublicKeyAlgorithm.CreatePublicKey() cannot convert supplied SshPublicKeyPayload object to RSA-specific payloads", except );
      }

      // Each call creates a new provider that holds only the public exponent and modulus.
      RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();
      RSAParameters rsaParameters = new RSAParameters();
      BigInteger bigInteger;

      bigInteger = new BigInteger( sshRsaPublicKeyPayload.E );
      rsaParameters.Exponent = bigInteger.getBytes( false );

      bigInteger = new BigInteger( sshRsaPublicKeyPayload.N );
      rsaParameters.Modulus = bigInteger.getBytes( false );

      rsaCryptoServiceProvider.ImportParameters( rsaParameters );

      return rsaCryptoServiceProvider;
    }

    public AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload )
    {
      SshRsaPublicKeyPayload sshRsaPublicKeyPayload;
      SshRsaPrivateKeyPayload sshRsaPrivateKeyPayload;

      try
      {
        sshRsaPublicKeyPayload = (SshRsaPublicKeyPayload)publicKeyPayload;
        sshRsaPrivateKeyPayload = (SshRsaPrivateKeyPayload)privateKeyPayload;
      }
      catch( Exception except )
      {
        throw new SSHPublicKeyAlgorithmException( "SshRsaPublicKeyAlgorithm.CreatePublicKey() cannot convert supplied SshPublicKeyPayload object to RSA-specific payloads", except );
      }

      RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();
      RSAParameters rsaParameters = new RSAParameters();

      BigInteger privateExponent;
      BigInteger primeP;
      BigInteger primeQ;
      BigInteger value;

      // Initial conversion
      privateExponent = new BigInteger( sshRsaPrivateKeyPayload.PrivateExponent );
      rsaParameters.D = privateExponent.getBytes( false );

      primeP = new BigInteger( sshRsaPrivateKeyPayload.P );
      rsaParameters.P = primeP.getBytes( false );
      // DP = d mod (p-1) and DQ = d mod (q-1) are derived here rather than read from the payload.
      // For example, p=5, q=11, e=3 and d=27 give DP = 27 mod 4 = 3 and DQ = 27 mod 10 = 7.
      value = new BigInteger( privateExponent % ( primeP - 1 ) );
      rsaParameters.DP = value.getBytes( false );

      primeQ = new BigInteger( sshRsaPrivateKeyPayload.Q );
      rsaParameters.Q = primeQ.getBytes( false );
      value = new BigInteger( privateExponent % ( primeQ - 1 ) );
      rsaParameters.DQ = value.getBytes( false );

      // InverseQ is taken as given from the payload's InverseQModP.
      value = new BigInteger( sshRsaPrivateKeyPayload.InverseQModP );
      rsaParameters.InverseQ = value.getBytes( false );

      // Everything else
      value = new BigInteger( sshRsaPublicKeyPayload.E );
      rsaParameters.Exponent = value.getBytes( false );

      value = new BigInteger( sshRsaPublicKeyPayload.N );
      rsaParameters.Modulus = value.getBytes( false );

      rsaCryptoServiceProvider.ImportParameters( rsaParameters );

      return rsaCryptoServiceProvider;
    }

    // Signature transforms (not type safe: hash type required is passed as string in the call to the formatter)
    public virtual AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key )
    {
      // The hash name set here must match the hash whose value is passed to the formatter, which
      // CreateHashAlgorithm supplies as SHA-1.
      RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter( key );
      formatter.SetHashAlgorithm( "SHA1" );
      return formatter;
    }

    public virtual AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter( key );
      deformatter.SetHashAlgorithm( "SHA1" );
      return deformatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshRsaPublicKeyPayload();
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      return new SshRsaPrivateKeyPayload();
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      // Unlike the key payloads, the signature payload is given this algorithm object.
      return new SshRsaSignaturePayload( this );
    }

    public override string ToString()
    {
      return "ssh-rsa";
    }
  }
} // namespace Xceed.SSH.Protocols
