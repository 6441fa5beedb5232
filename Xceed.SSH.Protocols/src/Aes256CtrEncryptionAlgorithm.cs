/*
 * AES-256 in counter mode, "aes256-ctr", on CtrEncryptionAlgorithmBase with a 256-bit key and a
 * 128-bit block.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Aes256CtrEncryptionAlgorithm : CtrEncryptionAlgorithmBase
  {
    public Aes256CtrEncryptionAlgorithm()
    : base( new AesManaged(), 256, 128 ) // KeySize = 256 bits. BlockSize = 128 bits
    {
    }
    #region Object Overrides
    public override string ToString()
    {
      return "aes256-ctr";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
