/*
 * Turns a block cipher into a counter-mode keystream. The constructor sets the given cipher to ECB
 * without padding, GenerateKeystream checks key and IV lengths and builds an encryptor from them,
 * and CtrEncryptionKeystream encrypts successive counter values to yield keystream bytes one at a
 * time. The base class XORs those bytes with the data, so the same path both encrypts and
 * decrypts.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public abstract class CtrEncryptionAlgorithmBase : PadSymetricEncryptionAlgorithmBase
  {
    #region fields 

    protected SymmetricAlgorithm CounterEncryptionAlgorithmInternal;

    #endregion

    #region constructors

    protected CtrEncryptionAlgorithmBase( SymmetricAlgorithm counterEncryptionAlgorithm,
      Int32 keySize, Int32 blockSize )
      : base( keySize, blockSize )
    {
      if( counterEncryptionAlgorithm == null )
        throw new ArgumentNullException( "counterEncryptionAlgorithm" );

      this.CounterEncryptionAlgorithmInternal = counterEncryptionAlgorithm;
      // ECB with no padding encrypts each counter block on its own and keeps output the same size
      // as input; chaining comes from the counter, not from the cipher.
      this.CounterEncryptionAlgorithmInternal.Mode = CipherMode.ECB;
      this.CounterEncryptionAlgorithmInternal.Padding = PaddingMode.None;
      this.CounterEncryptionAlgorithmInternal.KeySize = keySize;
      this.CounterEncryptionAlgorithmInternal.BlockSize = blockSize;
    }
    #endregion

    #region PadSymetricEncryptionAlgorithmBase members

    /// <summary>
    /// Virtual so a subclass can supply its own keystream for the same transform and IV.
    /// </summary>
    protected virtual PadKeystream CreateKeystream( ICryptoTransform transform, Byte[] iv )
    {
      return new CtrEncryptionKeystream( transform, iv );
    }

    // generates keyStream using Counter Mode (CTR)
    protected override PadKeystream GenerateKeystream( Byte[] key, Byte[] iv )
    {
      // Key length comes from the wrapper's key size in bits, e.g. 256 bits needs a 32-byte key;
      // the IV must be exactly one cipher block.
      Int32 keySize = this.SymmetricAlgorithmInternal.KeySize / 8;

      if( key.Length != keySize )
      {
        throw new ArgumentException( String.Format( "Expecting key length to be {0} bytes", keySize ) );
      }

      if( iv.Length != this.CipherBlockSize )
      {
        throw new ArgumentException( String.Format( "Expecting IV length to be {0} bytes", this.CipherBlockSize ) );
      }

      ICryptoTransform transform = CounterEncryptionAlgorithmInternal.CreateEncryptor( key, iv );
      return CreateKeystream( transform, iv );
    }

    protected override void Dispose(Boolean explicitDispose)
    {
      base.Dispose(explicitDispose);
      if( ( explicitDispose ) && ( this.CounterEncryptionAlgorithmInternal != null ) )
      {
        this.CounterEncryptionAlgorithmInternal.Clear();
        this.CounterEncryptionAlgorithmInternal.Dispose();
        this.CounterEncryptionAlgorithmInternal = null;
      }
    }

    #endregion

    #region inner classes 
    protected class CtrEncryptionKeystream : PadKeystream
    {
      #region fields
      protected ICryptoTransform m_transform;
      /// <summary>
      /// Holds the iv array passed in, not a copy, so counter increments and the clearing in
      /// Dispose change that caller's array.
      /// </summary>
      protected Byte[] m_counter;
      protected Byte[] m_currentBlockBytes;

      internal Int32 m_currentByte;
      #endregion

      #region constructors
      public CtrEncryptionKeystream( ICryptoTransform transform, Byte[] iv )
      {
        this.m_transform = transform;
        this.m_counter = iv;
        this.m_currentBlockBytes = new Byte[iv.Length];
        // Starting at the block length forces the first NextByte call to generate a block before
        // it returns any byte.
        this.m_currentByte = m_currentBlockBytes.Length;
      }
      #endregion

      #region properties
      public Byte[] IV
      {
        get { return m_counter; }
      }

      public Byte[] Block
      {
        get { return m_currentBlockBytes; }
      }
      #endregion

      #region PadKeystream members

      /// <summary>
      /// Example with a 16-byte block: from index 15 the call moves to 16, encrypts the current
      /// counter into the block, bumps the counter and returns block byte 0.
      /// </summary>
      public override Byte NextByte()
      {
        m_currentByte++;

        if( m_currentByte >= m_currentBlockBytes.Length )
        {
          // generate next block of the key stream
          this.m_transform.TransformBlock( m_counter, 0, m_counter.Length, m_currentBlockBytes, 0 );

          // increment "big-endian" integer that is represented by byte array m_counter
          CtrEncryptionKeystream.Increment( this.m_counter, 0, this.m_counter.Length );
          m_currentByte = 0;
        }

        return m_currentBlockBytes[m_currentByte];
      }



      static public void Increment( Byte[] bytes )
      {
        Increment( bytes, 0, bytes.Length );
      }

      /// <summary>
      /// Adds one to the big-endian number in the range, carrying leftward while a byte wraps to
      /// zero, e.g. 00 FF becomes 01 00; all-FF bytes wrap to all zero.
      /// </summary>
      static public void Increment( Byte[] bytes, Int32 offset, Int32 count )
      {
        for( Int32 i = offset + count - 1; i >= offset; i-- )
        {
          bytes[i]++;
          if( bytes[i] != 0 )
            break;
        }
      }

      public override void Dispose()
      {
        if( this.m_transform != null )
        {
          this.m_transform.Dispose();
          this.m_transform = null;
          // Counter and block are wiped only on the first call, since the transform is set to null
          // after it.
          Array.Clear( m_counter, 0, m_counter.Length );
          Array.Clear( m_currentBlockBytes, 0, m_currentBlockBytes.Length );
          m_currentByte = 0;
        }
      }
      #endregion
    }
    #endregion

  }
}
