/*
 * AES-256 in CBC mode, "aes256-cbc": the AES-128 CBC setup with a 256-bit key.
 */
namespace Xceed.SSH.Protocols
{
  public class Aes256CbcEncryptionAlgorithm : Aes128CbcEncryptionAlgorithm
  {
    public Aes256CbcEncryptionAlgorithm()
    : base( 256 )
    {
    }
  }
} // namespace Xceed.SSH.Protocols
