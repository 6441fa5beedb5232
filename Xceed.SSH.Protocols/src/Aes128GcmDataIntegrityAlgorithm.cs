namespace Xceed.SSH.Protocols
{
  // The AES-GCM MAC is the encryption's own 16-byte tag (Aes128GcmEncryptionAlgorithm), so this
  // algorithm hashes nothing and gives only the tag's length.
  public class Aes128GcmDataIntegrityAlgorithm : NoDataIntegrityAlgorithm
  {
    public Aes128GcmDataIntegrityAlgorithm( string algorithmName )
    : base( algorithmName )
    {
    }

    public override int DigestLength
    {
      get
      {
        return 16;
      }
    }
  }
} // namespace Xceed.SSH.Protocols
