/*
 * The encryption algorithm wraps GcmManaged, a SymmetricAlgorithm that only hands out
 * GcmCryptoTransform objects for a given key and IV, and cannot make keys or IVs itself. Each
 * packet needs the calls in order: BeginAuthenticatedTransform with the associated data, then
 * TransformBlock or TransformFinalBlock over the payload, then EndAuthenticatedTransform to write
 * the tag. Begin also advances the transform's nonce counter, so one transform serves a whole
 * stream of packets in a single direction.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Xceed.SSH.Protocols
{
  // AES-GCM (RFC 5647) on BouncyCastle's GCM mode. The nonce is the first 12 bytes of the derived
  // IV, whose last 8 bytes count the packets; the packet length is the associated data, and the
  // MAC is GCM's 16-byte tag, under the data integrity algorithm of the same name.
  public class Aes128GcmEncryptionAlgorithm : SymmetricEncryptionAlgorithm, IDataIntegrityAlgorithmOverride
  {
    /// <summary>
    /// The SSH name, returned both by ToString and as the data integrity override.
    /// </summary>
    private string m_algorithmName;

    public Aes128GcmEncryptionAlgorithm( string algorithmName )
    : this( algorithmName, 128 )
    {
    }

    protected Aes128GcmEncryptionAlgorithm( string algorithmName, Int32 keySize )
    {
      m_algorithmName = algorithmName;
      // A 128-bit block, so CipherBlockSizeInternal is 16.
      this.SymmetricAlgorithmInternal = new GcmManaged( keySize );
      this.CipherBlockSizeInternal = ( this.SymmetricAlgorithmInternal.BlockSize / 8 );
    }

    public string DataIntegrityAlgorithmOverride
    {
      get { return m_algorithmName; }
    }

    public override string ToString()
    {
      return m_algorithmName;
    }

    protected class GcmManaged : SymmetricAlgorithm
    {
      public GcmManaged( Int32 keySize )
      {
        // Sets the backing fields directly rather than the KeySize and BlockSize properties.
        this.KeySizeValue = keySize;
        this.BlockSizeValue = 128;
      }

      public override ICryptoTransform CreateEncryptor( Byte[] rgbKey, Byte[] rgbIV )
      {
        return new GcmCryptoTransform( rgbKey, rgbIV, true );
      }

      public override ICryptoTransform CreateDecryptor( Byte[] rgbKey, Byte[] rgbIV )
      {
        return new GcmCryptoTransform( rgbKey, rgbIV, false );
      }

      /// <summary>
      /// The key and IV must always come from the caller, so generating either one throws.
      /// </summary>
      public override void GenerateIV()
      {
        throw new NotSupportedException( "GenerateIV(): Unsupported call." );
      }

      public override void GenerateKey()
      {
        throw new NotSupportedException( "GenerateKey(): Unsupported call." );
      }
    }

    protected class GcmCryptoTransform : ICryptoTransform, IAuthenticatedEncryptionAssociatedDataAlgorithm
    {
      private KeyParameter m_key;
      /// <summary>
      /// Only the IV's first 12 bytes are copied; a shorter IV makes the copy throw
      /// ArgumentException.
      /// </summary>
      private Byte[] m_nonce = new Byte[ 12 ];
      private bool m_encrypt;
      // Yields the ciphertext and the tag over it.
      private GcmBlockCipher m_cipher = new GcmBlockCipher( new AesEngine() );
      // Decrypting: the same keystream turns the ciphertext into the plaintext.
      private GcmBlockCipher m_keystream = new GcmBlockCipher( new AesEngine() );

      public GcmCryptoTransform( Byte[] key, Byte[] iv, bool encrypt )
      {
        m_key = new KeyParameter( key );
        Buffer.BlockCopy( iv, 0, m_nonce, 0, m_nonce.Length );
        m_encrypt = encrypt;
      }

      public Int32 AuthenticationTagSize
      {
        get { return 16; }
      }

      public void BeginAuthenticatedTransform( Byte[] associatedData, Int32 offset, Int32 count )
      {
        // Clone gives the cipher its own copy of this packet's nonce before the increment below
        // changes m_nonce.
        AeadParameters parameters = new AeadParameters( m_key, 128, ( Byte[] )m_nonce.Clone() );
        // Both directions run m_cipher as an encryptor; when decrypting it is fed the recovered
        // plaintext, so it produces the same ciphertext, and the same tag, the sender did.
        m_cipher.Init( true, parameters );
        // The associated data must go in before any payload bytes.
        m_cipher.ProcessAadBytes( associatedData, offset, count );
        if( !m_encrypt )
          m_keystream.Init( true, parameters );

        // The invocation counter, the nonce's last 8 bytes as a big-endian number.
        for( Int32 i = m_nonce.Length - 1; i >= 4 && ++m_nonce[ i ] == 0; i-- )
        {
        }
      }

      public void EndAuthenticatedTransform( Byte[] authenticationTag, Int32 offset, Int32 count )
      {
        // Writes the 16-byte tag GCM computed at offset, in both directions; this method compares
        // nothing, and count is not used.
        m_cipher.DoFinal( authenticationTag, offset );
      }

      public Boolean CanReuseTransform
      {
        // The nonce moves on with every packet.
        get { return false; }
      }

      public Boolean CanTransformMultipleBlocks
      {
        get { return true; }
      }

      public Int32 InputBlockSize
      {
        get { return 16; }
      }

      public Int32 OutputBlockSize
      {
        get { return 16; }
      }

      /// <summary>
      /// Encrypting returns the count ProcessBytes reports. Decrypting XORs the ciphertext with
      /// m_keystream's matching keystream to get the plaintext, then re-encrypts that plaintext
      /// into a scratch buffer only so m_cipher's tag covers the ciphertext.
      /// </summary>
      public Int32 TransformBlock( Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount, Byte[] outputBuffer, Int32 outputOffset )
      {
        if( m_encrypt )
          return m_cipher.ProcessBytes( inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset );

        m_keystream.ProcessBytes( inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset );
        m_cipher.ProcessBytes( outputBuffer, outputOffset, inputCount, new Byte[ inputCount ], 0 );
        return inputCount;
      }

      /// <summary>
      /// Goes through TransformBlock without finishing GCM; the tag comes only from
      /// EndAuthenticatedTransform.
      /// </summary>
      public Byte[] TransformFinalBlock( Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount )
      {
        Byte[] output = new Byte[ inputCount ];
        this.TransformBlock( inputBuffer, inputOffset, inputCount, output, 0 );
        return output;
      }

      /// <summary>
      /// Nothing to release.
      /// </summary>
      public void Dispose()
      {
      }
    }
  }
} // namespace Xceed.SSH.Protocols
