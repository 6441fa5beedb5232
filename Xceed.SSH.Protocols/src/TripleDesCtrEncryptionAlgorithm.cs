/*
 * Hands the platform Triple DES, a 192-bit key size and a 64-bit block size to
 * CtrEncryptionAlgorithmBase, and names the result 3des-ctr.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class TripleDesCtrEncryptionAlgorithm : CtrEncryptionAlgorithmBase
  {
    public TripleDesCtrEncryptionAlgorithm()
    : base( new TripleDESCryptoServiceProvider(), 192, 64 ) // KeySize = 192 bits. BlockSize = 64 bits
    {
    }
    #region Object Overrides
    public override string ToString()
    {
      return "3des-ctr";
    }
    #endregion

  }
} // namespace Xceed.SSH.Protocols
