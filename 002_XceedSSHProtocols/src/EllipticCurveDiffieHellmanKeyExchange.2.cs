/*
 * Runs the client side of an elliptic-curve Diffie-Hellman exchange over the given Weierstrass
 * curve. It picks a random scalar, sends the resulting public point and reads the server's point
 * and host key. The shared secret is the X coordinate of the server's point times that scalar. It
 * then hashes the exchange transcript and checks the server's signature over that hash. The reply
 * payload type is registered with the packet manager only while the exchange runs. Every point
 * produced or received is checked to lie on the curve before use.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
  public class EllipticCurveDiffieHellmanKeyExchange : ISSHKeyExchangeAlgorithm
  {
   /// <summary>
   /// Supplies every curve parameter used below: prime, coefficients, base point, order and hashing
   /// size. The constructor sets it once and rejects null.
   /// </summary>
   private WeierstrassEllipticCurve m_ellipticCurve;

   /// <summary>
   /// Chooses the hash from the curve's hashing size in bits. For example, 256 gives SHA-256, 384
   /// gives SHA-384 and 521 gives SHA-512. The three branches cover every int value, so the result
   /// is never null.
   /// </summary>
   public HashAlgorithm CreateHashAlgorithm()
   {
    HashAlgorithm result = null;
    int hash_size = m_ellipticCurve.HashingSize;

    if(hash_size <= 256)
    {
     result = new SHA256CryptoServiceProvider();
    }
    else if((hash_size > 256)
    && (hash_size <= 384))
    {
     result = new SHA384CryptoServiceProvider();
    }
    else if(hash_size > 384)
    {
     result = new SHA512CryptoServiceProvider();
    }

    return result;
   }

   public void PerformKeyExchange(
   ISSHTransportLayerProtocol transportLayerProtocol,
   SSHPacketIOManager packetIOManager,
   KeyExchangeInitializationPayload clientKeyExchangeInitialization,
   KeyExchangeInitializationPayload serverKeyExchangeInitialization,
   ISSHPublicKeyAlgorithm publicKeyAlgorithm,
   out byte[] sharedSecret,
   out byte[] exchangeHash,
   out byte[] exchangeHashSignature
   )
   {
    RandomNumberGenerator randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

    // Registering the reply type lets ReceivePayload parse the server's answer; the finally block
    // removes it again whether the exchange succeeds or throws.
    packetIOManager.AddPacketPayloadType<EllipticCurveDiffieHellmanKeyExchangeReplyPayload>((byte)SSHConstants.DiffieHellmanEllipticCurveKeyExchangePacketID.ReplyPacketID);

    ISSHTraceWriter trace_writer = transportLayerProtocol.ConnectionManager.TraceWriter;

    try
    {
     // Generate a multiplier m such as 0 < m < OrderN - 1
     BigInteger one = new BigInteger(1);
     BigInteger max_multiplier = (new BigInteger(m_ellipticCurve.OrderN)) - one;

     // The scalar is drawn between one and OrderN - 1, the bounds passed here, and is reused for
     // the shared secret.
     BigInteger multiplier = DiffieHellmanFixedGroupKeyExchange.GetRandomPositiveNumber(one, max_multiplier, randomNumberGenerator);

     if(multiplier > max_multiplier)
     {
      throw new SSHKeyExchangeException("The local public key is invalid (multiplier > group order - 1)");
     }

     // q = m * G
     BigInteger p = new BigInteger(m_ellipticCurve.Prime);
     BigInteger a = new BigInteger(m_ellipticCurve.CoefficientA);
     bool AisMinus3 = m_ellipticCurve.AMinus3;

     BigInteger cofactor = new BigInteger(8);
     BigInteger grX = new BigInteger(m_ellipticCurve.BasePointGX);
     BigInteger grY = new BigInteger(m_ellipticCurve.BasePointGY);
     // The public point is the base point times the scalar. The same prime, coefficient and flag
     // arguments are reused when the server's point is multiplied for the shared secret.
     EllipticCurvePoint q = EllipticCurvePoint.ScalarMultiplication(grX, grY, multiplier, p, a, one, cofactor, AisMinus3);

     // make sure its valid on the curve
     if(q.IsOnCurve(m_ellipticCurve) == false)
     {
      throw new SSHKeyExchangeException("The local public key is invalid (not on the elliptic curve)");
     }

     // send our public key to the server
     EllipticCurveDiffieHellmanKeyExchangeInitializationPayload ecdhInit = new EllipticCurveDiffieHellmanKeyExchangeInitializationPayload();
     // These exact encoded bytes are both sent and written into the exchange hash, so the two must
     // stay the same array.
     ecdhInit.Q_C = EllipticCurvePoint.ToOctetStringUncompressed(q, m_ellipticCurve);

     packetIOManager.SendPayload(ecdhInit);

     // Wait for the EllipticCurveDiffieHellmanKeyExchangeReplyPayload from the server
     EllipticCurveDiffieHellmanKeyExchangeReplyPayload ecdhReply = packetIOManager.ReceivePayload<EllipticCurveDiffieHellmanKeyExchangeReplyPayload>();

     // unpack the server's public key
     EllipticCurvePoint q_s = EllipticCurvePoint.FromOctetString(ecdhReply.Q_S, m_ellipticCurve.CoefficientA, m_ellipticCurve.CoefficientB, m_ellipticCurve.OrderN);

     // make sure its valid on the curve
     if(q_s.IsOnCurve(m_ellipticCurve) == false)
     {
      throw new SSHKeyExchangeException("The server public key is invalid (not on the elliptic curve)");
     }

     // process public host key
     transportLayerProtocol.HostKeyReceived(publicKeyAlgorithm, ecdhReply.K_S);

     // Calculate the shared secret k
     EllipticCurvePoint k = EllipticCurvePoint.ScalarMultiplication(q_s.X, q_s.Y, multiplier, p, a, one, cofactor, AisMinus3);

     // make sure its valid on the curve
     if(k.IsOnCurve(m_ellipticCurve) == false)
     {
      throw new SSHKeyExchangeException("The shared secret is invalid (not on the elliptic curve)");
     }

     // set the shared secret
     sharedSecret = k.X.getBytes();

     // Calculate the exchange hash H
     using(HashAlgorithm hash_algorithm = ((ISSHKeyExchangeAlgorithm)this).CreateHashAlgorithm())
     {
      // A CryptoStream over Stream.Null feeds every write to the hash and discards the output.
      // Leaving this using block finalizes the hash, so Hash can be read afterwards.
      using(CryptoStream cs = new CryptoStream(Stream.Null, hash_algorithm, CryptoStreamMode.Write))
      {
       // The field order is fixed: both identification strings, both key exchange init payloads,
       // host key, client point, server point, then the secret. Any change yields a hash that the
       // server's signature will not match.
       SSHString.Write(transportLayerProtocol.ClientSSHIdentificationString.GetRawIDString(false), cs);
       SSHString.Write(transportLayerProtocol.ServerSSHIdentificationString.GetRawIDString(false), cs);
       SSHString.Write(clientKeyExchangeInitialization.RawData, cs);
       SSHString.Write(serverKeyExchangeInitialization.RawData, cs);
       SSHString.Write(ecdhReply.K_S, cs);
       SSHString.Write(ecdhInit.Q_C, cs);
       SSHString.Write(ecdhReply.Q_S, cs);
       // The secret goes in as an mpint rather than a string, unlike the two points above it.
       SSHMPInt.Write(sharedSecret, cs);
      }
      exchangeHash = hash_algorithm.Hash;
     }

     // The signature is checked against the host key blob from the reply, which HostKeyReceived
     // has already been given.
     if(DiffieHellmanFixedGroupKeyExchange.VerifySignature(publicKeyAlgorithm, ecdhReply.K_S, ecdhReply.Signature, exchangeHash) == false)
     {
      throw new SSHInvalidSignatureException("The signature of the exchange hash received does not match our own signature");
     }

     exchangeHashSignature = ecdhReply.Signature;

    }
    finally
    {
     packetIOManager.RemovePacketPayloadTypes(new byte[] { (byte)SSHConstants.DiffieHellmanEllipticCurveKeyExchangePacketID.ReplyPacketID });
    }

   }

   public override string ToString()
   {
    return base.ToString() + "/" + m_ellipticCurve.ToString();
   }

   /// <summary>
   /// The curve is the only state, so a null curve is refused here rather than failing later during
   /// the exchange.
   /// </summary>
   public EllipticCurveDiffieHellmanKeyExchange(WeierstrassEllipticCurve ellipticCurve)
   {
    if(ellipticCurve == null)
    {
     throw new ArgumentNullException("ellipticCurve");
    }

    m_ellipticCurve = ellipticCurve;
   }

   ~EllipticCurveDiffieHellmanKeyExchange()
   {
    this.Dispose( false );
   }

   public void Dispose()
   {
    this.Dispose(true);
    GC.SuppressFinalize(this);
   }

   /// <summary>
   /// Holds no resources; the finalizer and Dispose both reach this empty method.
   /// </summary>
   protected virtual void Dispose(bool explicitDispose)
   {
   }

  }
}
