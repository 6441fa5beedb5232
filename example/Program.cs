/*
 * Example for the SSH libraries: runs one command on an SSH server and prints its output.
 *   SshExec host port user password command
 * It does the caller's part only: a TCP connection handed to SSHConnectionManager, the host key
 * check, the keys the key exchange yields installed in both directions, and password
 * authentication; version exchange, key exchange, packets and channels are the libraries' own.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

public static class SshExec
{
  public static int Main( string[] args )
  {
    if( args.Length != 5 )
    {
      Console.Error.WriteLine( "usage: SshExec host port user password command" );
      return 2;
    }

    Run( args[ 0 ], int.Parse( args[ 1 ] ), args[ 2 ], args[ 3 ], args[ 4 ], Console.Out, fingerprint => true );
    return 0;
  }

  // Writes the host key's fingerprint, then the command's output, to output. acceptHostKey sees the
  // fingerprint and answers whether the host key is trusted.
  public static void Run( string host, int port, string user, string password, string command, TextWriter output, Func<string, bool> acceptHostKey )
  {
    Connection connection = new Connection( new TcpIOProvider( host, port ) );
    connection.Connect();
    try
    {
      SSHProtocolManager protocols = connection.ProtocolManager;
      SSHPacketIOManager packets = connection.PacketIOManager;

      // Version exchange as the transport connects.
      SSHTransportLayerProtocol transport = protocols.LayerProtocol<SSHTransportLayerProtocol>( null, true );
      transport.HostKeyReceived += delegate( ISSHPublicKeyAlgorithm algorithm, byte[] hostKey, ref bool? accept )
      {
        string fingerprint = "SHA256:" + Convert.ToBase64String( new SHA256Managed().ComputeHash( hostKey ) ).TrimEnd( '=' );
        output.WriteLine( "Host key {0} {1}", algorithm, fingerprint );
        accept = acceptHostKey( fingerprint );
      };

      byte[] sharedSecret, exchangeHash;
      ISSHKeyExchangeAlgorithm keyExchange;
      ISSHPublicKeyAlgorithm publicKey;
      ISSHEncryptionAlgorithm encryptionOut, encryptionIn;
      ISSHDataIntegrityAlgorithm integrityOut, integrityIn;
      ISSHCompressionAlgorithm compressionOut, compressionIn;
      transport.KeyExchange( out sharedSecret, out exchangeHash, out keyExchange, out publicKey, out encryptionOut, out encryptionIn,
        out integrityOut, out integrityIn, out compressionOut, out compressionIn );
      connection.SessionIdentifier = exchangeHash;

      // RFC 4253 7.2: each initial key is HASH(K || H || letter || session_id).
      Func<char, byte[]> key = letter =>
      {
        MemoryStream data = new MemoryStream();
        SSHMPInt.Write( sharedSecret, data );
        data.Write( exchangeHash, 0, exchangeHash.Length );
        data.WriteByte( ( byte )letter );
        data.Write( connection.SessionIdentifier, 0, connection.SessionIdentifier.Length );
        using( HashAlgorithm hash = keyExchange.CreateHashAlgorithm() )
          return hash.ComputeHash( data.ToArray() );
      };

      // Server to client: installed by the transport when the server's new keys message comes.
      lock( transport.NewKeysLock )
      {
        transport.NewEncryptionAlgorithmServerToClient = encryptionIn;
        transport.NewDataIntegrityAlgorithmServerToClient = integrityIn;
        transport.NewCompressionAlgorithmServerToClient = compressionIn;
        transport.NewEncryptionIVServerToClient = key( 'B' );
        transport.NewEncryptionKeyServerToClient = key( 'D' );
        transport.NewIntegrityKeyServerToClient = key( 'F' );
      }
      // Client to server, which also hands the transport the secret the server's keys come from.
      transport.UseNewKeysClientToServer( packets, sharedSecret, exchangeHash, keyExchange, publicKey, encryptionOut, integrityOut,
        compressionOut, key( 'A' ), key( 'C' ), key( 'E' ) );
      transport.NewKeysReceivedEvent.Set();
      if( !transport.NewKeysInstalledEvent.WaitOne( connection.ReceivePayloadTimeout ) )
        throw new SSHTimeoutException( connection.ReceivePayloadTimeout, "SshExec", typeof( NewKeysPayload ).Name );

      // Password authentication.
      SSHAuthenticationProtocol authentication = protocols.LayerProtocol<SSHAuthenticationProtocol>( transport, true );
      transport.RequestService( "ssh-userauth" );
      UserAuthenticationPasswordRequestPayload request = new UserAuthenticationPasswordRequestPayload();
      request.UserName = user;
      request.ServiceName = "ssh-connection";
      request.Password = password;
      packets.SendPayload( request );
      UserAuthenticationFailurePayload failure = packets.ReceivePayload( typeof( UserAuthenticationSuccessPayload ), typeof( UserAuthenticationFailurePayload ) ) as UserAuthenticationFailurePayload;
      if( failure != null )
        throw new SSHAuthenticationFailedException( "password", request.ServiceName, user, failure );

      // One command on a session channel, its output read until the server closes the channel.
      SSHConnectionProtocol connectionProtocol = protocols.LayerProtocol<SSHConnectionProtocol>( authentication, true );
      SSHConnectionProtocolChannel channel = connectionProtocol.OpenInteractiveSessionChannel( 1 << 20, 1 << 19, 1 << 20, 1 << 15 );
      ManualResetEvent closed = new ManualResetEvent( false );
      channel.ChannelClosed += delegate { closed.Set(); };
      connectionProtocol.StartCommand( channel, command, connection.ReceivePayloadTimeout );
      ChannelDataPayload data;
      while( ( data = channel.ReceivePayload<ChannelDataPayload>( packets, connection.ReceivePayloadTimeout, true, closed, false ) ) != null )
        output.Write( Encoding.UTF8.GetString( data.Data ) );
      connectionProtocol.CloseChannel( channel );

      transport.DisconnectReasonCode = 11; // SSH_DISCONNECT_BY_APPLICATION
      transport.DisconnectDescription = "Done";
    }
    finally
    {
      connection.Disconnect();
    }
  }

  // SSHConnectionManager leaves starting and ending the connection to its caller.
  class Connection : SSHConnectionManager
  {
    public Connection( ISSHIOProvider ioProvider )
      : base( ioProvider, new SSHProtocolsProvider(), null )
    {
    }

    public void Connect()
    {
      TryStartConnectState();
      PerformConnect();
      EndConnectingState( true );
    }

    public void Disconnect()
    {
      PerformDisconnect( TryStartDisconnectState() );
      EndDisconnectingState();
    }
  }

  class TcpIOProvider : ISSHIOProvider
  {
    private TcpClient m_client = new TcpClient();
    private string m_host;
    private int m_port;

    public TcpIOProvider( string host, int port )
    {
      m_host = host;
      m_port = port;
      InputStreamBufferSize = 32768;
    }

    public Stream InputStream
    {
      get { return m_client.GetStream(); }
    }

    public Stream OutputStream
    {
      get { return m_client.GetStream(); }
    }

    public int InputStreamBufferSize { get; set; }

    public void DoConnect( SSHConnectionManager connectionManager )
    {
      m_client.Connect( m_host, m_port );
    }

    public void DoDisconnect()
    {
      m_client.Close();
    }

    public void PrepareException( ref Exception exception, string format, params object[] args )
    {
    }

    public override string ToString()
    {
      return m_host + ":" + m_port;
    }
  }
}
