using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public partial class SSHTransportLayerProtocol : SSHProtocol, ISSHTransportLayerProtocol, ISSHSequenceNumberGenerator, ISSHPacketSender, ISSHPacketReceiver
  {
    #region delegates definitions

    /// <summary>Event delegate for AlgorithmsNegotiated events.</summary>
    /// <param name="transportLayer">The SSHTransportLayerProtocol object that raised the event.</param>
    /// <param name="keyExchangeAlgorithm">The chosen key exchange algorithm.</param>
    /// <param name="publicKeyAlgorithm">The chosen public key algorithm.</param>
    /// <param name="encryptionAlgorithmClientToServer">The chosen encryption algorithm for client to server.</param>
    /// <param name="encryptionAlgorithmServerToClient">The chosen encryption algorithm for server to client.</param>
    /// <param name="dataIntegrityAlgorithmClientToServer">The chosen data integrity algorithm for client to server.</param>
    /// <param name="dataIntegrityAlgorithmServerToClient">The chosen data integrity algorithm for server to client.</param>
    /// <param name="compressionAlgorithmClientToServer">The chosen compression algorithm for client to server.</param>
    /// <param name="compressionAlgorithmServerToClient">The chosen compression algorithm for server to client.</param>
    public delegate void AlgorithmsNegotiatedEventHandler( ISSHTransportLayerProtocol transportLayer,
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm,
      ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer,
      ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
      ISSHCompressionAlgorithm compressionAlgorithmClientToServer,
      ISSHCompressionAlgorithm compressionAlgorithmServerToClient );

    /// <summary>Event delegate for HostKeyReceived events.</summary>
    /// <param name="publicKeyAlgorithm">The public key algorithm of the received host key.</param>
    /// <param name="hostKey">The host key.</param>
    /// <param name="accept">By default, the reference parameter is null so the connection process will carry on unless an
    /// exception is thrown. Setting it to false rejects the host key, and a RejectedSSHHostKeyException is thrown.</param>
    public delegate void HostKeyReceivedEventHandler( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey, ref bool? accept );

    /// <summary>Delegate invoked before performing any key exchange algorithm</summary>
    /// <param name="transportLayer">Protocol instance</param>
    /// <param name="serverKeyExchangeInitialization">Server key exchange initialization</param>
    /// <param name="keyExchangeAlgorithm">Key exchange algorithm</param>
    /// <param name="publicKeyAlgorithm">Public key algorithm</param>
    /// <param name="encryptionAlgorithmClientToServer">Encryption algorithm used from client to server after the 1st key exchange</param>
    /// <param name="encryptionAlgorithmServerToClient">Encryption algorithm used from server to client after the 1st key exchange</param>
    /// <param name="dataIntegrityAlgorithmClientToServer">Data integrity algorithm used from client to server after the 1st key exchange</param>
    /// <param name="dataIntegrityAlgorithmServerToClient">Data integrity algorithm used from server to client after the 1st key exchange</param>
    /// <param name="compressionAlgorithmClientToServer">Compression algorithm used from client to server after the 1st key exchange</param>
    /// <param name="compressionAlgorithmServerToClient">Compression algorithm used from server to client after the 1st key exchange</param>
    public delegate void PerformingKeyExchangeAlgorithmDelegate( SSHTransportLayerProtocol transportLayer,
      KeyExchangeInitializationPayload serverKeyExchangeInitialization,
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm,
      ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer,
      ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
      ISSHCompressionAlgorithm compressionAlgorithmClientToServer,
      ISSHCompressionAlgorithm compressionAlgorithmServerToClient );

    /// <summary>Event delegate for disconnected events.</summary>
    /// <param name="remote">True if remote initiated the disconnection.</param>
    /// <param name="reasonCode">Disconnection reason code.</param>
    /// <param name="description">Disconnection reason description.</param>
    /// <param name="languageTag">Language used in the description.</param>
    public delegate void DisconnectedEventHandler( bool remote, int reasonCode, string description, string languageTag );

    #endregion delegates definitions

    public SSHTransportLayerProtocol( )
    {
      this.StateLockInternal = new object( );
      this.TransmitLockInternal = new object( );
      this.KeyExchangeLockInternal = new object( );
      this.NewKeysLockInternal = new object( );

      // initialize default algorithm factories.
      this.EncryptionAlgorithmFactoryInternal = new DefaultSSHEncryptionAlgorithmFactory( );
      this.CompressionAlgorithmFactoryInternal = new DefaultSSHCompressionAlgorithmFactory( );
      this.DataIntegrityAlgorithmFactoryInternal = new DefaultSSHDataIntegrityAlgorithmFactory( );
      this.KeyExchangeAlgorithmFactoryInternal = new DefaultSSHKeyExchangeAlgorithmFactory( );
      this.PublicKeyAlgorithmFactoryInternal = new DefaultSSHPublicKeyExchangeFactory( );
    }

    #region SSHTransportLayerProtocol Public Members

    public ISSHKeyExchangeAlgorithmFactory KeyExchangeAlgorithmFactory
    {
      get
      {
        return this.KeyExchangeAlgorithmFactoryInternal;
      }
    }

    public ISSHPublicKeyAlgorithmFactory PublicKeyAlgorithmFactory
    {
      get
      {
        return this.PublicKeyAlgorithmFactoryInternal;
      }
    }

    public ISSHEncryptionAlgorithmFactory EncryptionAlgorithmFactory
    {
      get
      {
        return this.EncryptionAlgorithmFactoryInternal;
      }
    }

    public ISSHDataIntegrityAlgorithmFactory DataIntegrityAlgorithmFactory
    {
      get
      {
        return this.DataIntegrityAlgorithmFactoryInternal;
      }
    }

    public ISSHCompressionAlgorithmFactory CompressionAlgorithmFactory
    {
      get
      {
        return this.CompressionAlgorithmFactoryInternal;
      }
    }

    public ISSHKeyExchangeAlgorithm KeyExchangeAlgorithm
    {
      get
      {
        return this.KeyExchangeAlgorithmInternal;
      }
    }

    public ISSHPublicKeyAlgorithm PublicKeyAlgorithm
    {
      get
      {
        return this.PublicKeyAlgorithmInternal;
      }
    }

    public ISSHEncryptionAlgorithm EncryptionAlgorithmClientToServer
    {
      get
      {
        return this.EncryptionAlgorithmClientToServerInternal;
      }
    }

    public ISSHEncryptionAlgorithm EncryptionAlgorithmServerToClient
    {
      get
      {
        return this.EncryptionAlgorithmServerToClientInternal;
      }
    }

    public ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmClientToServer
    {
      get
      {
        return this.DataIntegrityAlgorithmClientToServerInternal;
      }
    }

    public ISSHDataIntegrityAlgorithm DataIntegrityAlgorithmServerToClient
    {
      get
      {
        return this.DataIntegrityAlgorithmServerToClientInternal;
      }
    }

    public ISSHCompressionAlgorithm CompressionAlgorithmClientToServer
    {
      get
      {
        return this.CompressionAlgorithmClientToServerInternal;
      }
    }

    public ISSHCompressionAlgorithm CompressionAlgorithmServerToClient
    {
      get
      {
        return this.CompressionAlgorithmServerToClientInternal;
      }
    }

    public ISSHEncryptionAlgorithm NewEncryptionAlgorithmServerToClient
    {
      get
      {
        return this.NewEncryptionAlgorithmServerToClientInternal;
      }
      set
      {
        this.NewEncryptionAlgorithmServerToClientInternal = value;
      }
    }

    public ISSHDataIntegrityAlgorithm NewDataIntegrityAlgorithmServerToClient
    {
      get
      {
        return this.NewDataIntegrityAlgorithmServerToClientInternal;
      }
      set
      {
        this.NewDataIntegrityAlgorithmServerToClientInternal = value;
      }
    }

    public ISSHCompressionAlgorithm NewCompressionAlgorithmServerToClient
    {
      get
      {
        return this.NewCompressionAlgorithmServerToClientInternal;
      }
      set
      {
        this.NewCompressionAlgorithmServerToClientInternal = value;
      }
    }

    public byte[] NewEncryptionIVServerToClient
    {
      get
      {
        return this.NewEncryptionIVServerToClientInternal;
      }
      set
      {
        this.NewEncryptionIVServerToClientInternal = value;
      }
    }

    public byte[] NewEncryptionKeyServerToClient
    {
      get
      {
        return this.NewEncryptionKeyServerToClientInternal;
      }
      set
      {
        this.NewEncryptionKeyServerToClientInternal = value;
      }
    }

    public byte[] NewIntegrityKeyServerToClient
    {
      get
      {
        return this.NewIntegrityKeyServerToClientInternal;
      }
      set
      {
        this.NewIntegrityKeyServerToClientInternal = value;
      }
    }

    public bool PerformingKeyExchange
    {
      get
      {
        return this.PerformingKeyExchangeInternal;
      }
      protected set
      {
        this.PerformingKeyExchangeInternal = value;
      }
    }

    public object NewKeysLock
    {
      get
      {
        return this.NewKeysLockInternal;
      }
    }

    public EventWaitHandle NewKeysReceivedEvent
    {
      get
      {
        return this.NewKeysReceivedEventInternal;
      }
    }

    public EventWaitHandle NewKeysInstalledEvent
    {
      get
      {
        return this.NewKeysInstalledEventInternal;
      }
    }

    public SSHIdentificationString ClientSSHIdentificationString
    {
      get
      {
        return this.ClientIDStringInternal;
      }
    }

    public SSHIdentificationStringByteReader ServerSSHIdentificationString
    {
      get
      {
        return this.ServerIDStringInternal;
      }
    }

    /////////////////
    // Disconnection
    //
    // A client wanting to close an SSH connection can send a
    // SSH_MSG_DISCONNECT message to the server and disconnect connection.
    //
    // Most of the time, it is not expected to receive a SSH_MSG_DISCONNECT
    // message unless the key exchange fail (no algorithm match).

    public int DisconnectReasonCode
    {
      get
      {
        return this.DisconnectReasonCodeInternal;
      }
      set
      {
        this.DisconnectReasonCodeInternal = value;
      }
    }

    /// <summary>The text description of the reason of the disconnect.</summary>
    public string DisconnectDescription
    {
      get
      {
        return this.DisconnectDescriptionInternal;
      }
      set
      {
        this.DisconnectDescriptionInternal = value;
      }
    }

    // Language is recommended. Note that language tag is not an algorithm,
    // so there is no language tag list. See RFC-3066 for language tags.
    public string DisconnectLanguageTag
    {
      get
      {
        return this.DisconnectLanguageTagInternal;
      }
      set
      {
        this.DisconnectLanguageTagInternal = value;
      }
    }

    public byte[] ExchangeHash
    {
      get
      {
        return this.ExchangeHashInternal;
      }
    }

    #region ISSHSequenceNumberGenerator Members

    int ISSHSequenceNumberGenerator.PacketSequenceNumber
    {
      get
      {
        return this.SendPacketSequenceNumberInternal.Value;
      }
    }

    #endregion ISSHSequenceNumberGenerator Members

    public int SendPacketSequenceNumber
    {
      get
      {
        return this.SendPacketSequenceNumberInternal.Value;
      }
    }

    public int ReceivePacketSequenceNumber
    {
      get
      {
        return this.ReceivePacketSequenceNumberInternal.Value;
      }
    }

    public PerformingKeyExchangeAlgorithmDelegate PerformingKeyExchangeAlgorithm
    {
      get
      {
        return this.PerformingKeyExchangeAlgorithmInternal;
      }
      set
      {
        this.PerformingKeyExchangeAlgorithmInternal = value;
      }
    }
    #endregion SSHTransportLayerProtocol Public Members

    #region SSHProtocol Members

    protected override void DoConnect( SSHConnectionManager connectionManager )
    {
      this.ConnectionManagerInternal = connectionManager;
      this.TraceWriterInternal = connectionManager.TraceWriter;

      SSHIOManager ioManager = connectionManager.IOManager;

      this.EmptyBufferInternal = connectionManager.UtilityManager.EmptyBuffer;
      this.IOManagerInternal = ioManager;
      this.PacketIOManagerInternal = connectionManager.PacketIOManager;

      this.NewKeysReceivedEventInternal = new ManualResetEvent( false );
      this.NewKeysInstalledEventInternal = new ManualResetEvent( false );

      // We start with all algorithms being "none" so that if an exception has occurred during the
      // key exchange, we are still able to send a disconnect message with "no encryption, no
      // compression and no integrity protection".
      this.EncryptionAlgorithmClientToServerInternal = this.EncryptionAlgorithmFactoryInternal.Create( "none" );
      this.EncryptionAlgorithmServerToClientInternal = this.EncryptionAlgorithmFactoryInternal.Create( "none" );
      this.CompressionAlgorithmClientToServerInternal = this.CompressionAlgorithmFactoryInternal.Create( "none" );
      this.CompressionAlgorithmServerToClientInternal = this.CompressionAlgorithmFactoryInternal.Create( "none" );
      this.DataIntegrityAlgorithmClientToServerInternal = this.DataIntegrityAlgorithmFactoryInternal.Create( "none" );
      this.DataIntegrityAlgorithmServerToClientInternal = this.DataIntegrityAlgorithmFactoryInternal.Create( "none" );

      // Start the connection by exchanging protocol versions and comment.
      this.ProtocolVersionExchange( ioManager );

      // transport layer packet register
      this.PacketIOManagerInternal.AddPacketSender( this );
      this.PacketIOManagerInternal.AddPacketReceiver( this );

      this.PacketIOManagerInternal.AddPacketPayloadType<DisconnectPayload>( DisconnectPayload.PacketID,
        this.OnDisconnectPacketReceived, 5 );
      this.PacketIOManagerInternal.AddPacketPayloadType<IgnorePayload>( IgnorePayload.PacketID,
        this.OnIgnorePacketReceived, 5 );

      this.PacketIOManagerInternal.AddPacketPayloadType<UnimplementedPayload>( UnimplementedPayload.PacketID );

      this.PacketIOManagerInternal.AddPacketPayloadType<DebugPayload>( DebugPayload.PacketID,
      this.OnDebugPacketReceived, 5 );

      this.PacketIOManagerInternal.AddPacketPayloadType<ExtensionInformationPayload>(
        ExtensionInformationPayload.PacketID, this.OnExtensionInformationPacketReceived, 5 );

      this.PacketIOManagerInternal.AddPacketPayloadType<KeyExchangeInitializationPayload>( KeyExchangeInitializationPayload.PacketID );
      this.PacketIOManagerInternal.AddPacketPayloadType<NewKeysPayload>( NewKeysPayload.PacketID,
        this.OnNewKeysPacketReceived, 5 );

      this.PacketIOManagerInternal.AddPacketPayloadType<ServiceRequestPayload>( ServiceRequestPayload.PacketID );
      this.PacketIOManagerInternal.AddPacketPayloadType<ServiceAcceptPayload>( ServiceAcceptPayload.PacketID );

      this.PacketIOManagerInternal.AddPacketHandler( ( byte )0, this.OnUnknownPacketReceived, 10 );

      // From this point onward, the packets are encrypted, compressed and integrity protected by the
      // algorithms negociated during the key exchange. The PacketIOManager is redirected to the new
      // IOManager.
      this.PacketIOManagerInternal = connectionManager.ConnectPacketIOManager( );

      if( connectionManager.SendSequenceNumberGenerator == null )
        connectionManager.SendSequenceNumberGenerator = this;
    }

    protected override void DoDisconnect( )
    {
      this.Disconnected = null;
      this.NewKeysReceivedEvent.Set( );
      this.NewKeysInstalledEvent.Set( );

      if( this.DisconnectReasonCode != 0 )
      {
        try
        {
          DisconnectPayload message = new DisconnectPayload( );
          message.ReasonCode = this.DisconnectReasonCode;
          message.Description = this.DisconnectDescription;
          message.LanguageTag = this.DisconnectLanguageTag;

          this.PacketIOManagerInternal.SendPayload( message );
        }
        catch
        {
          // We are disconnecting anyway
        }
      }

      this.PacketIOManagerInternal.RemovePacketHandlers( new PacketHandlerDelegate[]{this.OnUnknownPacketReceived, 
                                                                                    this.OnIgnorePacketReceived, 
                                                                                    this.OnDisconnectPacketReceived });

      byte[] payloadIDs = new byte[] { DisconnectPayload.PacketID,
                                       IgnorePayload.PacketID,
                                       UnimplementedPayload.PacketID,
                                       DebugPayload.PacketID,
                                       KeyExchangeInitializationPayload.PacketID,
                                       30,
                                       31 };

      this.PacketIOManagerInternal.RemovePacketPayloadTypes( payloadIDs );

      // Make sure to change PacketSequenceNumber to be generated by connection manager before disconnect PacketIOManager.
      this.ConnectionManagerInternal.SendSequenceNumberGenerator = null;
      this.ConnectionManagerInternal.DisconnectPacketIOManager( );

      this.NewKeysReceivedEventInternal.Close( );
      this.NewKeysReceivedEventInternal = null;
      this.NewKeysInstalledEventInternal.Close( );
      this.NewKeysInstalledEventInternal = null;

      this.ClientIDStringInternal = null;
      this.ServerIDStringInternal = null;

      this.PacketIOManagerInternal = null;
      this.IOManagerInternal = null;
      this.ConnectionManagerInternal = null;
      this.TraceWriterInternal = null;
    }

    #endregion SSHProtocol Members

    #region Transport protocol initialization routines

    // Both parties must start by sending the identification string
    // Both parties may also send an arbitrary number of lines before their identification string
    // This implementation doesn't send any lines before its identification string and
    // will ignore any line sent by the server before its identification string.
    public void ProtocolVersionExchange( SSHIOManager ioManager )
    {
      Stream inStream = ioManager.InputStream;
      Stream outStream = ioManager.OutputStream;
      SSHIdentificationString clientIDString = new SSHIdentificationString( );
      SSHIdentificationStringByteReader serverIDString;

      serverIDString = new SSHIdentificationStringByteReader( this.TraceWriterInternal );

      int receiveTimeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;
      int? oldReadTimeout;
      int? oldWriteTimeout;

      // Store the current read/write timeout.
      // Then configure the stream with the fixed receive payload timeout from the connection manager.
      // This prevents the connection from hanging when the server is not responding to the agent connection attempt.
      try
      {
        oldReadTimeout = inStream.ReadTimeout;
        inStream.ReadTimeout = receiveTimeout;
      }
      catch( System.InvalidOperationException )
      {
        oldReadTimeout = null;
      }

      try
      {
        oldWriteTimeout = inStream.WriteTimeout;
        inStream.WriteTimeout = receiveTimeout;
      }
      catch( System.InvalidOperationException )
      {
        oldWriteTimeout = null;
      }

      try
      {
        try
        {
          this.TraceWriterInternal.WriteLine( "ProtocolVersionExchange() sends: {0}", clientIDString.ToString( ) );

          // Sending my version string.
          clientIDString.WriteTo( outStream );
          outStream.Flush( );
        }
        catch( SSHTimeoutException )
        {
          this.TraceWriterInternal.WriteLine( "ProtocolVersionExchange() times out after {0}ms while sending data", receiveTimeout );
          throw;
        }
        catch( Exception x )
        {
          throw new SSHIdentificationStringException( "An exception occurred while sending the SSH Identification string to the server. See the InnerException for details.", x );
        }

        try
        {
          serverIDString.ProcessStream( inStream );
        }
        catch( SSHTimeoutException )
        {
          this.TraceWriterInternal.WriteLine( "ProtocolVersionExchange() times out after {0}ms waiting for data", receiveTimeout );
          throw;
        }
        catch( Exception x )
        {
          throw new SSHIdentificationStringException( "An exception occurred while receiving the SSH Identification string from the server. It might not be a SSH server. See the InnerException for details.", x );
        }
      }
      finally
      {
        if( oldReadTimeout.HasValue )
        {
          inStream.ReadTimeout = oldReadTimeout.Value;
        }

        if( oldWriteTimeout.HasValue )
        {
          inStream.WriteTimeout = oldWriteTimeout.Value;
        }
      }

      this.TraceWriterInternal.WriteLine( "ProtocolVersionExchange() received: {0}", serverIDString.ToString( ) );

      // An exception occurred while reading the identification string.
      if( serverIDString.State != SSHIdentificationStringByteReader.ReaderState.Ended )
        throw new SSHIdentificationStringException( "An SSH Identification String was not found in the data received from the server." );

      String protocolVersion = serverIDString.ProtocolVersion;

      // We only accept "2.0" or "1.99" version. Otherwise, we throw an exception.
      if( ( protocolVersion.Equals( "2.0" ) == false ) && ( protocolVersion.Equals( "1.99" ) == false ) )
        throw new UnsupportedSSHProtocolException( protocolVersion, "2.0" );

      // client Identification String is used to perform the key exchange
      this.ClientIDStringInternal = clientIDString;
      // server Identification String is also used to perform the key exchange
      this.ServerIDStringInternal = serverIDString;
    }

    #endregion Transport protocol initialization routines

    public void KeyExchange( out byte[] sharedSecret, out byte[] exchangeHash, out ISSHKeyExchangeAlgorithm keyExchangeAlgorithm,
      out ISSHPublicKeyAlgorithm publicKeyAlgorithm, out ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer,
      out ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient, out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer,
      out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient, out ISSHCompressionAlgorithm compressionAlgorithmClientToServer,
      out ISSHCompressionAlgorithm compressionAlgorithmServerToClient )
    {
      this.KeyExchange( null, out sharedSecret, out exchangeHash, out keyExchangeAlgorithm, out publicKeyAlgorithm, out encryptionAlgorithmClientToServer,
        out encryptionAlgorithmServerToClient, out dataIntegrityAlgorithmClientToServer, out dataIntegrityAlgorithmServerToClient,
        out compressionAlgorithmClientToServer, out compressionAlgorithmServerToClient );
    }

    public void KeyExchange( KeyExchangeInitializationPayload serverKeyExchangeInitialization, out byte[] sharedSecret, out byte[] exchangeHash,
      out ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, out ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      out ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer, out ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
      out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer, out ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
      out ISSHCompressionAlgorithm compressionAlgorithmClientToServer, out ISSHCompressionAlgorithm compressionAlgorithmServerToClient )
    {
      SSHPacketIOManager packetIOManager = this.ConnectionManager.PacketIOManager;
      //////////////
      // Key Exchange Begin

      // So that we won't receive any messages other than the key exchange packet
      packetIOManager.RemovePacketHandlers( new PacketHandlerDelegate[] { this.OnKeyReExchangeReceived } );

      // So we will be able to unblock if we receive new keys while waiting for the key exchange initialization.
      this.NewKeysReceivedEvent.Reset( );
      this.NewKeysInstalledEvent.Reset( );

      // -------------------
      // Negociating phase
      //
      // We begin by sending the key exchange init packet with all our information:
      // List of supported algorithms for the key exchange, the public key scheme, the
      // encryption scheme for server to client and client to server, the hmac scheme
      // for server to client and client to server and the compression algorithms.

      KeyExchangeInitializationPayload serverInitialization = serverKeyExchangeInitialization;
      KeyExchangeInitializationPayload clientInitialization = this.FillKeyExchangeInitializationPayload( );

      this.TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.KeyExchange() sends key exchange initialization packet:\r\n" +
        "  - key exchange: {0}\r\n" +
        "  - public key: {1}\r\n" +
        "  - encryption client to server: {2}\r\n" +
        "  - encryption server to client: {3}\r\n" +
        "  - mac client to server: {4}\r\n" +
        "  - mac server to client: {5}\r\n" +
        "  - compression client to server: {6}\r\n" +
        "  - compression server to client: {7}",
          SSHNameList.ToString( clientInitialization.KeyExchangeAlgorithms ),
          SSHNameList.ToString( clientInitialization.ServerHostKeyAlgorithms ),
          SSHNameList.ToString( clientInitialization.EncryptionAlgorithmsClientToServer ),
          SSHNameList.ToString( clientInitialization.EncryptionAlgorithmsServerToClient ),
          SSHNameList.ToString( clientInitialization.MacAlgorithmsClientToServer ),
          SSHNameList.ToString( clientInitialization.MacAlgorithmsServerToClient ),
          SSHNameList.ToString( clientInitialization.CompressionAlgorithmsClientToServer ),
          SSHNameList.ToString( clientInitialization.CompressionAlgorithmsServerToClient ) );

      lock( this.StateLockInternal )
      {
        lock( this.TransmitLockInternal )
        {
          packetIOManager.SendPayload( clientInitialization );
          this.PerformingKeyExchangeInternal = true;
          this.AcquireKeyExchangeLock( );
        }
      }

      // From RFC-4253:
      // "The key exchange produces two values: a shared secret K, and an
      // exchange hash H.  Encryption keys MUST be computed as HASH of a
      // known value and K, as described below. K is encoded as mpint and
      // "sent as such"."
      // "Key exchange will proceed differently depending on the method:
      // - Key Exchange Method 1:
      //   1. C generates a random number x (1 < x < q) and computes e = g^x mod p.
      //      C sends e to S.
      //   2. S generates a random number y (0 < y < q) and computes f = g^y mod p.
      //      S receives e.  It computes K = e^y mod p, H = hash(V_C || V_S || I_C
      //      || I_S || K_S || e || f || K), (these elements are encoded according
      //      to their types; see below) and signature s on H with its private host
      //      key.  S sends (K_S || f || s) to C.  The signing operation may involve a
      //      second hashing operation.
      //   3. C verifies that K_S really is the host key for S (eg, using
      //      certificates or a local database).  C is also allowed to accept the
      //      key without verification; however, doing so will render the protocol
      //      insecure against active attacks (but may be desirable for practical
      //      reasons in the short term in many environments).  C then computes K =
      //      f^x mod p, H = hash(V_C || V_S || I_C || I_S|| K_S || e || f || K), and
      //      verifies the signature s on H."
      //
      // This could be repeated for as many times as there is a key re-exchange. In progress algorithm
      // transition happens before receiving new key initialization packet. It means that when we
      // receive a new keys packet from server while waiting for the new key initialization packet
      // we were waiting, this is where we are going to handle it, we are going to use new incoming
      // encryption algorithms, data integrity checksum algorithms and compression algorithms.

      if( ( object )serverInitialization == null)
      {
        // Listen for server key exchange initialization
        serverInitialization = packetIOManager.ReceivePayload<KeyExchangeInitializationPayload>( );
      }

      this.TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.KeyExchange() received key exchange initialization packet:\r\n" +
        "  - key exchange: {0}\r\n" +
        "  - public key: {1}\r\n" +
        "  - encryption client to server: {2}\r\n" +
        "  - encryption server to client: {3}\r\n" +
        "  - mac client to server: {4}\r\n" +
        "  - mac server to client: {5}\r\n" +
        "  - compression client to server: {6}\r\n" +
        "  - compression server to client: {7}\r\n" +
        "  - first key exchange packet follows: {8}",
          SSHNameList.ToString( serverInitialization.KeyExchangeAlgorithms ),
          SSHNameList.ToString( serverInitialization.ServerHostKeyAlgorithms ),
          SSHNameList.ToString( serverInitialization.EncryptionAlgorithmsClientToServer ),
          SSHNameList.ToString( serverInitialization.EncryptionAlgorithmsServerToClient ),
          SSHNameList.ToString( serverInitialization.MacAlgorithmsClientToServer ),
          SSHNameList.ToString( serverInitialization.MacAlgorithmsServerToClient ),
          SSHNameList.ToString( serverInitialization.CompressionAlgorithmsClientToServer ),
          SSHNameList.ToString( serverInitialization.CompressionAlgorithmsServerToClient ),
          serverInitialization.FirstKeyExchangePacketFollows );

      // Choose the exchange algorithms according to our preference and the server preference.
      keyExchangeAlgorithm = this.ChooseKeyExchangeAlgorithm( clientInitialization, serverInitialization );
      publicKeyAlgorithm = this.ChoosePublicKeyAlgorithm( clientInitialization, serverInitialization );
      encryptionAlgorithmClientToServer = this.ChooseEncryptionAlgorithmClientToServer( clientInitialization, serverInitialization );
      encryptionAlgorithmServerToClient = this.ChooseEncryptionAlgorithmServerToClient( clientInitialization, serverInitialization );
      dataIntegrityAlgorithmClientToServer =
        this.ChooseDataIntegrityAlgorithmClientToServer( clientInitialization, serverInitialization, encryptionAlgorithmClientToServer as IDataIntegrityAlgorithmOverride );
      dataIntegrityAlgorithmServerToClient =
        this.ChooseDataIntegrityAlgorithmServerToClient( clientInitialization, serverInitialization, encryptionAlgorithmServerToClient as IDataIntegrityAlgorithmOverride );
      compressionAlgorithmClientToServer = this.ChooseCompressionAlgorithmClientToServer( clientInitialization, serverInitialization );
      compressionAlgorithmServerToClient = this.ChooseCompressionAlgorithmServerToClient( clientInitialization, serverInitialization );


      this.OnAlgorithmsNegotiated( keyExchangeAlgorithm, publicKeyAlgorithm,
        encryptionAlgorithmClientToServer, encryptionAlgorithmServerToClient,
        dataIntegrityAlgorithmClientToServer, dataIntegrityAlgorithmServerToClient,
        compressionAlgorithmClientToServer, compressionAlgorithmServerToClient );

      this.TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.KeyExchange() performs key exchange:\r\n  - key exchange: {0}\r\n  - public key: {1}",
        keyExchangeAlgorithm, publicKeyAlgorithm );

      if( this.PerformingKeyExchangeAlgorithm != null )
      {
        this.PerformingKeyExchangeAlgorithm(
          this,
          serverKeyExchangeInitialization,
          keyExchangeAlgorithm,
          publicKeyAlgorithm,
          encryptionAlgorithmClientToServer,
          encryptionAlgorithmServerToClient,
          dataIntegrityAlgorithmClientToServer,
          dataIntegrityAlgorithmServerToClient,
          compressionAlgorithmClientToServer,
          compressionAlgorithmServerToClient );
      }

      byte[] exchangeHashSignature;
      keyExchangeAlgorithm.PerformKeyExchange(
        this,
        packetIOManager,
        clientInitialization,
        serverInitialization,
        publicKeyAlgorithm,
        out sharedSecret,
        out exchangeHash,
        out exchangeHashSignature );
    }

    public void UseNewKeysClientToServer( SSHPacketIOManager packetIOManager, byte[] sharedSecret, byte[] exchangeHash,
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      ISSHEncryptionAlgorithm encryptionAlgorithm, ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm,
      ISSHCompressionAlgorithm compressionAlgorithm, byte[] ivClientToServer, byte[] encryptionKeyClientToServer,
      byte[] integrityKeyClientToServer )
    {
      this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.UseNewKeysClientToServer()" );

      // We send the "new keys" packet to the server. The following client to server packets will be
      // encrypted, compressed and integrity protected with the new algorithms.
      NewKeysPayload newKeys = new NewKeysPayload( );
      packetIOManager.SendPayload( newKeys );

      if( this.KeyExchangeAlgorithmInternal != null )
        ( ( IDisposable )this.KeyExchangeAlgorithmInternal ).Dispose( );
      this.KeyExchangeAlgorithmInternal = keyExchangeAlgorithm;

      this.PublicKeyAlgorithmInternal = publicKeyAlgorithm;
      this.ExchangeHashInternal = exchangeHash;
      this.SharedSecretInternal = sharedSecret;

      // Initial IV and encryption key generation for client-to-server.
      ICryptoTransform encryptor;
      SymmetricAlgorithm encryptionAlgorithmTypeClient = encryptionAlgorithm.EncryptionAlgorithm;
      int encryptionKeySize = encryptionAlgorithmTypeClient.KeySize;
      int encryptionIVSize = encryptionAlgorithm.IVSize;

      // Initial IV: IV_C2S = HASH (K || H || "A" || session_id)
      byte[] encryptionIVClientToServer = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, ivClientToServer, encryptionIVSize );

      // Encryption key: Key_C2S = HASH (K || H || "C" || session_id)
      byte[] encryptionKeyClientToServerComputed = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, encryptionKeyClientToServer, encryptionKeySize );

      encryptor = encryptionAlgorithmTypeClient.CreateEncryptor( encryptionKeyClientToServerComputed, encryptionIVClientToServer );
      encryptionAlgorithm.CurrentTransform = encryptor;

      // Initial Integrity key generation for client-to-server.
      KeyedHashAlgorithm macAlgorithmClientToServer = dataIntegrityAlgorithm.DataIntegrityAlgorithm;
      encryptionKeySize = dataIntegrityAlgorithm.KeyLength * 8;

      // integrity key from client: HMAC_KEY_C2S = HASH (K || H || "E" || session_id)
      byte[] integrityKeyClientToServerComputed = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, integrityKeyClientToServer, encryptionKeySize );

      macAlgorithmClientToServer.Key = integrityKeyClientToServerComputed;

      // When all the security algorithms are negotiated and setup,
      // we can replace the current ones.
      if( this.EncryptionAlgorithmClientToServerInternal != null )
        ( ( IDisposable )this.EncryptionAlgorithmClientToServerInternal ).Dispose( );
      this.EncryptionAlgorithmClientToServerInternal = encryptionAlgorithm;

      if( this.DataIntegrityAlgorithmClientToServerInternal != null )
        ( ( IDisposable )this.DataIntegrityAlgorithmClientToServerInternal ).Dispose( );
      this.DataIntegrityAlgorithmClientToServerInternal = dataIntegrityAlgorithm;

      if( this.CompressionAlgorithmClientToServerInternal != null )
        ( ( IDisposable )this.CompressionAlgorithmClientToServerInternal ).Dispose( );
      this.CompressionAlgorithmClientToServerInternal = compressionAlgorithm;

      // State safe exchange
      lock( this.StateLockInternal )
      {
        this.PacketIOManagerInternal.AddPacketHandler( KeyExchangeInitializationPayload.PacketID, this.OnKeyReExchangeReceived, 10 );
        this.PerformingKeyExchangeInternal = false;
        this.ReleaseKeyExchangeLock( );
      }
    }

    public void UseNewKeysServerToClient( byte[] sharedSecret, byte[] exchangeHash,
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, ISSHEncryptionAlgorithm encryptionAlgorithm,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm,
      ISSHCompressionAlgorithm compressionAlgorithm, byte[] iv, byte[] encryptionKey, byte[] integrityKey )
    {
      this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.UseNewKeysServerToClient()" );

      // State safe exchange
      // Initial IV and encryption key generation for server-to-client.
      ICryptoTransform decryptor;
      SymmetricAlgorithm encryptionAlgorithmType = encryptionAlgorithm.EncryptionAlgorithm;
      int encryptionKeySize = encryptionAlgorithmType.KeySize;
      int encryptionIVSize = encryptionAlgorithm.IVSize;

      // Initial IV: IV_S2C = HASH (K || H || "B" || session_id)
      byte[] encryptionIVServerToClient = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, iv, encryptionIVSize );

      // Encryption key: Key_S2C = HASH (K || H || "D" || session_id)
      byte[] encryptionKeyServerToClient = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, encryptionKey, encryptionKeySize );

      decryptor = encryptionAlgorithmType.CreateDecryptor( encryptionKeyServerToClient, encryptionIVServerToClient );
      encryptionAlgorithm.CurrentTransform = decryptor;

      // Initial Integrity key generation for server-to-client.
      KeyedHashAlgorithm macAlgorithmServerToClient = dataIntegrityAlgorithm.DataIntegrityAlgorithm;
      encryptionKeySize = dataIntegrityAlgorithm.KeyLength * 8;

      // integrity key from server: HMAC_KEY_S2C = HASH (K || H || "F" || session_id)
      byte[] integrityKeyServerToClientComputed = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, integrityKey, encryptionKeySize );

      macAlgorithmServerToClient.Key = integrityKeyServerToClientComputed;

      // At this point, we received a "new keys" packet from the server. There is nothing for us
      // to do at this point but to change our algorithms for server to client communication.
      if( this.EncryptionAlgorithmServerToClientInternal != null )
        ( ( IDisposable )this.EncryptionAlgorithmServerToClientInternal ).Dispose( );
      this.EncryptionAlgorithmServerToClientInternal = encryptionAlgorithm;

      if( this.DataIntegrityAlgorithmServerToClientInternal != null )
        ( ( IDisposable )this.DataIntegrityAlgorithmServerToClientInternal ).Dispose( );
      this.DataIntegrityAlgorithmServerToClientInternal = dataIntegrityAlgorithm;

      if( this.CompressionAlgorithmServerToClientInternal != null )
        ( ( IDisposable )this.CompressionAlgorithmServerToClientInternal ).Dispose( );
      this.CompressionAlgorithmServerToClientInternal = compressionAlgorithm;
    }

    public void UseNewKeys( byte[] sharedSecret, byte[] exchangeHash,
      ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, ISSHEncryptionAlgorithm encryptionAlgorithm,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithm,
      ISSHCompressionAlgorithm compressionAlgorithm, byte[] iv, byte[] encryptionKey, byte[] integrityKey )
    {
      // The IV is fitted to the IV size and the encryption key to the key size.
      ICryptoTransform encryptor;
      SymmetricAlgorithm encryptionAlgorithmType = encryptionAlgorithm.EncryptionAlgorithm;
      int encryptionKeySize = encryptionAlgorithmType.KeySize;
      int encryptionIVSize = encryptionAlgorithm.IVSize;

      byte[] fittedIV = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, iv, encryptionIVSize );

      byte[] fittedKey = this.FitKey( keyExchangeAlgorithm, sharedSecret, exchangeHash, encryptionKey, encryptionKeySize );

      encryptor = encryptionAlgorithmType.CreateEncryptor( fittedKey, fittedIV );
      encryptionAlgorithm.CurrentTransform = encryptor;
    }

    // Key "fitting" algorithm specified in RFC4253, section 7.2
    public byte[] FitKey( ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, byte[] sharedSecret, byte[] exchangeHash, byte[] key, int targetSize )
    {
      byte[] final;
      int keySize = key.Length;
      targetSize >>= 3;

      if( targetSize != 0 )
      {
        if( keySize > targetSize )
        {
          final = new byte[ targetSize ];
          Buffer.BlockCopy( key, 0, final, 0, targetSize );
        }
        else if( keySize < targetSize )
        {
          // Algorithm for "fitting" keys (section 7.2 of SSH Transport Layer Protocol):
          //   HASH = hash function to use for the exchange
          //   K    = shared secret
          //   H    = session identifier
          //   key  = a random key

          //   n = target key length / hash digest byte length
          //   final = HASH(K || H || key)
          //   if (n > 1)
          //     forEach i = 1 to n
          //       HASH(K || H || key || final)
          //       final += partialdigest(i)
          byte[][] keys = new byte[ targetSize / keySize ][ ];
          int numKeys = 0;
          int numKeyBytes = 0;
          int bytesLeftToFill = targetSize;
          final = new byte[ targetSize ];

          using( HashAlgorithm keyExchangeHash = keyExchangeAlgorithm.CreateHashAlgorithm( ) )
          {
            int bytesToCopy;
            int keyCount = 0;

            while( true )
            {
              bytesToCopy = Math.Min( bytesLeftToFill, key.Length );
              Buffer.BlockCopy( key, 0, final, numKeyBytes, bytesToCopy );
              numKeyBytes += keySize;
              bytesLeftToFill -= bytesToCopy;

              if( bytesLeftToFill <= 0 )
                break;

              keys[ keyCount ] = key;
              numKeys++;

              keyExchangeHash.Initialize( );
              using( CryptoStream hashStream = new CryptoStream( Stream.Null, keyExchangeHash, CryptoStreamMode.Write ) )
              {
                SSHMPInt.Write( sharedSecret, hashStream );
                hashStream.Write( exchangeHash, 0, exchangeHash.Length );

                keyCount = 0;
                for( ; keyCount < numKeys; keyCount++ )
                {
                  hashStream.Write( keys[ keyCount ], 0, keys[ keyCount ].Length );
                }
              }
              key = keyExchangeHash.Hash;
            }
          }
        }
        else
        {
          final = key;
        }
      }
      else
      {
        final = null;
      }

      return final;
    }


    public void RequestService( String serviceName )
    {
      ServiceRequestPayload message = new ServiceRequestPayload( );
      message.ServiceName = serviceName;

      this.TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.RequestService(): '{0}'", serviceName );
      this.PacketIOManagerInternal.SendPayload( message );

      ServiceAcceptPayload acceptPayload = this.PacketIOManagerInternal.ReceivePayload<ServiceAcceptPayload>( );

      this.TraceWriterInternal.WriteLine( "SSHTransportLayerProtocol.RequestService(): service '{0}' accepted", acceptPayload.ServiceName );
    }

    #region KeyExchange Algorithm Selection Routines
    // Kex_init should list the algorithms in order of preference starting with the
    // most preferred to the least preferred.
    // Each algorithm on the client-to-server stream (ie. client->server and server->client)
    // MUST be chosen in the validated order of preference on the client stream.
    // This implementation follows what OpenSSH does with only one important difference:
    //   In OpenSSH, when the server is making the algorithm choice, the server stream
    //   order of preference (ie. client->server and server->client)
    //   is follow to choose the algorithm IF the client stream is empty.
    //   This implementation will follow the same behaviour when the server
    //   is effectively making the algorithm choice.
    protected virtual KeyExchangeInitializationPayload FillKeyExchangeInitializationPayload( )
    {
      return SSHTransportLayerProtocol.DefaultFillKeyExchangeInitializationPayload( this );
    }

    protected static KeyExchangeInitializationPayload DefaultFillKeyExchangeInitializationPayload( ISSHTransportLayerProtocol transportLayerProtocol )
    {
      SSHConnectionManager connectionManager = transportLayerProtocol.ConnectionManager;
      RandomNumberGenerator randomNumberGenerator = connectionManager.UtilityManager.RandomNumberGenerator;
      IEnumerable<string> keyExchangeAlgorithmList = connectionManager.KeyExchangeAlgorithmList;
      IEnumerable<string> publicKeyAlgorithmList = connectionManager.PublicKeyAlgorithmList;
      IEnumerable<string> encryptionAlgorithmListClientToServer = connectionManager.EncryptionAlgorithmListClientToServer;
      IEnumerable<string> encryptionAlgorithmListServerToClient = connectionManager.EncryptionAlgorithmListServerToClient;
      IEnumerable<string> dataIntegrityAlgorithmListClientToServer = connectionManager.DataIntegrityAlgorithmListClientToServer;
      IEnumerable<string> dataIntegrityAlgorithmListServerToClient = connectionManager.DataIntegrityAlgorithmListServerToClient;
      IEnumerable<string> compressionAlgorithmListClientToServer = connectionManager.CompressionAlgorithmListClientToServer;
      IEnumerable<string> compressionAlgorithmListServerToClient = connectionManager.CompressionAlgorithmListServerToClient;
      IEnumerable<string> languagesClientToServer = connectionManager.LanguagesListClientToServer;
      IEnumerable<string> languagesServerToClient = connectionManager.LanguagesListServerToClient;

      KeyExchangeInitializationPayload initialization = new KeyExchangeInitializationPayload(
        randomNumberGenerator,
        keyExchangeAlgorithmList,
        publicKeyAlgorithmList,
        encryptionAlgorithmListClientToServer,
        encryptionAlgorithmListServerToClient,
        dataIntegrityAlgorithmListClientToServer,
        dataIntegrityAlgorithmListServerToClient,
        compressionAlgorithmListClientToServer,
        compressionAlgorithmListServerToClient,
        languagesClientToServer,
        languagesServerToClient );

      return initialization;
    }

    protected virtual ISSHKeyExchangeAlgorithm ChooseKeyExchangeAlgorithm( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      ISSHKeyExchangeAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseKeyExchangeAlgorithm( this, client, server );

      if( algorithm == null )
        throw new SSHKeyExchangeException( "ChooseKeyExchangeAlgorithm()", client.KeyExchangeAlgorithms, server.KeyExchangeAlgorithms );

      return algorithm;
    }

    protected static ISSHKeyExchangeAlgorithm DefaultChooseKeyExchangeAlgorithm( ISSHTransportLayerProtocol protocol, KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      foreach( string keyExchangeClient in client.KeyExchangeAlgorithms )
      {
        foreach( string keyExchangeServer in server.KeyExchangeAlgorithms )
        {
          if( String.CompareOrdinal( keyExchangeClient, keyExchangeServer ) == 0 )
          {
            // return as soon as we have a algorithm
            return protocol.KeyExchangeAlgorithmFactory.Create( keyExchangeClient );
          }
        }
      }

      return null;
    }

    protected virtual ISSHPublicKeyAlgorithm ChoosePublicKeyAlgorithm( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      IEnumerable<string> clientList = client.ServerHostKeyAlgorithms;
      IEnumerable<string> serverList = server.ServerHostKeyAlgorithms;

      Exception exception;
      ISSHPublicKeyAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<ISSHPublicKeyAlgorithm>( this.PublicKeyAlgorithmFactory, clientList, serverList, out exception );

      if( exception != null)
        throw new SSHKeyExchangeException( "ChoosePublicKeyAlgorithm()", clientList, serverList, exception );

      return algorithm;
    }

    protected virtual ISSHEncryptionAlgorithm ChooseEncryptionAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      IEnumerable<string> clientList = client.EncryptionAlgorithmsClientToServer;
      IEnumerable<string> serverList = server.EncryptionAlgorithmsClientToServer;

      Exception exception;
      ISSHEncryptionAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<ISSHEncryptionAlgorithm>( this.EncryptionAlgorithmFactory, clientList, serverList, out exception );

      if( exception != null )
        throw new SSHKeyExchangeException( "ChooseEncryptionAlgorithmClientToServer()", clientList, serverList, exception );

      return algorithm;
    }

    protected virtual ISSHEncryptionAlgorithm ChooseEncryptionAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      IEnumerable<string> clientList = client.EncryptionAlgorithmsServerToClient;
      IEnumerable<string> serverList = server.EncryptionAlgorithmsServerToClient;

      Exception exception;
      ISSHEncryptionAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<ISSHEncryptionAlgorithm>( this.EncryptionAlgorithmFactory, clientList, serverList, out exception );

      if( exception != null )
        throw new SSHKeyExchangeException( "ChooseEncryptionAlgorithmServerToClient()", clientList, serverList, exception );

      return algorithm;
    }

    protected virtual ISSHDataIntegrityAlgorithm ChooseDataIntegrityAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server, IDataIntegrityAlgorithmOverride dataIntegrityAlgorithmOverride )
    {
      ISSHDataIntegrityAlgorithm algorithm;
      ISSHDataIntegrityAlgorithmFactory dataIntegrityAlgorithmFactory = this.DataIntegrityAlgorithmFactory;
      if( dataIntegrityAlgorithmOverride == null )
      {
        IEnumerable<string> clientList = client.MacAlgorithmsClientToServer;
        IEnumerable<string> serverList = server.MacAlgorithmsClientToServer;

        Exception exception;
        algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm( dataIntegrityAlgorithmFactory, clientList, serverList, out exception );

        if( exception != null )
          throw new SSHKeyExchangeException( "ChooseDataIntegrityAlgorithmClientToServer()", clientList, serverList, exception );
      }
      else
      {
        String algorithmName = dataIntegrityAlgorithmOverride.DataIntegrityAlgorithmOverride;
        algorithm = dataIntegrityAlgorithmFactory.Create( algorithmName );

        if( algorithm == null )
          throw new SSHAlgorithmFactoryException( dataIntegrityAlgorithmFactory.GetType( ), algorithmName );
      }

      return algorithm;
    }

    protected virtual ISSHDataIntegrityAlgorithm ChooseDataIntegrityAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server, IDataIntegrityAlgorithmOverride dataIntegrityAlgorithmOverride )
    {
      ISSHDataIntegrityAlgorithm algorithm;
      ISSHDataIntegrityAlgorithmFactory dataIntegrityAlgorithmFactory = this.DataIntegrityAlgorithmFactory;
      if( dataIntegrityAlgorithmOverride == null )
      {
        IEnumerable<string> clientList = client.MacAlgorithmsServerToClient;
        IEnumerable<string> serverList = server.MacAlgorithmsServerToClient;

        Exception exception;
        algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm( dataIntegrityAlgorithmFactory, clientList, serverList, out exception );

        if( exception != null )
          throw new SSHKeyExchangeException( "ChooseDataIntegrityAlgorithmServerToClient()", clientList, serverList, exception );
      }
      else
      {
        String algorithmName = dataIntegrityAlgorithmOverride.DataIntegrityAlgorithmOverride;
        algorithm = dataIntegrityAlgorithmFactory.Create( algorithmName );

        if( algorithm == null )
          throw new SSHAlgorithmFactoryException( dataIntegrityAlgorithmFactory.GetType( ), algorithmName );
      }

      return algorithm;
    }

    protected virtual ISSHCompressionAlgorithm ChooseCompressionAlgorithmClientToServer( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      IEnumerable<string> clientList = client.CompressionAlgorithmsClientToServer;
      IEnumerable<string> serverList = server.CompressionAlgorithmsClientToServer;

      Exception exception;
      ISSHCompressionAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<ISSHCompressionAlgorithm>( this.CompressionAlgorithmFactory, clientList, serverList, out exception );

      if( exception != null )
        throw new SSHKeyExchangeException( "ChooseCompressionAlgorithmClientToServer()", clientList, serverList, exception );

      return algorithm;
    }

    protected virtual ISSHCompressionAlgorithm ChooseCompressionAlgorithmServerToClient( KeyExchangeInitializationPayload client, KeyExchangeInitializationPayload server )
    {
      IEnumerable<string> clientList = client.CompressionAlgorithmsServerToClient;
      IEnumerable<string> serverList = server.CompressionAlgorithmsServerToClient;

      Exception exception;
      ISSHCompressionAlgorithm algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<ISSHCompressionAlgorithm>( this.CompressionAlgorithmFactory, clientList, serverList, out exception );

      if( exception != null )
        throw new SSHKeyExchangeException( "ChooseCompressionAlgorithmServerToClient()", clientList, serverList, exception );

      return algorithm;
    }

    public static string DefaultChooseAlgorithm( IEnumerable<string> clientAlgorithms, IEnumerable<string> serverAlgorithms )
    {
      if( ( clientAlgorithms == null ) || ( serverAlgorithms == null ) )
        return null;

      foreach( string clientAlgorithm in clientAlgorithms )
      {
        foreach( string serverAlgorithm in serverAlgorithms )
        {
          if( String.CompareOrdinal( clientAlgorithm, serverAlgorithm ) == 0 )
          {
            // return as soon as we have a algorithm
            return clientAlgorithm;
          }
        }
      }

      return null;
    }

    public static T DefaultChooseAlgorithm<T>( ISSHAlgorithmFactory<T> factory, IEnumerable<string> clientAlgorithms, IEnumerable<string> serverAlgorithms )
    {
      Exception exception;
      T algorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm<T>( factory, clientAlgorithms, serverAlgorithms, out exception);
      if (exception != null)
        throw exception;

      return algorithm;
    }

    public static T DefaultChooseAlgorithm<T>( ISSHAlgorithmFactory<T> factory, IEnumerable<string> clientAlgorithms, IEnumerable<string> serverAlgorithms, out Exception exception )
    {
      T algorithm = default(T);
      exception = null;

      string chosenAlgorithm = SSHTransportLayerProtocol.DefaultChooseAlgorithm( clientAlgorithms, serverAlgorithms );

      if( factory != null )
      {
        algorithm = factory.Create( chosenAlgorithm );
        if( algorithm == null )
          exception = new SSHAlgorithmFactoryException( factory.GetType( ), chosenAlgorithm );
      }

      return algorithm;
    }
    #endregion KeyExchange Algorithm Selection Routines

    #region IO Methods

    protected bool AcquireKeyExchangeLock( SSHPacket packet )
    {
      bool performingKeyExchange;
      lock( this.StateLockInternal )
      {
        performingKeyExchange = this.PerformingKeyExchangeInternal;
      }

      if( performingKeyExchange == true )
      {
        byte id = packet.OpaquePayload.ID;
        if( id >= 1 && id <= 49 )
          return false; // transport layer messages are not blocked by the key exchange
        else
        {
          this.AcquireKeyExchangeLock( );
          return true;
        }
      }
      else
      {
        return false;
      }
    }

    protected void AcquireKeyExchangeLock( )
    {
      Monitor.Enter( this.KeyExchangeLockInternal );      
    }

    protected void ReleaseKeyExchangeLock( bool locked )
    {
      if( locked == true )
        this.ReleaseKeyExchangeLock( );
    }
    protected void ReleaseKeyExchangeLock( )
    {
      Monitor.Exit( this.KeyExchangeLockInternal );      
    }

    #region ISSHPacketSender Members
    public virtual void WritePacket( IEnumerator<ISSHPacketSender> enumerator, Stream stream, SSHPacket packet, ref int count )
    {
      ISSHTraceWriter traceWriter = this.ConnectionManagerInternal.TraceWriter;

      //--------------------------
      // Key re-exchange support
      // See RFC-4253, §9 note

      bool redoKeyExchangeLock = this.AcquireKeyExchangeLock( packet );
      try
      {
        lock( this.TransmitLockInternal )
        {
          packet.SequenceNumber = this.SendPacketSequenceNumberInternal.Value;

          MemoryStream packetMemoryStream = new MemoryStream( );
          packetMemoryStream.SetLength( PaddingLengthOffset + PaddingLengthSize );
          packetMemoryStream.Seek( PayloadOffset, SeekOrigin.Begin );

          Stream compressionStream = this.CompressionAlgorithmClientToServerInternal.GetCompressionStream( packetMemoryStream );
          ISSHPacketSender packetSender = SSHPacketIOManager.GetNextPacketSender( enumerator ); // 1st transport layer packet sender
          int sent = 0;

          packetSender.WritePacket( enumerator, compressionStream, packet, ref sent );

          ICryptoTransform encryptor = this.EncryptionAlgorithmClientToServerInternal.CurrentTransform;
          IAuthenticatedEncryptionAssociatedDataAlgorithm authenticatedEncryptionAssociatedDataAlgorithm = encryptor as IAuthenticatedEncryptionAssociatedDataAlgorithm;
          IEncryptThenMACAlgorithm encryptThenMACAlgorithm = this.DataIntegrityAlgorithmClientToServerInternal as IEncryptThenMACAlgorithm;

          int cipherBlockSize = this.EncryptionAlgorithmClientToServerInternal.CipherBlockSize;

          Int32 packetLength;
          Byte paddingLength = MinimumPaddingLength;
          Int32 fullPacketLength = 0;
          // calculate the packetLength
          // - If Authenticated Encryption with Associated Data (AEAD) is negotiated, the  packet
          //   length field is not encrypted.
          //
          // - if Encrypt then MAC is negotiated, the packet length field is not encrypted, but is
          //   included in the MAC generation.
          //
          // - Otherwise, the packet length field is encrypted and the MAC
          //   covering the encrypted data is generated.
          if( ( authenticatedEncryptionAssociatedDataAlgorithm == null ) && ( encryptThenMACAlgorithm == null ) )
          {
            packetLength = PacketLengthSize;
          }
          else
          {
            packetLength = 0;
          }

          checked
          {
            try
            {
              fullPacketLength = packetLength + PaddingLengthSize + ( int )sent + paddingLength;
              if( fullPacketLength < MinimumPacketSize )
              {
                Byte toPad = ( Byte )( MinimumPacketSize - fullPacketLength );
                paddingLength += toPad;
                fullPacketLength += toPad;
              }

              // Conditional test
              //   Check the padding length to pad the packet so its length is a multiple of the MAC block size
              Byte blockRemaining = ( Byte )( fullPacketLength % cipherBlockSize );
              if( blockRemaining > 0 )
              {
                // If the packet length is not a multiple of the block size, induce a computed padding
                Byte toPad = ( Byte )( cipherBlockSize - blockRemaining );
                paddingLength += toPad;
              }

              traceWriter.Assert( paddingLength <= MaximumPaddingLength, "paddingLength <= MaximumPaddingLength" );
              traceWriter.Assert( paddingLength >= MinimumPaddingLength, "paddingLength >= MinimumPaddingLength" );
            }
            catch( OverflowException )
            {
            }
          };

          // Generate paddingLength random bytes of padding
          Byte[] padding = new Byte[ paddingLength ];
          this.ConnectionManager.UtilityManager.RandomNumberGenerator.GetBytes( padding );

          // all write to packetMemoryStream
          packetMemoryStream.Write( padding, 0, paddingLength );

          packetLength = ( Int32 )( PaddingLengthSize + sent + paddingLength );

          //------------------------------------
          // Encrypt packet "in-place"

          packetMemoryStream.Seek( 0, SeekOrigin.Begin );
          SSHUInt32.Write( packetLength, packetMemoryStream );
          SSHByte.Write( paddingLength, packetMemoryStream );
          packetMemoryStream.Seek( 0, SeekOrigin.Begin );

          int tempBufferSize = cipherBlockSize * MinimumPacketSize;
          byte[] tempBuffer = new Byte[Math.Max( tempBufferSize, WritePacketBufferSize )];
          int length;
          int dataSize;
          byte[] sequenceNumberBuffer = new Byte[4];
          byte[] computedHash = null;

          HashAlgorithm dataIntegrityAlgorithm = this.DataIntegrityAlgorithmClientToServerInternal.DataIntegrityAlgorithm;
          dataIntegrityAlgorithm.Initialize( );
          SSHUInt32.Write( SendPacketSequenceNumberInternal.Value, sequenceNumberBuffer, 0 );

          dataIntegrityAlgorithm.TransformBlock( sequenceNumberBuffer, 0, 4, sequenceNumberBuffer, 0 );

          if( authenticatedEncryptionAssociatedDataAlgorithm != null )
          {
            length = packetMemoryStream.Read( tempBuffer, 0, 4 );
            authenticatedEncryptionAssociatedDataAlgorithm.BeginAuthenticatedTransform( tempBuffer, 0, length );
          }
          else if( encryptThenMACAlgorithm != null )
          {
            length = packetMemoryStream.Read( tempBuffer, 0, 4 );
            dataIntegrityAlgorithm.TransformBlock( tempBuffer, 0, length, tempBuffer, 0 );
          }

          while( ( length = packetMemoryStream.Read( tempBuffer, 0, tempBufferSize ) ) > 0 )
          {
            if( encryptThenMACAlgorithm == null )
            {
              dataIntegrityAlgorithm.TransformBlock( tempBuffer, 0, length, tempBuffer, 0 );
              encryptor.TransformBlock( tempBuffer, 0, length, tempBuffer, 0 );
            }
            else
            {
              encryptor.TransformBlock( tempBuffer, 0, length, tempBuffer, 0 );
              dataIntegrityAlgorithm.TransformBlock( tempBuffer, 0, length, tempBuffer, 0 );
            }

            packetMemoryStream.Seek( -length, SeekOrigin.Current );
            packetMemoryStream.Write( tempBuffer, 0, length );
          }

          dataIntegrityAlgorithm.TransformFinalBlock( this.EmptyBufferInternal, 0, 0 );
          if( authenticatedEncryptionAssociatedDataAlgorithm == null )
          {
            computedHash = dataIntegrityAlgorithm.Hash;
            dataSize = this.DataIntegrityAlgorithmClientToServerInternal.DigestLength;
          }
          else
          {
            dataSize = authenticatedEncryptionAssociatedDataAlgorithm.AuthenticationTagSize;
            authenticatedEncryptionAssociatedDataAlgorithm.EndAuthenticatedTransform( tempBuffer, 0, dataSize );
            computedHash = tempBuffer;
          }

          // All write to packet.MemoryStreamInternal
          SSHByte.Write( computedHash, 0, dataSize, packetMemoryStream );
          // To prepare for writing to the stream
          packetMemoryStream.Seek( 0, SeekOrigin.Begin );

          // Write buffer to output stream

          while( ( length = packetMemoryStream.Read( tempBuffer, 0, tempBuffer.Length ) ) > 0 )
          {
            // Write packet to output stream
            stream.Write( tempBuffer, 0, length );
          }

          this.SendPacketSequenceNumberInternal.Increment( );

          count += packetLength;
        }
      }
      finally
      {
        this.ReleaseKeyExchangeLock( redoKeyExchangeLock );
      }
    }
    #endregion ISSHPacketSender Members
    
    #region ISSHPacketReceiver Members
    public virtual void ReadPacket( IEnumerator<ISSHPacketReceiver> enumerator, Stream stream, ref int packetLength, ref SSHPacket packet, ref int count )
    {
      ISSHTraceWriter traceWriter = this.ConnectionManagerInternal.TraceWriter;

      // for the packet as stream feature
      ICryptoTransform decryptor = this.EncryptionAlgorithmServerToClientInternal.CurrentTransform;
      IAuthenticatedEncryptionAssociatedDataAlgorithm authenticatedEncryptionAssociatedDataAlgorithm = decryptor as IAuthenticatedEncryptionAssociatedDataAlgorithm;

      IEncryptThenMACAlgorithm encryptThenMACAlgorithm = this.DataIntegrityAlgorithmServerToClientInternal as IEncryptThenMACAlgorithm;
      int cipherBlockSize = this.EncryptionAlgorithmServerToClientInternal.CipherBlockSize;

      HashAlgorithm dataIntegrityAlgorithm = this.DataIntegrityAlgorithmServerToClientInternal.DataIntegrityAlgorithm;
      dataIntegrityAlgorithm.Initialize( );

      Int32 digestLength = this.DataIntegrityAlgorithmServerToClientInternal.DigestLength;
      Byte[] packetSequenceNumber = new Byte[4];

      int receivedPacketSequenceNumber = this.ReceivePacketSequenceNumberInternal.Value;

      SSHUInt32.Write( receivedPacketSequenceNumber, packetSequenceNumber, 0 );
      dataIntegrityAlgorithm.TransformBlock( packetSequenceNumber, 0, packetSequenceNumber.Length, packetSequenceNumber, 0 );

      uint fullPacketLength;
      int readCount;
      int paddingLengthOffset;  // The offset of the padding length in the packet buffer
      int inDecryptedOffset; // Fixed offset in the inDecrypted to deal with the un-encryted length of the packet
      int packetOffset; // A new offset is need as the in stream consumed in the packet length, padding and mac 

      Byte[] inDecrypted;
      Int32 inOffset;

      if( authenticatedEncryptionAssociatedDataAlgorithm == null )
      {
        inOffset = cipherBlockSize;
        paddingLengthOffset = PaddingLengthOffset;
        inDecryptedOffset = PacketLengthSize;
        packetOffset = PayloadOffset;
      }
      else
      {
        inOffset = PacketLengthSize;
        paddingLengthOffset = 0;
        inDecryptedOffset = 0;
        packetOffset = inDecryptedOffset + PaddingLengthSize;
      }

      inDecrypted = new Byte[ inOffset ];

      readCount = this.ReadFull( stream, inDecrypted, 0, inOffset, false ); // ------------------- read, packet length + the rest of cipher block size
      if( readCount < inOffset )
      {
        traceWriter.WriteLine( "SSHTransportLayerProtocol.ReadPacket() incomplete read at {0} bytes.", readCount );
        return;
      }

      if( authenticatedEncryptionAssociatedDataAlgorithm == null && encryptThenMACAlgorithm == null )
      {
        // Decrypt the packet size
        // currently inDecrypted = packetlength + the rest, only packetlength is encrypted
        decryptor.TransformBlock( inDecrypted, 0, cipherBlockSize, inDecrypted, 0 );
      }
      else if( authenticatedEncryptionAssociatedDataAlgorithm != null )
      {
        authenticatedEncryptionAssociatedDataAlgorithm.BeginAuthenticatedTransform( inDecrypted, 0, readCount );
        readCount = 0; //inDecrypted was declared with a size of inOffset so readCount and length are the same in the next section                
      }

      Int32 paddingLength;
      Int32 payloadLength;

      fullPacketLength = ( uint )SSHUInt32.Read( inDecrypted, 0 );

      traceWriter.WriteLine( "SSHTransportLayerProtocol.ReadPacket() {0} bytes (0x{2:X2}{3:X2}{4:X2}{5:X2}). Seq#{1}", fullPacketLength, receivedPacketSequenceNumber,
        inDecrypted[0], inDecrypted[1], inDecrypted[2], inDecrypted[3] );

      if( ( fullPacketLength < PaddingLengthSize ) ||
          ( fullPacketLength > ( uint )( Int32.MaxValue - inDecryptedOffset - digestLength ) ) ||
          ( inDecryptedOffset + ( int )fullPacketLength < readCount ) )
      {
        throw new SSHException( "Invalid packet length on packet #{0}", receivedPacketSequenceNumber );
      }

      packetLength = ( int )fullPacketLength;

      int packetBufferLength = inDecryptedOffset + packetLength;
      byte[] packetBuffer = new Byte[ packetBufferLength + digestLength ];

      System.Buffer.BlockCopy( inDecrypted, 0, packetBuffer, 0, readCount );

      int decryptOffset = readCount; // Will be used for decryption later on
      int decryptLength = packetBufferLength - decryptOffset;

      ReadFull( stream, packetBuffer, decryptOffset, decryptLength ); // ------------------ Read the encrypted blocks after the block size and the mac

      if( encryptThenMACAlgorithm == null )
      {
        // If authenticatedEncryptionAssociatedDataAlgorithm == null && encryptThenMACAlgorithm == null, is true, fullPacketLength has been decrypted so can be bypasses
        // else if authenticatedEncryptionAssociatedDataAlgorithm != null, is true, the data has been consumed by the MAC algorithm
        // now fullPacketLength has been read decrypted and if other encrypted data remains decrypt the rest
        // read more encrypted data for data integrity check

        // Let's decrypt the rest of the packet
        if( decryptLength > 0)
        {
          decryptor.TransformBlock( packetBuffer, decryptOffset, decryptLength, packetBuffer, decryptOffset );
        }

        dataIntegrityAlgorithm.TransformFinalBlock( packetBuffer, 0, packetBufferLength);
      }
      else
      {
        dataIntegrityAlgorithm.TransformFinalBlock( packetBuffer, 0, packetBufferLength );

        decryptOffset = 4; // for the encrypt then MAC, decrypt the remaining but start after the packet length
        decryptLength = packetBufferLength - decryptOffset;
        decryptor.TransformBlock( packetBuffer, decryptOffset, decryptLength, packetBuffer, decryptOffset);
      }

      byte[] computedHash = dataIntegrityAlgorithm.Hash;

      if( authenticatedEncryptionAssociatedDataAlgorithm != null )
      {
        // Decrypt and validate the MAC
        computedHash = new Byte[ digestLength ];
        authenticatedEncryptionAssociatedDataAlgorithm.EndAuthenticatedTransform( computedHash, 0, digestLength );
      }

      // read remaining, read data integrity check
      ReadFull( stream, packetBuffer, packetBufferLength, digestLength );

      // Verify integrity.
      for( int i = 0; i < digestLength; i++ )
      {
        if( packetBuffer[ packetBufferLength + i ] != computedHash[ i ] )
        {
          throw new SSHException( "Data integrity failed on packet #{0}", receivedPacketSequenceNumber );
        }
      }

      // 1st SSH Transport Layer packet use stream partially decrypted in its head and middle bytes
      paddingLength = SSHByte.Read( packetBuffer, paddingLengthOffset );
      if( paddingLength >= fullPacketLength )
      {
        throw new SSHException( "Invalid padding length on packet #{0}", receivedPacketSequenceNumber );
      }
      payloadLength = ( int )fullPacketLength - paddingLength - 1;

      MemoryStream packetStream = new MemoryStream( packetBuffer, packetOffset, payloadLength, false );
      Stream decompressionStream = this.CompressionAlgorithmServerToClientInternal.GetCompressionStream( packetStream );

      // 1st transport layer packet receiver
      ISSHPacketReceiver packetReceiver = SSHPacketIOManager.GetNextPacketReceiver( enumerator );

      int skip = 0;
      int read = payloadLength;

      packetReceiver.ReadPacket( enumerator, decompressionStream, ref read, ref packet, ref skip );

      if( packet != null )
      {
        packet.SequenceNumber = this.ReceivePacketSequenceNumberInternal.Value;
        this.ReceivePacketSequenceNumberInternal.Increment( );
      }
    }

    protected int ReadFull( Stream stream, byte[] buffer, int offset, int toRead )
    {
      return ReadFull( stream, buffer, offset, toRead, true );
    }

    protected int ReadFull( Stream stream, byte[] buffer, int offset, int toRead, bool throwException )
    {
      int read;
      int readTotal = 0;
      while( toRead > 0 )
      {
        read = stream.Read( buffer, offset, toRead );
        if( read <= 0 )
        {
          if( throwException == true )
          {
            throw new EndOfStreamException( );
          }
          return readTotal; // Return read bytes immediatly without throwing an exception
        }

        offset += read;
        readTotal += read;
        toRead -= read;
      }

      return readTotal;
    }
    #endregion ISSHPacketReceiver Members
    #endregion IO Methods

    #region Transport layer packet handlers
    protected bool OnDisconnectPacketReceived( SSHPacket _packet )
    {
      SSHPacket<DisconnectPayload> packet = ( SSHPacket<DisconnectPayload> )_packet;
      DisconnectPayload message = packet.Payload;

      if( this.Disconnected != null )
        this.Disconnected( true, message.ReasonCode, message.Description, message.LanguageTag );

      // We want to stop the client to read the next packet.
      return true;
    }

    protected void InitiateDisconnect( int reasonCode, string description, string languageTag )
    {
      if( Disconnected != null )
        Disconnected( false, reasonCode, description, languageTag );
    }

    protected bool OnIgnorePacketReceived( SSHPacket _packet )
    {
      SSHPacket<IgnorePayload> packet = ( SSHPacket<IgnorePayload> )_packet;

      // We don't care
      return true;
    }

    protected bool OnDebugPacketReceived( SSHPacket _packet )
    {
      SSHPacket<DebugPayload> packet = ( SSHPacket<DebugPayload> )_packet;
      DebugPayload message = packet.Payload;

      this.ConnectionManagerInternal.TraceWriter.WriteLine( "Debug msg: {0}", message.Message );
      return true;
    }

    protected bool OnNewKeysPacketReceived( SSHPacket _packet )
    {
      SSHPacket<NewKeysPayload> packet = ( SSHPacket<NewKeysPayload> )_packet;

      // If we are still waiting for the key exchange reply, we wait for the keys to be ready.
      // We only wait for the connection manager's receive payload timeout. If the keys are not ready as the timeout expires,
      // the request will be cancelled - no exception is thrown.
      bool stateReady = this.NewKeysReceivedEvent.WaitOne( 0 );

      if( stateReady == false )
      {
        this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() is waiting for new server keys" );
        int timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;

        stateReady = this.NewKeysReceivedEvent.WaitOne( timeout );
      }

      if( stateReady == false )
      {
        // Cancel the request as the response was not received by the timeout expired
        this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() timed out waiting for server keys" );
      }
      else
      {
        ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient;
        ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient;
        ISSHCompressionAlgorithm compressionAlgorithmServerToClient;
        byte[] encryptionIVServerToClient;
        byte[] encryptionKeyServerToClient;
        byte[] integrityKeyServerClient;

        // Prevent another thread from replacing the EncryptionAlgorithmServerToClientInternal, DataIntegrityAlgorithmServerToClientInternal, CompressionAlgorithmServerToClientInternal and encryption key/IV
        lock( this.NewKeysLock )
        {
          encryptionAlgorithmServerToClient = this.NewEncryptionAlgorithmServerToClient;
          dataIntegrityAlgorithmServerToClient = this.NewDataIntegrityAlgorithmServerToClient;
          compressionAlgorithmServerToClient = this.NewCompressionAlgorithmServerToClient;
          encryptionIVServerToClient = this.NewEncryptionIVServerToClient;
          encryptionKeyServerToClient = this.NewEncryptionKeyServerToClient;
          integrityKeyServerClient = this.NewIntegrityKeyServerToClient;
        } // End of lock (this.NewKeysLock)

        if( encryptionAlgorithmServerToClient != null )
        {
          this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() installs new server keys" );

          // Switch to the new algorithms.
          this.UseNewKeysServerToClient( this.SharedSecretInternal, this.ExchangeHashInternal,
            this.KeyExchangeAlgorithmInternal, encryptionAlgorithmServerToClient, dataIntegrityAlgorithmServerToClient,
            compressionAlgorithmServerToClient, encryptionIVServerToClient, encryptionKeyServerToClient,
            integrityKeyServerClient );

          // Prevent another thread from replacing the EncryptionAlgorithmServerToClientInternal, DataIntegrityAlgorithmServerToClientInternal, CompressionAlgorithmServerToClientInternal and encryption key/IV
          lock( this.NewKeysLock )
          {
            this.NewEncryptionAlgorithmServerToClient = null;
            this.NewDataIntegrityAlgorithmServerToClient = null;
            this.NewCompressionAlgorithmServerToClient = null;
            this.NewEncryptionIVServerToClient = null;
            this.NewEncryptionKeyServerToClient = null;
            this.NewIntegrityKeyServerToClient = null;
          } // End of lock (this.NewKeysLock)

          this.NewKeysInstalledEvent.Set( );
        }
        else
        {
          this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnNewKeysPacketReceived() thinks key exchange has been canceled" );
        }
      }

      // This packet doesn't need to be handled by any other handler.
      return true;
    }

    protected bool OnKeyReExchangeReceived( SSHPacket _packet )
    {
      SSHPacket<KeyExchangeInitializationPayload> packet = ( SSHPacket<KeyExchangeInitializationPayload> )_packet;
      this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnKeyReExchangeReceived() triggers key re-exchange" );

      // A KeyExchangeInitialization packet was received outside of the normal KeyExchange flow, triggering a re-exchange
      ISSHKeyExchangeProvider keyExchangeProvider = this.ConnectionManagerInternal.KeyExchangeProvider;
      if( keyExchangeProvider == null)
      {
        this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSHTransportLayerProtocol.OnKeyReExchangeReceived(): no key exchange provider is defined" );
        throw new SSHException( "SSHTransportLayerProtocol.OnKeyReExchangeReceived(): no key exchange provider is defined" );
      }

      ThreadPool.QueueUserWorkItem( new WaitCallback( state => 
      {
        keyExchangeProvider.KeyExchange( packet.OpaquePayload );
      } ) );

      return true;
    }

    protected bool OnExtensionInformationPacketReceived( SSHPacket _packet )
    {
      //If the SSHPacket is of type SSH_MSG_EXTINFO then parse the extension info payload and add the information accordingly.

      SSHPacket<ExtensionInformationPayload> packet = ( SSHPacket<ExtensionInformationPayload> )_packet;

      ExtensionInformationPayload extension = packet.Payload;
      this.ConnectionManagerInternal.TraceWriter.WriteLine( "SSH extension information received:\r\n{0}", extension.ToString( "  - " ) );

      ServerPublicKeySignatureAlgorithmsExtensionPayload algorithms = extension.FindExtension<ServerPublicKeySignatureAlgorithmsExtensionPayload>( "server-sig-algs" );
      if( algorithms != null )
      {
        SSHAuthenticationProtocol authenticationProtocol = this.ConnectionManagerInternal.ProtocolManager.GetProtocol<SSHAuthenticationProtocol>( false );
        if( authenticationProtocol != null )
        {
          authenticationProtocol.PublicKeyAlgorithmsAccepted = algorithms.PublicKeyAlgorithmsAccepted;
        }
      }

      return true;
    }

    /// <summary>
    /// Received message of an unknown SSH Packet id
    /// </summary>
    protected bool OnUnknownPacketReceived( SSHPacket _packet )
    {
      SSHPacket<UnknownPayload> packet = ( SSHPacket<UnknownPayload> )_packet;

      SSHPacket<UnimplementedPayload> returnPacket = new SSHPacket<UnimplementedPayload>( );
      returnPacket.Payload.PacketSequenceNumber = packet.SequenceNumber;

      this.ConnectionManagerInternal.TraceWriter.WriteLine( "   actual ID " + packet.Payload.ActualID.ToString( ) + ". #" + packet.SequenceNumber.ToString( ) );
      this.PacketIOManagerInternal.SendPacket( returnPacket );

      //We don't want to stop the client to read a new packet.
      return true;
    }
    #endregion Transport layer packet handlers

    #region Callbacks
    bool? ISSHTransportLayerProtocol.HostKeyReceived( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey )
    {
      bool? accept = null;

      if( this.HostKeyReceived != null)
        this.HostKeyReceived( publicKeyAlgorithm, hostKey, ref accept );

      if( accept.HasValue && !accept.Value)
        throw new RejectedSSHHostKeyException( publicKeyAlgorithm, hostKey );

       return accept;        
    }

    public event AlgorithmsNegotiatedEventHandler AlgorithmsNegotiated;
    public event HostKeyReceivedEventHandler HostKeyReceived;
    public event DisconnectedEventHandler Disconnected;
    #endregion Callbacks

    //Designed for testing, so that you can call this method and test return results if you don't have a standard remote server
    public void SimulateRemoteDisconnect()
    {
      DisconnectPayload disconnectPayload = new DisconnectPayload( );
      disconnectPayload.ReasonCode = 10;
      disconnectPayload.Description = "SimulateRemoteDisconnect()";

      this.SimulateRemoteDisconnect( disconnectPayload );
    }

    public void SimulateRemoteDisconnect( DisconnectPayload disconnectPayload )
    {
      if( disconnectPayload != null )
      {
        SSHPacket<DisconnectPayload> packet = new SSHPacket<DisconnectPayload>( disconnectPayload );
        ThreadPool.QueueUserWorkItem( dummy => this.OnDisconnectPacketReceived( packet ) );
      }
    }


    protected virtual void OnAlgorithmsNegotiated( ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, ISSHPublicKeyAlgorithm publicKeyAlgorithm,
      ISSHEncryptionAlgorithm encryptionAlgorithmClientToServer, ISSHEncryptionAlgorithm encryptionAlgorithmServerToClient,
      ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmClientToServer, ISSHDataIntegrityAlgorithm dataIntegrityAlgorithmServerToClient,
      ISSHCompressionAlgorithm compressionAlgorithmClientToServer, ISSHCompressionAlgorithm compressionAlgorithmServerToClient )
    {
      if( this.AlgorithmsNegotiated != null)
        this.AlgorithmsNegotiated( this, keyExchangeAlgorithm, publicKeyAlgorithm, encryptionAlgorithmClientToServer, encryptionAlgorithmServerToClient,
        dataIntegrityAlgorithmClientToServer, dataIntegrityAlgorithmServerToClient, compressionAlgorithmClientToServer, compressionAlgorithmServerToClient );
    }

  }
}
