/*
 * Group exchange request with ID 34, carrying the minimum, preferred and maximum group sizes as
 * three 32-bit values.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class DiffieHellmanGroupExchangeRequestPayload : SSHPacketPayload
  {
    public const byte PacketID = 34;

      // Public members 
    public int MinGroupSize;
    public int PreferredGroupSize;
    public int MaxGroupSize;


    // Constructors / Finalizer 
    public DiffieHellmanGroupExchangeRequestPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Three four-byte fields, a fixed 12 bytes whatever the values hold.
      return 0
        + SSHUInt32.Size
        + SSHUInt32.Size
        + SSHUInt32.Size
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // The order minimum, preferred, maximum must match DoWrite, or the values would land in the
      // wrong fields.
      MinGroupSize = SSHUInt32.Read(stream, ref count);
      PreferredGroupSize = SSHUInt32.Read(stream, ref count);
      MaxGroupSize = SSHUInt32.Read(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + SSHUInt32.Write(MinGroupSize, stream)
        + SSHUInt32.Write(PreferredGroupSize, stream)
        + SSHUInt32.Write(MaxGroupSize, stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
