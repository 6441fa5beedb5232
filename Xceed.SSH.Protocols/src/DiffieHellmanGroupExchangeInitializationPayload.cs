/*
 * Group exchange initialization with ID 32, carrying the value E as a single multiple-precision
 * integer. Size, read and write all go through SSHMPInt, and read and write both pass false as its
 * extra argument.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class DiffieHellmanGroupExchangeInitializationPayload : SSHPacketPayload
  {
    public const byte PacketID = 32;

    public byte[] E;

    // Constructors / Finalizer 
    public DiffieHellmanGroupExchangeInitializationPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHMPInt.GetSize(E)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // Read allocates a new array into E, replacing any previous value.
      SSHMPInt.Read(stream, out E, false, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      return 0
        + SSHMPInt.Write(E, stream, false)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
