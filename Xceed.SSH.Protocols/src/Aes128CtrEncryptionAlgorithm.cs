/*
 * AES-128 in counter mode, "aes128-ctr", on CtrEncryptionAlgorithmBase with a 128-bit key and a
 * 128-bit block.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Aes128CtrEncryptionAlgorithm : CtrEncryptionAlgorithmBase
  {
    public Aes128CtrEncryptionAlgorithm()
    : base( new AesManaged(), 128, 128 ) // KeySize = 128 bits. BlockSize = 128 bits
    {
    }
    #region Object Overrides
    public override string ToString()
    {
      return "aes128-ctr";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
