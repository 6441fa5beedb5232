/*
 * Abstract base for SSH symmetric ciphers. Subclasses fill in the .NET SymmetricAlgorithm, the
 * active ICryptoTransform and the cipher block size, and this class exposes them and tears them
 * down. Dispose and the finalizer both run Dispose(bool), which disposes the transform, clears the
 * algorithm and sets both references to null.
 */
using System;
using Xceed.SSH.Core;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public abstract class SymmetricEncryptionAlgorithm :
    ISSHEncryptionAlgorithm
  {

    protected SymmetricAlgorithm SymmetricAlgorithmInternal;
    protected ICryptoTransform TransformInternal;
    protected int CipherBlockSizeInternal;

    ~SymmetricEncryptionAlgorithm()
    {
      Dispose( false );
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    #endregion

    /// <summary>
    /// The transform is disposed only while an algorithm is set; otherwise both fields are just set
    /// to null.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( SymmetricAlgorithmInternal != null )
      {
        if( TransformInternal != null )
          TransformInternal.Dispose();

        SymmetricAlgorithmInternal.Clear();
      }

      TransformInternal = null;
      SymmetricAlgorithmInternal = null;
    }

    #region ISSHEncryptionAlgorithm Members

    public SymmetricAlgorithm EncryptionAlgorithm
    {
      get
      {
        return ( SymmetricAlgorithmInternal );
      }
    }

    public ICryptoTransform CurrentTransform
    {
      get
      {
        return ( TransformInternal );
      }
      set
      {
        // Replacing the transform does not dispose the old one; Dispose handles only the transform
        // current at that moment.
        TransformInternal = value;
      }
    }

    public int CipherBlockSize
    {
      get
      {
        return ( CipherBlockSizeInternal );
      }
    }

    public int IVSize
    {
      get
      {
        // SymmetricAlgorithm.BlockSize is in bits, e.g. 128 for AES; it can be read only until
        // Dispose clears the algorithm.
        return ( SymmetricAlgorithmInternal.BlockSize );
      }
    }

    #endregion

  }
}
