/*
 * Adapts an EdDSAAlgorithm to the SSH public-key algorithm interface. The hash algorithm it hands
 * out only collects the data to be signed. The signature formatter and deformatter pass that raw
 * data to XceedEdDsaCryptoServiceProvider, which calls EdDSA Sign or Verify with its stored keys.
 * Key providers are built from raw key bytes or from EdDSA key payloads, and ToString forms the
 * protocol name from the algorithm's Name.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEdDsaPublicKeyAlgorithm : ISSHPublicKeyAlgorithm, ISSHAlgorithm
  {
    /// <summary>
    /// Shared by every key provider and payload this instance creates.
    /// </summary>
    private EdDSAAlgorithm m_edDSAAlgorithm;

    public SshEdDsaPublicKeyAlgorithm( EdDSAAlgorithm edAlgorithm )
    {
      if( edAlgorithm == null )
        throw new ArgumentNullException( "edAlgorithm" );

      m_edDSAAlgorithm = edAlgorithm;
    }

    public EdDSAAlgorithm EdDSAAlgorithm
    {
      get { return m_edDSAAlgorithm; }
    }

    public HashAlgorithm CreateHashAlgorithm()
    {
      // Returns a collector rather than a digest: its result is the full input, which EdDSA then
      // hashes itself.
      return new SshEdDsaHashAlgorithm();
    }

    public AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload )
    {
      // Throws InvalidCastException for payloads of other key types.
      var ed25519PublicKeyPayload = (SshEdDsaPublicKeyPayload)publicKeyPayload;
      byte[] key = ed25519PublicKeyPayload.Key;

      return CreatePublicKey( key );
    }

    public AsymmetricAlgorithm CreatePublicKey( byte[] key )
    {
      // This provider holds only a public key, so verifying works but CreateSignature throws.
      var cryptoServiceProvider = new XceedEdDsaCryptoServiceProvider( this );
      cryptoServiceProvider.ImportParameters( m_edDSAAlgorithm, key );

      return cryptoServiceProvider;
    }

    public AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload )
    {
      var ed25519PublicKeyPayload = (SshEdDsaPublicKeyPayload)publicKeyPayload;
      var ed25519PrivateKeyPayload = (SshEdDsaPrivateKeyPayload)privateKeyPayload;

      byte[] publicKey = ed25519PublicKeyPayload.Key;
      byte[] privateKey = ed25519PrivateKeyPayload.Key;

      return CreatePrivateKey( publicKey, privateKey );
    }

    public AsymmetricAlgorithm CreatePrivateKey( byte[] publicKey, byte[] privateKey )
    {
      var cryptoServiceProvider = new XceedEdDsaCryptoServiceProvider( this );
      // The provider keeps both keys because EdDSA Sign takes the public key as well.
      cryptoServiceProvider.ImportParameters( m_edDSAAlgorithm, publicKey, privateKey );

      return cryptoServiceProvider;
    }

    public AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key )
    {
      // Works only with keys from XceedEdDsaCryptoServiceProvider, since the formatter casts to
      // it; the SHA512 name has no effect because SetHashAlgorithm is empty.
      var formatter = new XceedEdDsaSignatureFormatter( key );
      formatter.SetHashAlgorithm( "SHA512" );
      return formatter;
    }

    public AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      var formatter = new XceedEdDsaSignatureDeformatter( key );
      formatter.SetHashAlgorithm( "SHA512" );
      return formatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshEdDsaPublicKeyPayload( m_edDSAAlgorithm );
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      // Private-key payloads cannot be built through this class; the call always throws
      // NotSupportedException.
      throw new NotSupportedException();
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      return new SshEdDsaSignaturePayload(m_edDSAAlgorithm);
    }

    public override string ToString()
    {
      // E.g. a Name of ed25519 gives ssh-ed25519.
      return "ssh-" + m_edDSAAlgorithm.Name;
    }

    // Collects the raw data; the EdDSA algorithm does its own hashing when signing or verifying
    protected class SshEdDsaHashAlgorithm : HashAlgorithm
    {
      /// <summary>
      /// Grows with every chunk written until Initialize empties it; HashFinal returns a copy of
      /// all bytes written so far.
      /// </summary>
      private MemoryStream m_dataStream;
      public SshEdDsaHashAlgorithm()
      {
        m_dataStream = new MemoryStream();
      }

      protected override void Dispose( bool disposing )
      {
        if( m_dataStream != null )
          m_dataStream.Close();

        m_dataStream = null;

        base.Dispose( disposing );
      }

      public override void Initialize()
      {
        m_dataStream.SetLength( 0 );
      }

      public override bool CanTransformMultipleBlocks
      {
        get { return true; }
      }

      protected override void HashCore( byte[] array, int offset, int count )
      {
        this.m_dataStream.Write( array, offset, count );
      }

      protected override byte[] HashFinal()
      {
        // Return all the data as is
        return this.m_dataStream.ToArray();
      }
    }

    public class XceedEdDsaCryptoServiceProvider : AsymmetricAlgorithm
    {
      protected SshEdDsaPublicKeyAlgorithm SshEdDsaPublicKeyAlgorithmInternal;

      /// <summary>
      /// Allows 32 and 57 only (32 to 57 in steps of 25), counted in bytes, since KeySizeValue is
      /// set from PublicKeyNumberOfBytes.
      /// </summary>
      private static readonly KeySizes[] m_legalKeySizes =
          new KeySizes[]
          {
          new KeySizes(32, 57, 25),
          };

      private byte[] m_publicKey;
      private byte[] m_privateKey;
      private EdDSAAlgorithm m_edDSAAlgorithm;

      public XceedEdDsaCryptoServiceProvider( SshEdDsaPublicKeyAlgorithm sshEdDsaPublicKeyAlgorithm )
      {
        SshEdDsaPublicKeyAlgorithmInternal = sshEdDsaPublicKeyAlgorithm;
        LegalKeySizesValue = m_legalKeySizes;
      }

      protected override void Dispose( bool disposing )
      {
        // Drops the provider's reference to the private key, so it can no longer sign.
        this.m_privateKey = null;

        base.Dispose( disposing );
      }

      public override string KeyExchangeAlgorithm
      {
        get { return null; }
      }

      public override string SignatureAlgorithm
      {
        // m_edDSAAlgorithm is set only in ImportParameters, so that must be called first.
        get { return m_edDSAAlgorithm.Name; }
      }

      public void ImportParameters( EdDSAAlgorithm edDSAAlgorithm, byte[] key )
      {
        ImportParameters( edDSAAlgorithm, key, null );
      }

      /// <summary>
      /// Stores the arrays as given, without copying them. privateKey may be null for a verify-only
      /// key, but the algorithm and publicKey are required.
      /// </summary>
      public void ImportParameters( EdDSAAlgorithm edDSAAlgorithm, byte[] publicKey, byte[] privateKey )
      {
        if( edDSAAlgorithm == null )
          throw new ArgumentNullException( "edDSAAlgorithm" );

        if( publicKey == null )
          throw new ArgumentNullException( "publicKey" );

        m_edDSAAlgorithm = edDSAAlgorithm;
        KeySizeValue = edDSAAlgorithm.PublicKeyNumberOfBytes;
        m_publicKey = publicKey;
        m_privateKey = privateKey;
      }

      public byte[] CreateSignature( byte[] hash )
      {
        if( m_privateKey == null )
          throw new InvalidOperationException( "CreateSignature() called without a private key" );

        // hash is the raw data collected by SshEdDsaHashAlgorithm, not a digest.
        return this.m_edDSAAlgorithm.Sign( this.m_privateKey, this.m_publicKey, hash );
      }

      public bool VerifySignature( byte[] hash, byte[] signatureBlob )
      {
        return this.m_edDSAAlgorithm.Verify( this.m_publicKey, hash, signatureBlob );
      }

      public override void FromXmlString( string xmlString )
      {
        throw new NotSupportedException();
      }

      public override string ToXmlString( bool includePrivateParameters )
      {
        throw new NotSupportedException();
      }
    }

    protected class XceedEdDsaSignatureDeformatter : AsymmetricSignatureDeformatter
    {
      private XceedEdDsaCryptoServiceProvider m_key;

      public XceedEdDsaSignatureDeformatter( AsymmetricAlgorithm key )
      {
        SetKey( key );
      }

      public override void SetKey( AsymmetricAlgorithm key )
      {
        // Throws InvalidCastException for keys not created as XceedEdDsaCryptoServiceProvider.
        m_key = (XceedEdDsaCryptoServiceProvider)key;
      }

      public override void SetHashAlgorithm( string strName )
      {
        // The hashing is done by the EdDSA algorithm itself
      }

      public override bool VerifySignature( byte[] rgbHash, byte[] rgbSignature )
      {
        return this.m_key.VerifySignature( rgbHash, rgbSignature );
      }
    }

    protected class XceedEdDsaSignatureFormatter : AsymmetricSignatureFormatter
    {
      private XceedEdDsaCryptoServiceProvider m_key;

      public XceedEdDsaSignatureFormatter( AsymmetricAlgorithm key )
      {
        SetKey( key );
      }

      public override void SetKey( AsymmetricAlgorithm key )
      {
        // Same cast rule as the deformatter: only XceedEdDsaCryptoServiceProvider keys are
        // accepted.
        m_key = (XceedEdDsaCryptoServiceProvider)key;
      }

      public override void SetHashAlgorithm( string strName )
      {
        // The hashing is done by the EdDSA algorithm itself
      }

      public override byte[] CreateSignature( byte[] rgbHash )
      {
        // rgbHash is the collected message; signing needs a provider that was given a private key.
        return m_key.CreateSignature( rgbHash );
      }
    }
  }
}
