/*
 * Encodes and decodes a channel request whose type string is fixed to the RequestType constant: a
 * channel number, the type string, a reply flag and a UTF-8 command. DoGetCurrentSize, DoRead and
 * DoWrite walk the fields in the same order, and the wire layout depends on that order.
 */
using System;
using System.IO;
using System.Text;

using Xceed.SSH;
using Xceed.SSH.Core;
using Xceed.SSH.Utils;

namespace Xceed.SSH.Protocols
{
  public class ChannelRequestExecuteCommandPayload : SSHPacketPayload
  {
    public const byte PacketID = 98;
    public const string RequestType = "exec";

    public int RecipientChannel;
    public bool WantReply;
    public string Command;

    public ChannelRequestExecuteCommandPayload()
    {
      this.Command = String.Empty;
    }

    public override byte ID
    {
      get
      {
        return (byte)ChannelRequestExecuteCommandPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0
        + sizeof( int )
        + SSHString.GetSize( RequestType, Encoding.ASCII ) // type string
        + sizeof( bool ) // want reply
        + SSHString.GetSize( this.Command, Encoding.UTF8 ); // command string
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.RecipientChannel = SSHUInt32.Read( stream, ref count );
      // The incoming type string is read only to advance the stream. Its value is never compared,
      // so any type name is accepted here.
      SSHString.Read( stream, Encoding.ASCII, ref count ); // read and discard "exec" type string
      this.WantReply = SSHBool.Read( stream, ref count );
      this.Command = SSHString.Read( stream, Encoding.UTF8, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0
        + SSHUInt32.Write( this.RecipientChannel, stream )
        + SSHString.Write( RequestType, Encoding.ASCII, stream )
        + SSHBool.Write( this.WantReply, stream )
        + SSHString.Write( this.Command, Encoding.UTF8, stream );
    }
  }
}
