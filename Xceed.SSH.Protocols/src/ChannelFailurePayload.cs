/*
 * Channel failure message with ID 100. Its size, read and write each only defer to ChannelPayload,
 * so the body holds just the recipient channel number.
 */
namespace Xceed.SSH.Protocols
{
  using System.Diagnostics;
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  [DebuggerStepThrough()]
  public class ChannelFailurePayload : ChannelPayload
  {
    public const byte PacketID = 100;

    // Constructors / Finalizer
    public ChannelFailurePayload()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // No fields beyond the inherited four-byte channel number.
      return 0
        + base.DoGetCurrentSize()
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      base.DoRead(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + base.DoWrite(stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
