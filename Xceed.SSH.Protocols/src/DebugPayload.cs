/*
 * Encodes and decodes a debug message made of a display flag, a UTF-8 message and an ASCII
 * language tag. By default the flag is off and both strings are empty.
 */
using System;
using System.Text;
using System.IO;

using Xceed.SSH;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class DebugPayload : SSHPacketPayload
  {
    public const byte PacketID = 4;

    public bool AlwaysDisplay;
    public string Message;
    public string LanguageTag;

    public DebugPayload()
      :
      base()
    {
      this.AlwaysDisplay = false;
      this.Message = String.Empty;
      this.LanguageTag = String.Empty;
    }

    public override byte ID
    {
      get
      {
        // Returns the literal 4, the same value as PacketID.
        return 4;
      }
    }

    protected override int DoGetCurrentSize()
    {
      // The two sizeof(byte) terms contribute 2 bytes before the string sizes are added.
      return 0
        + sizeof( byte )
        + sizeof( byte )
        + SSHString.GetSize( this.Message, Encoding.UTF8 )
        + SSHString.GetSize( this.LanguageTag, Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      // Fields are read in flag, message, tag order, matching the order DoWrite uses.
      this.AlwaysDisplay = SSHBool.Read( stream, ref count );
      this.Message = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTag = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0
        + SSHBool.Write( this.AlwaysDisplay, stream )
        + SSHString.Write( this.Message, Encoding.UTF8, stream )
        + SSHString.Write( this.LanguageTag, Encoding.ASCII, stream );
    }
  }
}
