/*
 * "arcfour128": RC4 with a 128-bit key, with the first 1536 keystream bytes discarded.
 */
namespace Xceed.SSH.Protocols
{
  public class ArcFour128EncryptionAlgorithm : ArcFourEncryptionAlgorithm
  {
    public ArcFour128EncryptionAlgorithm()
    : base( 128, 1536 )
    {
    }

    public override string ToString()
    {
      return "arcfour128";
    }
  }
} // namespace Xceed.SSH.Protocols
