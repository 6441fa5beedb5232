/*
 * Encodes and decodes a subsystem channel request: a channel number, the fixed type string, a
 * reply flag and a subsystem name. Unlike the exec request, the trailing name is ASCII on both
 * read and write.
 */
using System;
using System.IO;
using System.Text;

using Xceed.SSH;
using Xceed.SSH.Core;
using Xceed.SSH.Utils;

namespace Xceed.SSH.Protocols
{
  public class ChannelRequestSubsystemPayload : SSHPacketPayload
  {
    public const byte PacketID = 98;
    public const string RequestType = "subsystem";

    public int RecipientChannel;
    public string SubsystemName;
    public bool WantReply;

    public ChannelRequestSubsystemPayload()
    {
      this.SubsystemName = String.Empty;
    }

    public override byte ID
    {
      get
      {
        return (byte)ChannelRequestSubsystemPayload.PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      // sizeof(int) is 4 and sizeof(bool) is 1, so the fixed fields add 5 bytes to the sizes of
      // the two strings.
      return 0
        + sizeof( int )
        + SSHString.GetSize( RequestType, Encoding.ASCII ) // type string
        + sizeof( bool ) // want reply
        + SSHString.GetSize( this.SubsystemName, Encoding.ASCII ); // subsystem name string
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.RecipientChannel = SSHUInt32.Read( stream, ref count );
      // Fields are read as channel, type, reply flag, name. DoWrite must keep the same order or
      // the two sides will misparse each other.
      SSHString.Read( stream, Encoding.ASCII, ref count ); // read and discard "subsystem" type string
      this.WantReply = SSHBool.Read( stream, ref count );
      this.SubsystemName = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0
        + SSHUInt32.Write( this.RecipientChannel, stream )
        + SSHString.Write( RequestType, Encoding.ASCII, stream )
        + SSHBool.Write( this.WantReply, stream )
        + SSHString.Write( this.SubsystemName, Encoding.ASCII, stream );
    }
  }
}
