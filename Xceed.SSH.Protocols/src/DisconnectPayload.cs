/*
 * Encodes and decodes a disconnect message: a 32-bit reason code, a UTF-8 description and an ASCII
 * language tag, in that order on both read and write.
 */
using System;
using System.Text;

using Xceed.SSH;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class DisconnectPayload : SSHPacketPayload
  {
    public const byte PacketID = 1;

    public int ReasonCode;
    public string Description;
    public string LanguageTag;

    public DisconnectPayload()
      :
      base()
    {
      // A new instance defaults to reason code 10 with an empty description and tag, so every
      // field has a value before it is sized or written.
      this.ReasonCode = 10;
      this.Description = String.Empty;
      this.LanguageTag = String.Empty;
    }

    public override byte ID
    {
      get
      {
        return PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      // sizeof(int) supplies the 4 bytes of the reason code, and each string adds its own encoded
      // size.
      return 0
        + sizeof( int )
        + SSHString.GetSize( this.Description, Encoding.UTF8 )
        + SSHString.GetSize( this.LanguageTag, Encoding.ASCII );
    }

    protected override void DoRead( System.IO.Stream stream, ref int count )
    {
      this.ReasonCode = SSHUInt32.Read( stream, ref count );
      this.Description = SSHString.Read( stream, Encoding.UTF8, ref count );
      this.LanguageTag = SSHString.Read( stream, Encoding.ASCII, ref count );
    }

    protected override int DoWrite( System.IO.Stream stream )
    {
      return 0
        + SSHUInt32.Write( this.ReasonCode, stream )
        + SSHString.Write( this.Description, Encoding.UTF8, stream )
        + SSHString.Write( this.LanguageTag, Encoding.ASCII, stream );
    }
  }
}
