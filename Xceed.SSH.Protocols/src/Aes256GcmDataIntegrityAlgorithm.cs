/*
 * The same 16-byte GCM tag length as the AES-128 variant; only the name passed in differs.
 */
namespace Xceed.SSH.Protocols
{
  public class Aes256GcmDataIntegrityAlgorithm : Aes128GcmDataIntegrityAlgorithm
  {
    public Aes256GcmDataIntegrityAlgorithm( string algorithmName )
    : base( algorithmName )
    {
    }
  }
} // namespace Xceed.SSH.Protocols
