/*
 * Configures the platform Triple DES as the SSH 3des-cbc cipher, with a 192-bit key, 64-bit
 * blocks, CBC mode and no padding.
 */
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class TripleDesCbcEncryptionAlgorithm : SymmetricEncryptionAlgorithm
  {
    #region Constructors
    public TripleDesCbcEncryptionAlgorithm()
    {
      this.SymmetricAlgorithmInternal = new TripleDESCryptoServiceProvider();
      this.SymmetricAlgorithmInternal.Mode = CipherMode.CBC;
      // With no padding, the data given to the final transform must be whole 8-byte blocks.
      this.SymmetricAlgorithmInternal.Padding = PaddingMode.None;
      this.SymmetricAlgorithmInternal.KeySize = 192;
      this.SymmetricAlgorithmInternal.BlockSize = 64;
      this.SymmetricAlgorithmInternal.FeedbackSize = 64;
      // 64 bits / 8 gives a cipher block size of 8 bytes.
      this.CipherBlockSizeInternal = ( this.SymmetricAlgorithmInternal.BlockSize / 8 );
    }
    #endregion

    #region Object Overrides
    public override string ToString()
    {
      return "3des-cbc";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
