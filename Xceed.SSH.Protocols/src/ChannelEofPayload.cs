/*
 * Defines the channel end-of-file message, whose body is only the recipient channel number that
 * ChannelPayload reads and writes.
 */
namespace Xceed.SSH.Protocols
{
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelEofPayload : ChannelPayload
  {
    // Public Static members 
    public const byte PacketID = 96;

    // Constructors / Finalizer
    public ChannelEofPayload()
    {
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
