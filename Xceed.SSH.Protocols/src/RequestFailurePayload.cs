/*
 * Request failure reply with ID 82 and an empty body: size and write report zero bytes, and
 * reading consumes nothing.
 */
namespace Xceed.SSH.Protocols
{
  using System.Diagnostics;
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  [DebuggerStepThrough()]
  public class RequestFailurePayload : SSHPacketPayload
  {
    // Public Static members 
    public const byte PacketID = 82;

    // Constructors / Finalizer
    public RequestFailurePayload()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0;
    }

    /// <summary>
    /// Nothing to read, so count is left as it was.
    /// </summary>
    protected override void DoRead(Stream stream, ref int count)
    {
    }

    protected override int DoWrite(Stream stream)
    {
      return 0;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
