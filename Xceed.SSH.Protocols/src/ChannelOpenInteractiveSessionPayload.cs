/*
 * Channel open request for a "session" channel, message ID 90. It derives directly from
 * SSHPacketPayload and does not start with a recipient channel. Its first field is the channel
 * type string, followed by the sender channel, the initial window size and the maximum packet size
 * as 32-bit values.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using System.Text;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelOpenInteractiveSessionPayload : SSHPacketPayload
  {
    // Public Static members 
    public const byte PacketID = 90;

    /// <summary>
    /// The only channel type this class writes.
    /// </summary>
    public const string ChannelType = "session";

    // Public members 
    public int SenderChannel;
    public int InitialWindowSize;
    public int MaximumPacketSize;

    // Constructors / Finalizer
    public ChannelOpenInteractiveSessionPayload()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // The encoded "session" string plus three four-byte fields.
      int size = 0
        + SSHString.GetSize(ChannelType, Encoding.ASCII)
        + 4
        + 4
        + 4
        ;

      return size;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // The channel type read from the stream is discarded, so a received value other than
      // "session" is not kept, and writing always emits ChannelType.
      SSHString.Read(stream, Encoding.ASCII, ref count);
      SenderChannel = SSHUInt32.Read(stream, ref count);
      InitialWindowSize = SSHUInt32.Read(stream, ref count);
      MaximumPacketSize = SSHUInt32.Read(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      int count
        = SSHString.Write(ChannelType, Encoding.ASCII, stream)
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
