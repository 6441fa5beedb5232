/*
 * Holds the server's Diffie-Hellman reply: its public host key blob, the value F as a
 * multiple-precision integer, and a signature blob. All three are read and written in that order.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class DiffieHellmanKeyExchangeReplyPayload : SSHPacketPayload
  {
    public const byte PacketID = 31;

    public byte[] ServerPublicHostKey;
    public byte[] F;
    public byte[] Signature;

    // Constructors
    public DiffieHellmanKeyExchangeReplyPayload()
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
        + SSHString.GetSize( this.ServerPublicHostKey )
        + SSHMPInt.GetSize( this.F )
        + SSHString.GetSize( this.Signature );
    }

    protected override void DoRead( System.IO.Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.ServerPublicHostKey, ref count );
      SSHMPInt.Read( stream, out this.F, false, ref count );
      SSHString.Read( stream, out this.Signature, ref count );
    }

    protected override int DoWrite( System.IO.Stream stream )
    {
      // Each array is written with its full length, so ServerPublicHostKey, F and Signature must
      // all be non-null before DoWrite is called. DoRead fills them through out parameters.
      return 0
        + SSHString.Write( this.ServerPublicHostKey, 0, this.ServerPublicHostKey.Length, stream )
        + SSHMPInt.Write( this.F, 0, this.F.Length, stream, false )
        + SSHString.Write( this.Signature, 0, this.Signature.Length, stream );
    }
  }
}
