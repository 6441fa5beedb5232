/*
 * Channel request of type "env" with ID 98, carrying an environment variable name and value. It
 * derives from SSHPacketPayload and writes the recipient channel itself. That is followed by the
 * request type, the want-reply flag, and ASCII name and value strings. Size, read and write use
 * the same order and encodings.
 */
namespace Xceed.SSH.Protocols
{
  using System;
  using System.IO;
  using System.Text;
  using Xceed.SSH.Core;

  public class ChannelRequestEnvironmentVariablePayload : SSHPacketPayload
  {
    public const byte PacketID = 98;

    /// <summary>
    /// Request type string that is always sized and written.
    /// </summary>
    public const string RequestType = "env";

    // Public members 
    public int RecipientChannel;
    public bool WantReply;
    public string VariableName;
    public string VariableValue;

    // Constructors / Finalizer
    public ChannelRequestEnvironmentVariablePayload()
    {
      // Empty defaults mean an unset name or value is sized and written as an empty string.
      VariableName = String.Empty;
      VariableValue = String.Empty;
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Four bytes of channel number, the encoded "env" string, the flag, and the two ASCII
      // strings.
      int size = SSHUInt32.Size
        + SSHString.GetSize(RequestType, Encoding.ASCII)
        + SSHBool.Size
        + SSHString.GetSize(VariableName, Encoding.ASCII)
        + SSHString.GetSize(VariableValue, Encoding.ASCII)
        ;

      return size;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      RecipientChannel = SSHUInt32.Read(stream, ref count);
      // The request type read in is dropped, and writing always emits RequestType.
      SSHString.Read(stream, Encoding.ASCII, ref count);
      WantReply = SSHBool.Read(stream, ref count);
      VariableName = SSHString.Read(stream, Encoding.ASCII, ref count);
      VariableValue = SSHString.Read(stream, Encoding.ASCII, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      int count
        = SSHUInt32.Write(RecipientChannel, stream)
        + SSHString.Write(RequestType, Encoding.ASCII, stream)
        + SSHBool.Write(WantReply, stream)
        + SSHString.Write(VariableName, Encoding.ASCII, stream)
        + SSHString.Write(VariableValue, Encoding.ASCII, stream)
        ;

      return count;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
