/*
 * "arcfour256": RC4 with a 256-bit key, with the first 1536 keystream bytes discarded.
 */
namespace Xceed.SSH.Protocols
{
  public class ArcFour256EncryptionAlgorithm : ArcFourEncryptionAlgorithm
  {
    public ArcFour256EncryptionAlgorithm()
    : base( 256, 1536 )
    {
    }

    public override string ToString()
    {
      return "arcfour256";
    }
  }
} // namespace Xceed.SSH.Protocols
