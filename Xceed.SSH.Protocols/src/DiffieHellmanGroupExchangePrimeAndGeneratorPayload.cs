/*
 * Group exchange message with ID 31 carrying the safe prime and then the generator as two
 * consecutive multiple-precision integers. Size, read and write all keep that order.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class DiffieHellmanGroupExchangePrimeAndGeneratorPayload : SSHPacketPayload
  {
    public const byte PacketID = 31;

    public byte[] SafePrime;
    public byte[] Generator;

    // Constructors / Finalizer 
    public DiffieHellmanGroupExchangePrimeAndGeneratorPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHMPInt.GetSize(SafePrime)
        + SSHMPInt.GetSize(Generator)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // Prime first, then generator, in the same order DoWrite uses.
      SSHMPInt.Read(stream, out SafePrime, false, ref count);
      SSHMPInt.Read(stream, out Generator, false, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      // Each array is written whole from offset zero, so both fields must be non-null before
      // writing, because their Length is read.
      return 0
        + SSHMPInt.Write(SafePrime, 0, SafePrime.Length, stream, false)
        + SSHMPInt.Write(Generator, 0, Generator.Length, stream, false)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
