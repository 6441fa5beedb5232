/*
 * AES in CBC mode with no padding, because SSH packets are already padded to whole cipher blocks.
 * The key size comes in through the protected constructor, so the 192 and 256 bit subclasses reuse
 * this setup, and the SSH name is built from that size.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Aes128CbcEncryptionAlgorithm : SymmetricEncryptionAlgorithm
  {
    #region Constructors
    public Aes128CbcEncryptionAlgorithm()
    : this( 128 )
    {
    }

    // Aes192CbcEncryptionAlgorithm and Aes256CbcEncryptionAlgorithm differ only in key size.
    protected Aes128CbcEncryptionAlgorithm( Int32 keySize )
    {
      this.SymmetricAlgorithmInternal = new AesManaged();
      this.SymmetricAlgorithmInternal.Mode = CipherMode.CBC;
      this.SymmetricAlgorithmInternal.Padding = PaddingMode.None;
      this.SymmetricAlgorithmInternal.KeySize = keySize;
      this.SymmetricAlgorithmInternal.BlockSize = 128;
      // 16 bytes, the unit packet lengths must be a multiple of.
      this.CipherBlockSizeInternal = ( this.SymmetricAlgorithmInternal.BlockSize / 8 );
    }
    #endregion

    #region Object Overrides
    public override string ToString()
    {
      // A 192-bit key gives "aes192-cbc".
      return "aes" + this.SymmetricAlgorithmInternal.KeySize + "-cbc";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
