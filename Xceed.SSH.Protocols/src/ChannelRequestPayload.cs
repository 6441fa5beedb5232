/*
 * Carries a generic channel request: the base channel fields, an ASCII request type and a reply
 * flag. On read, whatever bytes follow are collected into Data so that type-specific parsing can
 * happen afterwards.
 */
using System.IO;
using System.Text;

using Xceed.SSH.Core;
using Xceed.SSH.Utils;

namespace Xceed.SSH.Protocols
{
  public class ChannelRequestPayload : ChannelPayload
  {
    public  const byte PacketID = 98;

    public string RequestType;
    public bool WantReply;
    public MemoryStream Data;

    public ChannelRequestPayload()
    {
      this.Data = new MemoryStream();
    }

    public override byte ID
    {
      get
      {
        return ChannelRequestPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0
        + base.DoGetCurrentSize()
        + SSHString.GetSize( this.RequestType, Encoding.ASCII )
        + 1; // sizeof bool
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );

      this.RequestType = SSHString.Read( stream, Encoding.ASCII, ref count );
      this.WantReply = SSHBool.Read( stream, ref count );
      // Data is truncated before the copy so a reused instance does not keep bytes from an earlier
      // read, and it is rewound afterwards so readers start at its first byte.
      this.Data.SetLength( 0 );
      StreamCopy.Copy( stream, this.Data, -1 );
      this.Data.Seek( 0, SeekOrigin.Begin );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0
        + base.DoWrite( stream )
        + SSHString.Write( this.RequestType, Encoding.ASCII, stream )
        + SSHBool.Write( this.WantReply, stream );
    }
  }
}
