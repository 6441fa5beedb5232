/*
 * Global request with ID 80: a request name, a want-reply flag, then request-specific bytes kept
 * unparsed in the Data stream. Reading copies from the input into Data after the flag, and writing
 * copies Data back out from its start.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using System.Text;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class GlobalRequestPayload : SSHPacketPayload
  {
    public const byte PacketID = 80;

    // Public members 
    public string RequestName;
    public bool WantReply;
    public MemoryStream Data;

    // Constructors / Finalizer
    public GlobalRequestPayload()
    {
      // Starts as an empty stream, so a request with no extra bytes writes only the name and flag.
      Data = new MemoryStream();
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      // Counts Data's whole length, not only the bytes after its current position.
      return 0
        + SSHString.GetSize(RequestName, Encoding.ASCII)
        + SSHBool.Size
        + (int)Data.Length
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      RequestName = SSHString.Read(stream, Encoding.ASCII, ref count);
      WantReply = SSHBool.Read(stream, ref count);

      // Data is cleared before filling and rewound afterwards, so a reused instance holds only
      // this message's bytes and can be read from the start.
      Data.SetLength(0);
      count += (int)StreamCopy.Copy(stream, Data, -1);
      Data.Seek(0, SeekOrigin.Begin);
    }

    protected override int DoWrite(Stream stream)
    {
      int count
        = SSHString.Write(RequestName, Encoding.ASCII, stream)
        + SSHBool.Write(WantReply, stream)
        ;

      // Rewinding first makes the whole of Data get written whatever its position, and the bytes
      // copied add to the returned count.
      Data.Seek(0, SeekOrigin.Begin);
      count += (int)StreamCopy.Copy(Data, stream, -1);

      return count;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
