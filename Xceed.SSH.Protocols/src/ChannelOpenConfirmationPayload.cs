/*
 * Channel open confirmation with ID 91: after the inherited recipient channel it carries the
 * sender channel, the initial window size and the maximum packet size as 32-bit values. Size, read
 * and write list these fields in the same order, so the computed size matches the bytes written.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelOpenConfirmationPayload : ChannelPayload
  {
    public const byte PacketID = 91;

    // Public members 
    public int SenderChannel;
    public int InitialWindowSize;
    public int MaximumPacketSize;

    // Constructors / Finalizer
    public ChannelOpenConfirmationPayload()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Four bytes for each of the three fields on top of the base class's four-byte channel
      // number, 16 bytes in all whatever the values.
      int size = base.DoGetCurrentSize()
        + 4
        + 4
        + 4;

      return size;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      base.DoRead(stream, ref count);

      // The field order here must match DoWrite.
      SenderChannel = SSHUInt32.Read(stream, ref count);
      InitialWindowSize = SSHUInt32.Read(stream, ref count);
      MaximumPacketSize = SSHUInt32.Read(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      int count
        = base.DoWrite(stream)
        + SSHUInt32.Write(SenderChannel, stream)
        + SSHUInt32.Write(InitialWindowSize, stream)
        + SSHUInt32.Write(MaximumPacketSize, stream)
        ;

      return count;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
