/*
 * Describes a key exchange method: it supplies the hash algorithm for the exchange and runs the
 * exchange over the transport and packet manager, given both sides' initialization payloads and
 * the negotiated public key algorithm.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHKeyExchangeAlgorithm : ISSHAlgorithm, IDisposable
  {
    HashAlgorithm CreateHashAlgorithm();

    /// <summary>
    /// Results come back only through the three out arrays: the shared secret, the exchange hash
    /// and the signature of that hash.
    /// </summary>
    void PerformKeyExchange( ISSHTransportLayerProtocol transportLayerProtocol, SSHPacketIOManager packetIOManager,
        KeyExchangeInitializationPayload clientKeyExchangeInitialization,
        KeyExchangeInitializationPayload serverKeyExchangeInitialization, ISSHPublicKeyAlgorithm publicKeyAlgorithm,
        out byte[] sharedSecret, out byte[] exchangeHash, out byte[] exchangeHashSignature );
  }
}
