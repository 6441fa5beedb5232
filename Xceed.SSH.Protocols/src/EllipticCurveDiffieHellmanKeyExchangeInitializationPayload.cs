/*
 * Elliptic-curve key exchange initialization with ID 30, carrying the client value Q_C. Q_C is
 * read and written as a length-prefixed byte string.
 */
namespace Xceed.SSH.Protocols
{
  using System.IO;
  using Xceed.SSH.Core;
  using Xceed.SSH.Utils;

  public class EllipticCurveDiffieHellmanKeyExchangeInitializationPayload : SSHPacketPayload
  {
    /// <summary>
    /// Shares number 30 with DiffieHellmanGroupExchangeRequestOldPayload.
    /// </summary>
    public const byte PacketID = 30;

    // Public members 
    public byte[] Q_C;

    // Constructors / Finalizer 
    public EllipticCurveDiffieHellmanKeyExchangeInitializationPayload() : base()
    {
    }

    // Protected/Internal instance methods 
    protected override int DoGetCurrentSize()
    {
      return 0
        + SSHMPInt.GetSize(Q_C)
        ;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      SSHString.Read(stream, out Q_C, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      // Q_C is written whole and must be non-null.
      return 0
        + SSHString.Write(Q_C, 0, Q_C.Length, stream)
        ;
    }

    // Properties 
    public override byte ID
    {
      get { return PacketID; }
    }
  }
}
