using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Aes128CbcEncryptionAlgorithm : SymmetricEncryptionAlgorithm
  {
    #region Constructors
    public Aes128CbcEncryptionAlgorithm()
    {
      this.SymmetricAlgorithmInternal = new AesManaged();
      this.SymmetricAlgorithmInternal.Mode = CipherMode.CBC;
      this.SymmetricAlgorithmInternal.Padding = PaddingMode.None;
      this.SymmetricAlgorithmInternal.KeySize = 128;
      this.SymmetricAlgorithmInternal.BlockSize = 128;
      this.CipherBlockSizeInternal = ( this.SymmetricAlgorithmInternal.BlockSize / 8 );
    }
    #endregion

    #region Object Overrides
    public override string ToString()
    {
      return "aes128-cbc";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
