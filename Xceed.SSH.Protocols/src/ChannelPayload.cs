/*
 * Base for channel messages whose body begins with the 32-bit recipient channel number. Subclasses
 * add the base size and call the base read and write first, so this field precedes their own.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public abstract class ChannelPayload : SSHPacketPayload
  {
    // Public members 
    public int RecipientChannel;

    // Constructors / Finalizer
    public ChannelPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Only the four-byte channel number; subclasses add their own fields to this.
      return SSHUInt32.Size;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      RecipientChannel = SSHUInt32.Read(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return SSHUInt32.Write(RecipientChannel, stream);
    }
  }
}
