/*
 * Represents a channel success message that has no fields beyond those of ChannelPayload. Its
 * size, read and write all defer to the base class unchanged.
 */
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class ChannelSuccessPayload : ChannelPayload
  {
    public const byte PacketID = 99;

    public ChannelSuccessPayload()
    {
    }

    public override byte ID
    {
      get
      {
        return ChannelSuccessPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0 + base.DoGetCurrentSize();
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0 + base.DoWrite( stream );
    }
  }
}
