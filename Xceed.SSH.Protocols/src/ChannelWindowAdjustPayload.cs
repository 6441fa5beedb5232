/*
 * Encodes a window adjust message: the base channel fields followed by one 32-bit count of bytes
 * to add.
 */
using System.IO;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class ChannelWindowAdjustPayload : ChannelPayload
  {
    public const byte PacketID = 93;

    public int BytesToAdd;

    public ChannelWindowAdjustPayload()
    {
    }

    public override byte ID
    {
      get
      {
        return ChannelWindowAdjustPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      // sizeof(uint) is 4, so the size is the base size plus 4. Read and write call the base first
      // so the channel fields come before the count.
      return 0
        + base.DoGetCurrentSize()
        + sizeof( uint ); // bytesToAdd
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );
      this.BytesToAdd = SSHUInt32.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0
        + base.DoWrite( stream )
        + SSHUInt32.Write( this.BytesToAdd, stream );
    }
  }
}
