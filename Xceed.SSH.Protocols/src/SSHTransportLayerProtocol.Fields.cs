/*
 * Holds the state of the SSH transport layer: packet layout constants, the I/O managers, the
 * algorithm factories, the algorithms in use for each direction, and the pending server-to-client
 * keys. KeyExchange negotiates algorithms and holds KeyExchangeLockInternal until
 * UseNewKeysClientToServer installs the outgoing keys. OnNewKeysPacketReceived takes the pending
 * incoming keys under NewKeysLockInternal and installs them. WritePacket and ReadPacket use the
 * current algorithms and the sequence numbers for every packet.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public partial class SSHTransportLayerProtocol : SSHProtocol, ISSHTransportLayerProtocol
  {
    public const int PacketLengthSize = 4;
    public const int PaddingLengthSize = 1;
    public const int PaddingLengthOffset = 4; // right after packetLength
    public const int PayloadOffset = 5; // 4 (packetLength) + 1 (paddingLength)
    public const int MinimumCipherBlockSize = 8;
    public const Byte MinimumPaddingLength = 4;
    public const Byte MaximumPaddingLength = 255;
    /// <summary>
    /// Example: a 3-byte payload gives 4 + 1 + 3 + 4 = 12, so 4 padding bytes are added, making 16,
    /// which an 8-byte block then divides evenly.
    /// </summary>
    public const int MinimumPacketSize = 16;
    /// <summary>
    /// The scratch buffer is the larger of this value and the cipher block size times
    /// MinimumPacketSize.
    /// </summary>
    public const int WritePacketBufferSize = 65536;

    //internals
    protected SSHIOManager IOManagerInternal;
    protected SSHPacketIOManager PacketIOManagerInternal;

    protected ISSHTraceWriter TraceWriterInternal;
    /// <summary>
    /// Passed as the zero-length input to TransformFinalBlock when the MAC is finished.
    /// </summary>
    protected byte[] EmptyBufferInternal;

    //packets stuff
    protected SSHIdentificationString ClientIDStringInternal;
    protected SSHIdentificationStringByteReader ServerIDStringInternal;

    /////////////////
    // Disconnection
    //
    // A client wanting to close an SSH connection can send a
    // SSH_MSG_DISCONNECT message to the server and disconnect connection.
    //
    // Most of the time, it is not expected to receive a SSH_MSG_DISCONNECT
    // message unless the key exchange fail (no algorithm match).
    protected int DisconnectReasonCodeInternal;
    /// <summary>
    /// DoDisconnect sends a disconnect message only when the reason code is nonzero.
    /// </summary>
    protected string DisconnectDescriptionInternal;
    protected string DisconnectLanguageTagInternal;

    protected ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactoryInternal;
    protected ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactoryInternal;
    protected ISSHEncryptionAlgorithmFactory EncryptionAlgorithmFactoryInternal;
    protected ISSHDataIntegrityAlgorithmFactory DataIntegrityAlgorithmFactoryInternal;
    protected ISSHCompressionAlgorithmFactory CompressionAlgorithmFactoryInternal;

    //client->server
    protected ISSHEncryptionAlgorithm EncryptionAlgorithmClientToServerInternal;
    /// <summary>
    /// These start as "none" in DoConnect; UseNewKeys methods dispose the old instance before
    /// replacing it.
    /// </summary>
    protected ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmClientToServerInternal;
    //server->client
    protected ISSHEncryptionAlgorithm EncryptionAlgorithmServerToClientInternal;
    protected ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmServerToClientInternal;

    protected ISSHKeyExchangeAlgorithm KeyExchangeAlgorithmInternal;
    protected ISSHPublicKeyAlgorithm PublicKeyAlgorithmInternal;
    protected ISSHCompressionAlgorithm CompressionAlgorithmClientToServerInternal;
    protected ISSHCompressionAlgorithm CompressionAlgorithmServerToClientInternal;

    /// <summary>
    /// Set under StateLock and TransmitLock; while true, WritePacket blocks packets whose ID is
    /// outside 1 to 49 on KeyExchangeLockInternal.
    /// </summary>
    protected bool PerformingKeyExchangeInternal;
    protected object StateLockInternal;
    protected object TransmitLockInternal;
    protected object KeyExchangeLockInternal;
    protected object NewKeysLockInternal;
    /// <summary>
    /// Reset at the start of KeyExchange; DoDisconnect sets both to release waiting threads before
    /// closing them.
    /// </summary>
    protected ManualResetEvent NewKeysReceivedEventInternal;
    protected ManualResetEvent NewKeysInstalledEventInternal;

    /// <summary>
    /// A null value here when new keys arrive means the exchange is treated as canceled.
    /// </summary>
    protected ISSHEncryptionAlgorithm NewEncryptionAlgorithmServerToClientInternal;
    protected ISSHDataIntegrityAlgorithm NewDataIntegrityAlgorithmServerToClientInternal;
    protected ISSHCompressionAlgorithm NewCompressionAlgorithmServerToClientInternal;
    protected byte[] NewEncryptionIVServerToClientInternal;
    protected byte[] NewEncryptionKeyServerToClientInternal;
    protected byte[] NewIntegrityKeyServerToClientInternal;

    protected int MessageAuthenticationCodeLength;

    // Algorithms specified in RFC4253, section 7.2 note:
    //   HASH     = the hash algorithm to use for the exchange
    //   K        = shared secret
    //   H        = session identifier
    protected byte[] SharedSecretInternal;
    protected byte[] ExchangeHashInternal;

    protected byte[] ExchangeHashSignatureInternal;

    /// <summary>
    /// Feeds the MAC, and is incremented after each packet is written; the receive number advances
    /// only when a packet is produced.
    /// </summary>
    protected SSHUInt32 SendPacketSequenceNumberInternal;
    protected SSHUInt32 ReceivePacketSequenceNumberInternal;
    protected PerformingKeyExchangeAlgorithmDelegate PerformingKeyExchangeAlgorithmInternal;
  }
}
