/*
 * Tracks the lifecycle of a single SSH connection and owns the objects that carry it: the
 * transport I/O manager, the protocol manager, the packet I/O manager, a trace writer and the
 * algorithm preference lists. State changes are made under one private lock. The connect sequence
 * is TryStartConnectState (NotConnected to Connecting), then PerformConnect (I/O manager, then
 * protocol manager), then EndConnectingState (to Connected). Disconnecting mirrors it with
 * TryStartDisconnectState, PerformDisconnect and EndDisconnectingState. Authentication is
 * bracketed by OnAuthenticateStarting and OnAuthenticateEnded, which move Connected to
 * Authenticating and back.
 */
using System;
using System.IO;

#pragma warning disable 1591
namespace Xceed.SSH.Core
{
	public class SSHConnectionManager
	{
		/// <summary>
		/// Timeout value for reading a packet from the socket.
		/// -1, no timeout (SSHPacketIOManager.ReceivePayload() will wait indefinetly).
		/// Any other positive value is in miliseconds.
		/// </summary>
		public const int DefaultReceivePayloadTimeout = 30000;

		/// <summary>
		/// The default settings for the binary SSH TraceWriter
		/// </summary>
		public const bool DefaultTraceWriterTimestampUTC = false;
		/// <summary>
		/// The trailing space separates the timestamp from the traced text that follows it; "K"
		/// appends time-zone information to the time.
		/// </summary>
		public const string DefaultTraceWriterTimestampFormat = "yyyy-MM-ddTHH:mm:ss.fffffffK ";
		/// <summary>
		/// A constant of a reference type other than string can only be null, so this default means
		/// no explicit format provider is passed to the trace writer.
		/// </summary>
		public const IFormatProvider DefaultTraceWriterTimestampFormatProvider = null;

		/// <summary>
		/// The numeric order matters: RevertState treats every value from Connecting (2) upward as
		/// a state it may roll back. Keep the in-progress states above Connecting if values are
		/// added or reordered.
		/// </summary>
		public enum States
		{
			NotConnected	= 0,
			Disconnecting	= 1,
			Connecting		= 2,
			Identifying		= 3,
			KeyExchange		= 4,
			Authenticating	= 5,
			Connected		= 6
		}

		/// <summary>
		/// ioProvider and protocolProvider are passed to the managers without checks; only a null
		/// utilityManager is replaced, by DefaultSSHUtilityManager. Each algorithm list starts from
		/// the matching defaults, while the two language lists start empty.
		/// </summary>
		public SSHConnectionManager( ISSHIOProvider ioProvider, ISSHProtocolProvider protocolProvider, ISSHUtilityManager utilityManager )
		{
			// The lock must exist before anything else, because every state method below locks on
			// it.
			m_lock = new Object( );

			// Create an instance of the default UtilityManager if one was not supplied.
			if( utilityManager == null )
				utilityManager = new DefaultSSHUtilityManager( );

			this.UtilityManagerInternal = utilityManager;

			// The I/O manager receives a back-reference to this connection manager, which it
			// exposes through its ConnectionManager property.
			this.IOManagerInternal = new SSHIOManager( this, ioProvider );
			this.ProtocolManagerInternal = new SSHProtocolManager( protocolProvider );
			this.PacketIOManagerInternal = new SSHPacketIOManager( );
			// The trace writer is created without an external writer; the ExternalTraceWriter
			// property can attach one later.
			this.TraceWriterInternal = new DefaultSSHTraceWriter( null );
			this.TraceWriterInternal.TimestampUTC = DefaultTraceWriterTimestampUTC;
			this.TraceWriterInternal.TimestampFormat = DefaultTraceWriterTimestampFormat;
			this.TraceWriterInternal.TimestampFormatProvider = DefaultTraceWriterTimestampFormatProvider;
			// Assigned straight to the field, so the property setter's clamping is not applied;
			// 30000 is positive, so the result would be the same.
			this.ReceivePayloadTimeoutInternal = SSHConnectionManager.DefaultReceivePayloadTimeout;
			
			this.KeyExchangeAlgorithmListInternal = new SSHAlgorithmList( SSHKeyExchangeMethods.DefaultKeyExchangeMethods );
			this.PublicKeyAlgorithmListInternal = new SSHAlgorithmList( SSHPublicKeyMethods.DefaultPublicKeyAlgorithms );

			this.EncryptionAlgorithmListClientToServerInternal = new SSHAlgorithmList( SSHEncryptionMethods.DefaultEncryptionMethodsClientToServer );
			this.EncryptionAlgorithmListServerToClientInternal = new SSHAlgorithmList( SSHEncryptionMethods.DefaultEncryptionMethodsServerToClient );

			this.DataIntegrityAlgorithmListClientToServerInternal = new SSHAlgorithmList( SSHDataIntegrityMethods.DefaultDataIntegrityMethodsClientToServer );
			this.DataIntegrityAlgorithmListServerToClientInternal = new SSHAlgorithmList( SSHDataIntegrityMethods.DefaultDataIntegrityMethodsServerToClient );

			this.CompressionAlgorithmListClientToServerInternal = new SSHAlgorithmList( SSHCompressionMethods.DefaultCompressionMethodsClientToServer );
			this.CompressionAlgorithmListServerToClientInternal = new SSHAlgorithmList( SSHCompressionMethods.DefaultCompressionMethodsServerToClient );

			this.LanguagesListClientToServerInternal = new SSHAlgorithmList( );
			this.LanguagesListServerToClientInternal = new SSHAlgorithmList( );
		}

		/// <summary>
		/// Exposes the same object the state methods lock on, so a derived class can group its own
		/// changes with state transitions. Monitor locks are reentrant, so nesting them on the same
		/// thread does not deadlock.
		/// </summary>
		protected Object SynchronizingLock
		{
			get
			{
				return m_lock;
			}
		}

		public SSHConnectionManager.States State
		{
			get
			{
				return this.StateInternal;
			}
		}

		/// <summary>
		/// True for every state from Connecting to Connected, so it already reports true during
		/// identification, key exchange and authentication, and false while Disconnecting.
		/// </summary>
		public bool Connected
		{
			get
			{
				return this.CanDisconnect( );
			}
		}

		/// <summary>
		/// The setter writes the flag without taking the lock, unlike OnAuthenticateEnded.
		/// </summary>
		public bool Authenticated
		{
			get
			{
				return this.AuthenticatedInternal;
			}

			set
			{
				this.AuthenticatedInternal = value;
			}
		}

		public SSHPacketIOManager PacketIOManager
		{
			get
			{
				return this.PacketIOManagerInternal;
			}
		}

		public SSHIOManager IOManager
		{
			get
			{
				return this.IOManagerInternal;
			}
		}

		public SSHProtocolManager ProtocolManager
		{
			get
			{
				return this.ProtocolManagerInternal;
			}
		}

		public ProxyClient Proxy
		{
			get
			{
				return this.ProxyClientInternal;
			}

			set
			{
				this.ProxyClientInternal = value;
			}
		}

		public ISSHUtilityManager UtilityManager
		{
			get
			{
				return this.UtilityManagerInternal;
			}
		}

		public ISSHSequenceNumberGenerator SendSequenceNumberGenerator
		{
			get
			{
				return this.SendSequenceNumberGeneratorInternal;
			}

			set
			{
				this.SendSequenceNumberGeneratorInternal = value;
			}
		}

		public ISSHSequenceNumberGenerator ReceiveSequenceNumberGenerator
		{
			get
			{
				return this.ReceiveSequenceNumberGeneratorInternal;
			}

			set
			{
				this.ReceiveSequenceNumberGeneratorInternal = value;
			}
		}

		public ISSHTraceWriter TraceWriter
		{
			get
			{
				return this.TraceWriterInternal;
			}
		}
		/// <summary>
		/// Nullable; the value is passed to the trace writer unchanged, null included.
		/// </summary>
		public SSHTraceLevel? TraceLevel
		{
			get
			{
				return this.TraceWriterInternal.TraceLevel;
			}

			set
			{
				this.TraceWriterInternal.TraceLevel = value;
			}
		}

		public TextWriter ExternalTraceWriter
		{
			get
			{
				return this.TraceWriterInternal.ExternalTextWriter;
			}

			set
			{
				this.TraceWriterInternal.ExternalTextWriter = value;
			}
		}

		public String TraceWriterTimestampFormat
		{
			get
			{
				return this.TraceWriterInternal.TimestampFormat;
			}

			set
			{
				this.TraceWriterInternal.TimestampFormat = value;
			}
		}

		public IFormatProvider TraceWriterTimestampFormatProvider
		{
			get
			{
				return this.TraceWriterInternal.TimestampFormatProvider;
			}

			set
			{
				this.TraceWriterInternal.TimestampFormatProvider = value;
			}
		}

		public bool TraceWriterTimestampUTC
		{
			get
			{
				return this.TraceWriterInternal.TimestampUTC;
			}

			set
			{
				this.TraceWriterInternal.TimestampUTC = value;
			}
		}

		public ISSHKeyExchangeProvider KeyExchangeProvider
		{
			get
			{
				return this.KeyExchangeProviderInternal;
			}

			set
			{
				this.KeyExchangeProviderInternal = value;
			}
		}

		public byte[] SessionIdentifier
		{
			get
			{
				return this.SessionIdentifierInternal;
			}

			set
			{
				this.SessionIdentifierInternal = value;
			}
		}

		public int ReceivePayloadTimeout
		{
			get
			{
				return this.ReceivePayloadTimeoutInternal;
			}

			// Any value of zero or below becomes -1, the "no timeout" value. For example, 0 and
			// -500 are both stored as -1, while 5000 is stored as is.
			set
			{
				if ( value <= 0 )
				{
					value = -1;
				}

				this.ReceivePayloadTimeoutInternal = value;
			}
		}

		public SSHAlgorithmList KeyExchangeAlgorithmList
		{
			get
			{
				return this.KeyExchangeAlgorithmListInternal;
			}

			set
			{
				this.KeyExchangeAlgorithmListInternal = value;
			}
		}

		public SSHAlgorithmList PublicKeyAlgorithmList
		{
			get
			{
				return this.PublicKeyAlgorithmListInternal;
			}

			set
			{
				this.PublicKeyAlgorithmListInternal = value;
			}
		}

		public SSHAlgorithmList EncryptionAlgorithmListClientToServer
		{
			get
			{
				return this.EncryptionAlgorithmListClientToServerInternal;
			}

			set
			{
				this.EncryptionAlgorithmListClientToServerInternal = value;
			}
		}

		public SSHAlgorithmList EncryptionAlgorithmListServerToClient
		{
			get
			{
				return this.EncryptionAlgorithmListServerToClientInternal;
			}

			set
			{
				this.EncryptionAlgorithmListServerToClientInternal = value;
			}
		}

		public SSHAlgorithmList DataIntegrityAlgorithmListClientToServer
		{
			get
			{
				return this.DataIntegrityAlgorithmListClientToServerInternal;
			}

			set
			{
				this.DataIntegrityAlgorithmListClientToServerInternal = value;
			}
		}

		public SSHAlgorithmList DataIntegrityAlgorithmListServerToClient
		{
			get
			{
				return this.DataIntegrityAlgorithmListServerToClientInternal;
			}

			set
			{
				this.DataIntegrityAlgorithmListServerToClientInternal = value;
			}
		}

		public SSHAlgorithmList CompressionAlgorithmListClientToServer
		{
			get
			{
				return this.CompressionAlgorithmListClientToServerInternal;
			}

			set
			{
				this.CompressionAlgorithmListClientToServerInternal = value;
			}
		}

		public SSHAlgorithmList CompressionAlgorithmListServerToClient
		{
			get
			{
				return this.CompressionAlgorithmListServerToClientInternal;
			}

			set
			{
				this.CompressionAlgorithmListServerToClientInternal = value;
			}
		}

		public SSHAlgorithmList LanguagesListClientToServer
		{
			get
			{
				return this.LanguagesListClientToServerInternal;
			}

			set
			{
				this.LanguagesListClientToServerInternal = value;
			}
		}

		public SSHAlgorithmList LanguagesListServerToClient
		{
			get
			{
				return this.LanguagesListServerToClientInternal;
			}

			set
			{
				this.LanguagesListServerToClientInternal = value;
			}
		}

		/// <summary>
		/// Restores oldState only while the current state is Connecting, Identifying, KeyExchange,
		/// Authenticating or Connected. If a disconnect has already moved the state to
		/// Disconnecting or NotConnected, that state is kept.
		/// </summary>
		protected void RevertState( States oldState )
		{
			lock( m_lock )
			{
				if( this.StateInternal >= States.Connecting )
					this.StateInternal = oldState;
			}
		}

		/// <summary>
		/// Only NotConnected allows a connect; Disconnecting does not.
		/// </summary>
		public bool CanConnect( )
		{
			bool can;

			lock( m_lock )
			{
				can = this.StateInternal == SSHConnectionManager.States.NotConnected;
			}

			return can;
		}

		/// <summary>
		/// The check and the switch to Connecting happen under one lock, so only one of two
		/// concurrent callers gets true. The nested lock inside CanConnect is reentrant.
		/// </summary>
		protected bool TryStartConnectState( )
		{
			bool canConnect;

			lock( m_lock )
			{
				canConnect = this.CanConnect( );

				if( canConnect )
					this.StateInternal = SSHConnectionManager.States.Connecting;
			}

			return canConnect;
		}

		/// <summary>
		/// Runs without the lock, so another thread may change the state meanwhile. The transport
		/// is connected before the protocol manager's DoConnect runs.
		/// </summary>
		protected void PerformConnect( )
		{
			this.IOManagerInternal.DoConnect( this );
			this.ProtocolManagerInternal.DoConnect( this );
		}

		/// <summary>
		/// Reaches Connected only if success is true and the state is still Connecting. If a
		/// disconnect began during the connect, this returns false even when success was true, and
		/// the Disconnecting state is left as it is.
		/// </summary>
		protected bool EndConnectingState( bool success )
		{
			lock( m_lock )
			{
				if( success && (this.StateInternal == SSHConnectionManager.States.Connecting) )
					this.StateInternal = States.Connected;
				else
					success = false;
			}

			return success;
		}

		/// <summary>
		/// Every state from Connecting to Connected can be disconnected; NotConnected and
		/// Disconnecting cannot.
		/// </summary>
		public bool CanDisconnect( )
		{
			bool can;

			lock( m_lock )
			{
				switch( this.StateInternal )
				{
					case SSHConnectionManager.States.Connecting:
					case SSHConnectionManager.States.Identifying:
					case SSHConnectionManager.States.KeyExchange:
					case SSHConnectionManager.States.Authenticating:
					case SSHConnectionManager.States.Connected:
						can = true;
						break;

					default:
						can = false;
						break;
				}
			}

			return can;
		}

		/// <summary>
		/// Check-and-set under one lock, like TryStartConnectState. After it succeeds,
		/// CanDisconnect returns false because Disconnecting is not in its list.
		/// </summary>
		protected bool TryStartDisconnectState( )
		{
			bool canDisconnect;

			lock( m_lock )
			{
				canDisconnect = this.CanDisconnect( );

				if( canDisconnect )
					this.StateInternal = SSHConnectionManager.States.Disconnecting;
			}

			return canDisconnect;
		}

		/// <summary>
		/// Re-evaluates CanDisconnect without reserving the state. Once TryStartDisconnectState has
		/// moved to Disconnecting, this overload does nothing and returns false, so that path must
		/// pass its result to the bool overload instead.
		/// </summary>
		protected bool PerformDisconnect( )
		{
			bool canDisconnect = this.CanDisconnect( );
			return this.PerformDisconnect( canDisconnect );
		}

		/// <summary>
		/// Runs without the lock. It clears the per-session values so a later session starts fresh,
		/// then tears down in reverse of the connect order: the protocol manager first, then the
		/// I/O manager. When canDisconnect is false nothing is touched, and false is returned.
		/// </summary>
		protected bool PerformDisconnect( bool canDisconnect )
		{
			if( canDisconnect )
			{
				// Clear existing session parameters.
				this.SessionIdentifierInternal = null;
				this.AuthenticatedInternal = false;

				// Clear sequence number generators for next session.
				this.SendSequenceNumberGeneratorInternal = null;
				this.ReceiveSequenceNumberGeneratorInternal = null;

				this.ProtocolManagerInternal.DoDisconnect( );

				this.IOManagerInternal.DoDisconnect( );
			}

			return canDisconnect;
		}

		/// <summary>
		/// Completes a disconnect only if the state is still Disconnecting, also clearing
		/// Authenticated. In any other state it returns false and changes nothing.
		/// </summary>
		protected bool EndDisconnectingState( )
		{
			lock( m_lock )
			{
				if( this.StateInternal == SSHConnectionManager.States.Disconnecting )
				{
					this.AuthenticatedInternal = false;
					this.StateInternal = SSHConnectionManager.States.NotConnected;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Wires the packet manager to this connection's I/O and protocol managers under the state
		/// lock. It returns the same instance the PacketIOManager property exposes.
		/// </summary>
		public SSHPacketIOManager ConnectPacketIOManager( )
		{
			lock( m_lock )
			{
				this.PacketIOManagerInternal.DoConnect( this, this.IOManagerInternal, this.ProtocolManagerInternal );
			}

			return this.PacketIOManagerInternal;
		}

		public void DisconnectPacketIOManager( )
		{
			lock( m_lock )
			{
				this.PacketIOManagerInternal.DoDisconnect( );
			}
		}

		/// <summary>
		/// Refuses to start when the connection is already authenticated or the state is anything
		/// other than Connected, for example still in KeyExchange. The checks and the move to
		/// Authenticating share one lock.
		/// </summary>
		public void OnAuthenticateStarting( )
		{
			lock( m_lock )
			{
				if( this.AuthenticatedInternal )
					throw new InvalidOperationException( "The SSH connection is already authenticated." );

				if( this.StateInternal != SSHConnectionManager.States.Connected )
					throw new InvalidOperationException( String.Format( "The SSH connection needs to be in a 'connected' state in order to authenticate. It is currently in the {0} state", this.StateInternal ) );

				this.StateInternal = SSHConnectionManager.States.Authenticating;
			}
		}

		/// <summary>
		/// A failure leaves Authenticated unchanged rather than clearing it. The state returns to
		/// Connected only if it is still Authenticating, so a disconnect started during
		/// authentication is not overwritten.
		/// </summary>
		public void OnAuthenticateEnded( bool success )
		{
			lock( m_lock )
			{
				if( success )
					this.AuthenticatedInternal = true;

				if( this.StateInternal == SSHConnectionManager.States.Authenticating )
				{
					this.StateInternal = SSHConnectionManager.States.Connected;
				}
			}
		}

		#region Private/protected properties

		/// <summary>
		/// Defaults to NotConnected, because that member has the value 0.
		/// </summary>
		protected SSHConnectionManager.States StateInternal;
		protected bool AuthenticatedInternal;

		protected SSHIOManager IOManagerInternal;
		protected SSHPacketIOManager PacketIOManagerInternal;
		protected SSHProtocolManager ProtocolManagerInternal;
		protected ISSHUtilityManager UtilityManagerInternal;

		/// <summary>
		/// Both generators are null until assigned through their properties, and PerformDisconnect
		/// resets them to null.
		/// </summary>
		protected ISSHSequenceNumberGenerator SendSequenceNumberGeneratorInternal;
		protected ISSHSequenceNumberGenerator ReceiveSequenceNumberGeneratorInternal;
		protected ISSHKeyExchangeProvider KeyExchangeProviderInternal;

		protected DefaultSSHTraceWriter TraceWriterInternal;

		/// <summary>
		/// Null until assigned; PerformDisconnect clears it.
		/// </summary>
		protected byte[] SessionIdentifierInternal;

		protected int ReceivePayloadTimeoutInternal;

		// This is the current ProxyClient
		protected ProxyClient ProxyClientInternal;

		// Encryption Methods
		protected SSHAlgorithmList KeyExchangeAlgorithmListInternal;
		protected SSHAlgorithmList PublicKeyAlgorithmListInternal;
		protected SSHAlgorithmList EncryptionAlgorithmListClientToServerInternal;
		protected SSHAlgorithmList EncryptionAlgorithmListServerToClientInternal;
		protected SSHAlgorithmList DataIntegrityAlgorithmListClientToServerInternal;
		protected SSHAlgorithmList DataIntegrityAlgorithmListServerToClientInternal;
		protected SSHAlgorithmList CompressionAlgorithmListClientToServerInternal;
		protected SSHAlgorithmList CompressionAlgorithmListServerToClientInternal;
		protected SSHAlgorithmList LanguagesListClientToServerInternal;
		protected SSHAlgorithmList LanguagesListServerToClientInternal;
		#endregion Private/protected properties

		#region Private/protected fields
		private Object m_lock;
		#endregion Private/protected fields
	}
}
#pragma warning restore 1591
