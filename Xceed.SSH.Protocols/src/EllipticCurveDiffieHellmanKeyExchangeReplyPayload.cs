/*
 * Elliptic-curve key exchange reply with ID 31. It holds the server host key K_S, the server value
 * Q_S and the signature, each read and written as a length-prefixed byte string in that order.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class EllipticCurveDiffieHellmanKeyExchangeReplyPayload : SSHPacketPayload
  {
    /// <summary>
    /// Shares number 31 with DiffieHellmanGroupExchangePrimeAndGeneratorPayload, so the ID alone
    /// does not tell the two apart.
    /// </summary>
    public const byte PacketID = 31;

    // Public members 
    public byte[] K_S;
    public byte[] Q_S;
    public byte[] Signature;

    // Constructors / Finalizer 
    public EllipticCurveDiffieHellmanKeyExchangeReplyPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHMPInt.GetSize(K_S)
        + SSHMPInt.GetSize(Q_S)
        + SSHMPInt.GetSize(Signature)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      SSHString.Read(stream, out K_S, ref count);
      SSHString.Read(stream, out Q_S, ref count);
      SSHString.Read(stream, out Signature, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      // Every array is written in full from offset zero, so all three must be non-null before
      // writing.
      return 0
        + SSHString.Write(K_S, 0, K_S.Length, stream)
        + SSHString.Write(Q_S, 0, Q_S.Length, stream)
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
