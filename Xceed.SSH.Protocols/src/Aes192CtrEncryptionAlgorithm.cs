/*
 * AES-192 in counter mode, "aes192-ctr", on CtrEncryptionAlgorithmBase with a 192-bit key and a
 * 128-bit block.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Aes192CtrEncryptionAlgorithm : CtrEncryptionAlgorithmBase
  {
    public Aes192CtrEncryptionAlgorithm()
    : base( new AesManaged(), 192, 128 ) // KeySize = 192 bits. BlockSize = 128 bits
    {
    }
    #region Object Overrides
    public override string ToString()
    {
      return "aes192-ctr";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
