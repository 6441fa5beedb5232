/*
 * Describes the SSH transport layer: it holds one factory per algorithm category, the algorithms
 * in use for each direction, both identification strings, disconnect details and packet sequence
 * counters. KeyExchange negotiates a full new algorithm set and hands it back through out
 * parameters, while HostKeyReceived and RequestService cover host key checking and service
 * requests.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHTransportLayerProtocol : ISSHProtocol
  {
    /// <summary>
    /// The five factories cover the same categories as the selected algorithms declared below.
    /// </summary>
    ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactory { get; }
    ISSHEncryptionAlgorithmFactory EncryptionAlgorithmFactory { get; }
    ISSHDataIntegrityAlgorithmFactory DataIntegrityAlgorithmFactory { get; }
    ISSHCompressionAlgorithmFactory CompressionAlgorithmFactory { get; }
    ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactory { get; }

    ISSHKeyExchangeAlgorithm KeyExchangeAlgorithm { get; }
    ISSHPublicKeyAlgorithm PublicKeyAlgorithm { get; }
    /// <summary>
    /// Encryption, integrity and compression are each held per direction, so the client-to-server
    /// and server-to-client choices can differ.
    /// </summary>
    ISSHEncryptionAlgorithm EncryptionAlgorithmClientToServer { get; }
    ISSHEncryptionAlgorithm EncryptionAlgorithmServerToClient { get; }
    ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmClientToServer { get; }
    ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmServerToClient { get; }
    ISSHCompressionAlgorithm CompressionAlgorithmClientToServer { get; }
    ISSHCompressionAlgorithm CompressionAlgorithmServerToClient { get; }

    SSHIdentificationString ClientSSHIdentificationString { get; }
    /// <summary>
    /// The server side is typed as an SSHIdentificationStringByteReader, unlike the client side,
    /// which is an SSHIdentificationString.
    /// </summary>
    SSHIdentificationStringByteReader ServerSSHIdentificationString { get; }

    /// <summary>
    /// These three disconnect properties are the only settable members here, so callers can fill in
    /// code, description and language tag.
    /// </summary>
    int DisconnectReasonCode { get; set; }
    string DisconnectDescription { get; set; }
    string DisconnectLanguageTag { get; set; }

    int SendPacketSequenceNumber { get; }
    int ReceivePacketSequenceNumber { get; }

    bool PerformingKeyExchange { get; }

    byte[] ExchangeHash { get; }

    /// <summary>
    /// Every result, including the shared secret and exchange hash, comes back through out
    /// parameters, ten in all.
    /// </summary>
    void KeyExchange( out byte[] sharedSecret, out byte[] exchangeHash, out ISSHKeyExchangeAlgorithm keyExchangeAlgorithm,
        out ISSHPublicKeyAlgorithm publicKeyAlgorithm, out ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer,
        out ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
        out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer,
        out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
        out ISSHCompressionAlgorithm compressionAlgorithmClientToServer,
        out ISSHCompressionAlgorithm compressionAlgorithmServerToClient );

    /// <summary>
    /// Returns a nullable bool, so callers must handle a null answer as well as true and false.
    /// </summary>
    bool? HostKeyReceived( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey );

    void RequestService( string serviceName );
  }
}
