/*
 * Channel open failure with ID 92: after the recipient channel it carries a 32-bit reason code, a
 * UTF-8 description and an ASCII language tag, each a length-prefixed string. The same encodings
 * appear in the size, read and write methods, so the computed size matches the bytes written.
 */
namespace Xceed.SSH.Protocols
{
  using System;
  using System.IO;
  using System.Text;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class ChannelOpenFailurePayload : ChannelPayload
  {
    // Public Static members 
    public const byte PacketID = 92;

    // Public members 
    public int ReasonCode;
    public string Description;
    public string LanguageTag;

    // Constructors / Finalizer 
    public ChannelOpenFailurePayload()
    {
      // Both strings start empty, so a payload written without setting them carries two empty
      // strings.
      Description = String.Empty;
      LanguageTag = String.Empty;
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // The reason code takes four bytes, and each string's size follows its encoded length, so a
      // description with non-ASCII characters takes more bytes than it has characters.
      return 0
        + base.DoGetCurrentSize()
        + 4
        + SSHString.GetSize(Description, Encoding.UTF8)
        + SSHString.GetSize(LanguageTag, Encoding.ASCII)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      base.DoRead(stream, ref count);

      ReasonCode = SSHUInt32.Read(stream, ref count);
      // Description is decoded as UTF-8 and the tag as ASCII, in the same pairing DoWrite uses.
      Description = SSHString.Read(stream, Encoding.UTF8, ref count);
      LanguageTag = SSHString.Read(stream, Encoding.ASCII, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + base.DoWrite(stream)
        + SSHUInt32.Write(ReasonCode, stream)
        + SSHString.Write(Description, Encoding.UTF8, stream)
        + SSHString.Write(LanguageTag, Encoding.ASCII, stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
