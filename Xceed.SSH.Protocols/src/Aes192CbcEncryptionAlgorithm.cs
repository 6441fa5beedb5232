/*
 * AES-192 in CBC mode, "aes192-cbc": the AES-128 CBC setup with a 192-bit key.
 */
namespace Xceed.SSH.Protocols
{
  public class Aes192CbcEncryptionAlgorithm : Aes128CbcEncryptionAlgorithm
  {
    public Aes192CbcEncryptionAlgorithm()
    : base( 192 )
    {
    }
  }
} // namespace Xceed.SSH.Protocols
