/*
 * Channel close message with ID 97, whose body is only the recipient channel number that
 * ChannelPayload reads and writes.
 */
namespace Xceed.SSH.Protocols
{
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelClosePayload : ChannelPayload
  {
    // Public Static members 
    public const byte PacketID = 97;

    // Constructors / Finalizer
    public ChannelClosePayload()
    {
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
