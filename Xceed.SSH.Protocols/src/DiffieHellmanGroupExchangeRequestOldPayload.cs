/*
 * Older form of the group exchange request, ID 30, carrying a single 32-bit preferred group size,
 * so its body is a fixed four bytes.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class DiffieHellmanGroupExchangeRequestOldPayload : SSHPacketPayload
  {
    /// <summary>
    /// The same number as EllipticCurveDiffieHellmanKeyExchangeInitializationPayload.PacketID, so
    /// the ID alone does not tell the two apart.
    /// </summary>
    public const byte PacketID = 30;

    public int PreferredGroupSize;

    // Constructors / Finalizer 
    public DiffieHellmanGroupExchangeRequestOldPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHUInt32.Size
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // The only field, read as a 32-bit value into an int.
      PreferredGroupSize = SSHUInt32.Read(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + SSHUInt32.Write(PreferredGroupSize, stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
