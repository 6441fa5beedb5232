/*
 * Holds the client's Diffie-Hellman value E and moves it to and from the wire as one
 * multiple-precision integer. The size, read and write methods each handle just that one field.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class DiffieHellmanKeyExchangeInitializationPayload : SSHPacketPayload
  {
    public const byte PacketID = 30;

    public byte[] E;

    // Constructors
    public DiffieHellmanKeyExchangeInitializationPayload()
      : base()
    {
    }

    // Properties
    public override byte ID
    {
      get
      {
        return PacketID;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHMPInt.GetSize( this.E );
    }

    protected override void DoRead( System.IO.Stream stream, ref int count )
    {
      // E is replaced by the array the reader produces through the out parameter.
      SSHMPInt.Read( stream, out this.E, false, ref count );
    }

    protected override int DoWrite( System.IO.Stream stream )
    {
      return 0
        + SSHMPInt.Write( this.E, stream, false );
    }
  }
}
