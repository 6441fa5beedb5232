/*
 * AES-GCM with a 256-bit key; the nonce counter and tag handling come unchanged from the AES-128
 * class.
 */
namespace Xceed.SSH.Protocols
{
  public class Aes256GcmEncryptionAlgorithm : Aes128GcmEncryptionAlgorithm
  {
    public Aes256GcmEncryptionAlgorithm( string algorithmName )
    : base( algorithmName, 256 )
    {
    }
  }
} // namespace Xceed.SSH.Protocols
