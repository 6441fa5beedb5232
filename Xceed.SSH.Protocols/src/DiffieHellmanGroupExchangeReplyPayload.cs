/*
 * Group exchange reply with ID 33. It holds the server public host key as a byte string, F as a
 * multiple-precision integer, and the signature as a byte string, read and written in that order.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class DiffieHellmanGroupExchangeReplyPayload : SSHPacketPayload
  {
    public const byte PacketID = 33;

    public byte[] ServerPublicHostKey;
    public byte[] F;
    public byte[] Signature;

    // Constructors / Finalizer 
    public DiffieHellmanGroupExchangeReplyPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
      + SSHString.GetSize(ServerPublicHostKey)
      + SSHMPInt.GetSize(F)
      + SSHString.GetSize(Signature)
      ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      // The host key and signature are plain length-prefixed strings; only F goes through
      // SSHMPInt.
      SSHString.Read(stream, out ServerPublicHostKey, ref count);
      SSHMPInt.Read(stream, out F, false, ref count);
      SSHString.Read(stream, out Signature, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      // All three arrays are written in full from offset zero, so each must be set before writing.
      return 0
        + SSHString.Write(ServerPublicHostKey, 0, ServerPublicHostKey.Length, stream)
        + SSHMPInt.Write(F, 0, F.Length, stream, false)
        + SSHString.Write(Signature, 0, Signature.Length, stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
