/*
 * Gives keystream ciphers the shape of a .NET SymmetricAlgorithm. The constructor builds a
 * PadSymetricManaged wrapper with the key and block sizes, and its CreateEncryptor asks the
 * parent's GenerateKeystream for a PadKeystream and wraps it in a PadCryptoTransform. That
 * transform XORs each input byte with the next keystream byte, so encryption and decryption are
 * the same operation and any byte count can be processed. A subclass supplies only
 * GenerateKeystream.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public abstract class PadSymetricEncryptionAlgorithmBase : SymmetricEncryptionAlgorithm
  {
    #region constructors

    protected PadSymetricEncryptionAlgorithmBase( Int32 keySize, Int32 blockSize )
    {
      this.SymmetricAlgorithmInternal = this.CreatePadSymmetricAlgorithm( this, keySize, blockSize );
      // Block size is kept in bytes, e.g. 128 bits gives 16.
      this.CipherBlockSizeInternal = this.SymmetricAlgorithmInternal.BlockSize / 8;
    }

    #endregion

    #region PadSymetricEncryptionAlgorithmBase members

    protected virtual SymmetricAlgorithm CreatePadSymmetricAlgorithm( PadSymetricEncryptionAlgorithmBase parent, Int32 keySize, Int32 blockSize )
    {
      return new PadSymetricManaged( parent, keySize, blockSize );
    }

    protected abstract PadKeystream GenerateKeystream( Byte[] key, Byte[] iv );
    #endregion

    #region inner classes members

    protected abstract class PadKeystream : IDisposable
    {
      #region constructors

      protected PadKeystream()
      {
      }

      #endregion

      #region public members

      public abstract Byte NextByte();

      public abstract void Dispose();

      #endregion
    }

    protected class PadSymetricManaged : SymmetricAlgorithm
    {
      #region fields
      protected PadSymetricEncryptionAlgorithmBase ParentInternal;
      #endregion

      #region constructors

      public PadSymetricManaged( PadSymetricEncryptionAlgorithmBase parent, Int32 keySize, Int32 blockSize )
      {
        this.ParentInternal = parent;
        this.KeySizeValue = keySize;
        this.BlockSizeValue = blockSize;
      }

      #endregion

      #region SymmetricAlgorithm Member
      public override ICryptoTransform CreateDecryptor( Byte[] rgbKey, Byte[] rgbIV )
      {
        // encryptor and decryptor are the same
        return this.CreateEncryptor( rgbKey, rgbIV );
      }

      /// <summary>
      /// Each call asks the parent for a new keystream, so every transform starts at the beginning
      /// of the keystream for that key and IV.
      /// </summary>
      public override ICryptoTransform CreateEncryptor( Byte[] rgbKey, Byte[] rgbIV )
      {
        return new PadCryptoTransform( this.ParentInternal.GenerateKeystream( rgbKey, rgbIV ), this.BlockSize / 8 );
      }

      public override void GenerateIV()
      {
        throw new NotSupportedException( "GenerateIV(): Unsupported call." );
      }

      public override void GenerateKey()
      {
        throw new NotSupportedException( "GenerateKey(): Unsupported call." );
      }
      #endregion
    }

    protected class PadCryptoTransform : ICryptoTransform
    {
      #region fields
      protected PadKeystream KeystreamInternal;
      #endregion

      #region constructors
      public PadCryptoTransform( PadKeystream keyStream, Int32 blockSizeInBytes )
      {
        this.InputBlockSize = blockSizeInBytes;
        this.KeystreamInternal = keyStream;
      }
      #endregion

      #region ICryptoTransform Members

      public Boolean CanReuseTransform
      {
        get
        {
          // Not reusable because the keystream position advances with every byte and is never
          // reset after a final block.
          return false;
        }
      }

      public Boolean CanTransformMultipleBlocks
      {
        get
        {
          return true;
        }
      }

      public Int32 InputBlockSize
      {
        get;
        private set;
      }
      public Int32 OutputBlockSize
      {
        get
        {
          return this.InputBlockSize;
        }
      }

      public virtual Int32 TransformBlock( Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount, Byte[] outputBuffer, Int32 outputOffset )
      {
        for( Int32 i = 0; i < inputCount; i++ )
        {
          // The keystream advances one byte per input byte, so inputCount need not be a multiple
          // of InputBlockSize, but data must be passed in stream order.
          outputBuffer[outputOffset + i] = ( Byte )( inputBuffer[inputOffset + i] ^ this.KeystreamInternal.NextByte() );
        }
        return inputCount;
      }

      public virtual Byte[] TransformFinalBlock( Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount )
      {
        // An inputCount of zero yields an empty array without touching the keystream.
        Byte[] output = new Byte[inputCount];
        this.TransformBlock( inputBuffer, inputOffset, inputCount, output, 0 );
        return output;
      }
      #endregion

      #region IDisposable Members

      public void Dispose()
      {
        // Disposing the transform also disposes the keystream it owns; a second call does nothing.
        if( this.KeystreamInternal != null )
        {
          this.KeystreamInternal.Dispose();
          this.KeystreamInternal = null;
        }
      }
      #endregion
    }

    #endregion

  }
}
