/*
 * Passes data through SSH encryption untouched when no cipher is in use. The object is its own
 * SymmetricAlgorithm, encryptor, decryptor and ICryptoTransform, so key, IV and transform changes
 * have no effect. It still reports 8-byte blocks so that block-size logic keeps working.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class NoEncryptionAlgorithm : SymmetricAlgorithm, ISSHEncryptionAlgorithm, ICryptoTransform
  {
    #region IDisposable Members
    void IDisposable.Dispose()
    {
      // Do nothing
    }

    #endregion

    #region ISSHEncryptionAlgorithm Members
    public SymmetricAlgorithm EncryptionAlgorithm
    {
      get
      {
        return this;
      }
    }

    public ICryptoTransform CurrentTransform
    {
      get
      {
        return this;
      }

      // The value is discarded, so CurrentTransform always reads back as this object.
      set
      {
        // Do nothing
      }
    }

    public int CipherBlockSize
    {
      get
      {
        // 8 bytes is reported as the cipher block size, matching InputBlockSize and
        // OutputBlockSize below.
        return 8;
      }
    }

    public int IVSize
    {
      get
      {
        return this.KeySize;
      }
    }

    #endregion

    #region SymmetricAlgorithm Members
    /// <summary>
    /// Key and IV are ignored, and both directions use the same pass-through object.
    /// </summary>
    public override ICryptoTransform CreateDecryptor( byte[] rgbKey, byte[] rgbIV )
    {
      return this;
    }

    public override ICryptoTransform CreateEncryptor( byte[] rgbKey, byte[] rgbIV )
    {
      return this;
    }

    public override void GenerateIV()
    {
      // Do nothing
    }

    public override void GenerateKey()
    {
      // Do nothing
    }
    #endregion

    #region ICryptoTransform Members
    public bool CanReuseTransform
    {
      get
      {
        // Reusable because no state is kept between calls.
        return true;
      }
    }

    public bool CanTransformMultipleBlocks
    {
      get
      {
        return true;
      }
    }

    public int InputBlockSize
    {
      get
      {
        return 8;
      }
    }

    public int OutputBlockSize
    {
      get
      {
        return 8;
      }
    }


    public int TransformBlock( byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset )
    {
      return inputCount;
    }

    public byte[] TransformFinalBlock( byte[] inputBuffer, int inputOffset, int inputCount )
    {
      return inputBuffer;
    }
    #endregion
  }
} // namespace Xceed.SSH.Protocols
