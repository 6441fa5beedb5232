/*
 * Moves SSH packets between the connection's raw streams and code that waits for them, through a
 * chain of pluggable receivers and senders that ends with this manager. A background read thread
 * pulls each packet through ReceivePacket and hands it to OnPacketReceived. That method offers it
 * to the PacketReceived event, then to the priority-ordered handlers, then to the oldest waiting
 * PacketSelector, and otherwise queues it. ReceivePayload and BeginReceivePayload first search
 * that queue, then park a selector and block on its event until a match, a timeout, a cancel or a
 * disconnect. DoConnect must run before any receive or send, because VerifyConnection rejects
 * calls once disconnected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace Xceed.SSH.Core
{
	/// <summary>
	/// Four locks split the state: m_lock guards the connected flag and the read-thread exception,
	/// m_packetReceiveLock guards the payload map, handlers, queued packets and selectors,
	/// m_packetSendLock guards sender registration, and m_onPacketReceiveLock serializes packet
	/// dispatch.
	/// </summary>
	public class SSHPacketIOManager : ISSHPacketPayloadFactory, ISSHPacketReceiver, ISSHPacketSender
	{
		/// <summary>
		/// Priorities are sorted ascending, so High (1) handlers run before Normal (5) and Low (10)
		/// ones.
		/// </summary>
		public const Byte PacketHandlerPriorityLow = 10;
		public const Byte PacketHandlerPriorityNormal = 5;
		public const Byte PacketHandlerPriorityHigh = 1;

		/// <summary>
		/// These share the 1–10 byte range of the priorities, and AddPacketPayloadType passes
		/// PacketHandlerTypeHandler as a priority, which places such handlers alongside Normal
		/// ones.
		/// </summary>
		public const Byte PacketHandlerTypePreFilter = 1;
		public const Byte PacketHandlerTypeHandler = 5;
		public const Byte PacketHandlerTypePostFilter = 10;

		public const Byte UnknownPacketID = 0;

		/// <summary>
		/// A handler entry matched against a packet's ID byte. When IsMask is set, a packet matches
		/// if every bit of its ID is also set in IDMask. For example, mask 0x5F accepts ID 0x5E
		/// because 0x5E &amp; 0x5F == 0x5E. Otherwise the ID must equal IDMask exactly.
		/// </summary>
		public struct PacketHandler
		{
			public byte IDMask;
			public bool IsMask;
			public byte Priority;
			public PacketHandlerDelegate HandlerMethod;

			/// <summary>
			/// The constructor always leaves IsMask false, so mask matching requires setting the
			/// public field afterward.
			/// </summary>
			public PacketHandler( byte idMask, byte priority, PacketHandlerDelegate handlerMethod )
			{
				this.IDMask = idMask;
				this.IsMask = false;
				this.Priority = priority;
				this.HandlerMethod = handlerMethod;
			}

			/// <summary>
			/// Used only for display; it shows the handler's target method, or "{null}" when none
			/// is set.
			/// </summary>
			public override string ToString()
			{
				if( this.HandlerMethod == null )
					return "{null}";

				return this.HandlerMethod.Method.ToString();
			}
		}

		public class PacketHandlerPriorityComparer : IComparer<PacketHandler>
		{
			#region IComparer<PacketHandler> Members

			/// <summary>
			/// Both priorities are bytes, so the difference stays within -255..255 and cannot
			/// overflow. A lower Priority sorts first.
			/// </summary>
			public int Compare( SSHPacketIOManager.PacketHandler x, SSHPacketIOManager.PacketHandler y )
			{
				return x.Priority - y.Priority;
			}

			#endregion
		}

		#region PacketSelector class

		/// <summary>
		/// A pending receive request. PayloadTypes and MatchPayload describe the wanted packet,
		/// OnPacketReceived stores the match in Packet and sets EventWaitHandle, and WaitForPackets
		/// blocks on it. WaitHandles keeps slot 0 for an optional cancel handle and slot 1 for the
		/// event, and WaitForPackets depends on that order.
		/// </summary>
		public class PacketSelector : IDisposable
		{
			public PacketSelector()
			{
				this.EventWaitHandle = new AutoResetEvent( false );
				// Make space for an initial WaitHandle in the span. If it is not the EventWaitHandle,
				// it will be set in the WaitForPackets method.
				this.WaitHandles = new WaitHandle[] { null, this.EventWaitHandle };
			}

			/// <summary>
			/// The finalizer only drops the reference; the event handle is closed only on an
			/// explicit Dispose.
			/// </summary>
			~PacketSelector()
			{
				this.Dispose( false );
			}

			public Type[] PayloadTypes;
			public Predicate<SSHPacketPayload> MatchPayload;
			public EventWaitHandle EventWaitHandle;
			public WaitHandle[] WaitHandles;
			public int TraceID;

			/// <summary>
			/// Volatile because the dispatching thread writes it while a waiting thread reads it
			/// after waking or timing out.
			/// </summary>
			private volatile SSHPacket m_packet;
			public SSHPacket Packet
			{
				get { return m_packet; }
				set { m_packet = value; }
			}

			#region IDisposable Members

			public void Dispose()
			{
				this.Dispose( true );
				// Take this object off the finalization queue and prevent finalization code for this object from executing a second time.
				GC.SuppressFinalize( this );
			}

			protected virtual void Dispose( bool explicitDispose )
			{
				// Closing is skipped when called from the finalizer, since the wait handle may
				// already have been finalized.
				if( explicitDispose && this.EventWaitHandle != null )
					this.EventWaitHandle.Close();

				this.EventWaitHandle = null;
			}

			#endregion
		}

		/// <summary>
		/// Pools linked-list nodes holding selectors, so a node can be appended to and removed from
		/// ReceivedPacketSelectorsInternal without allocating per receive.
		/// </summary>
		private class PacketSelectorCache : ObjectCache<LinkedListNode<SSHPacketIOManager.PacketSelector>>
		{
			#region ObjectCache<LinkedListNode<PacketSelector>> Members

			protected override LinkedListNode<SSHPacketIOManager.PacketSelector> CreateObject()
			{
				return new LinkedListNode<SSHPacketIOManager.PacketSelector>( new PacketSelector() );
			}

			/// <summary>
			/// Clears the cancel slot and resets the event so that a Set left over from an earlier
			/// use cannot wake the next borrower at once. The remaining fields are cleared by
			/// ReleasePacketSelectorNode.
			/// </summary>
			protected override void ResetObject( LinkedListNode<SSHPacketIOManager.PacketSelector> node )
			{
				PacketSelector packetSelector = node.Value;
				packetSelector.WaitHandles[ 0 ] = null;
				packetSelector.EventWaitHandle.Reset();
			}

			protected override IDisposable ToIDisposable( LinkedListNode<SSHPacketIOManager.PacketSelector> node )
			{
				return node.Value;
			}

			#endregion
		}

		#endregion

		#region PacketProcessorEnumerator class

		/// <summary>
		/// Walks the wrapped sequence and then yields defaultReceiver once more, so the manager
		/// always ends a receiver or sender chain. With registered items A and B, MoveNext returns
		/// true for A, for B and for the default, and false after that.
		/// </summary>
		public class PacketProcessorEnumerator<T> : IEnumerator<T>
		{
			private IEnumerator<T> m_enumerator;
			private T m_defaultReceiver;
			private bool m_useDefault;

			public PacketProcessorEnumerator( IEnumerator<T> enumerator, T defaultReceiver )
			{
				m_enumerator = enumerator;
				m_defaultReceiver = defaultReceiver;
			}

			#region IEnumerator<T> Members

			/// <summary>
			/// After the wrapped sequence runs out, m_useDefault stays true and Current keeps
			/// returning the default.
			/// </summary>
			public T Current
			{
				get
				{
					// Don't call Current until the enumerator starts enumerating to avoid an exception.
					if( !m_useDefault )
						return m_enumerator.Current;

					return m_defaultReceiver;
				}
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				m_enumerator.Dispose();
			}

			#endregion

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			public bool MoveNext()
			{
				// A null wrapped enumerator counts as empty, so only the default is produced.
				bool moved = ( m_enumerator != null && m_enumerator.MoveNext() );
				bool result = moved;

				if( !moved )
				{
					// The first exhausted call still reports true so the default is visited once;
					// every call after that returns false.
					result = ( !m_useDefault );
					m_useDefault = true;
				}

				return result;
			}

			/// <summary>
			/// Resets the wrapped enumerator as well and re-enables the default, restarting the
			/// whole chain.
			/// </summary>
			public void Reset()
			{
				if( m_enumerator != null )
					m_enumerator.Reset();

				m_useDefault = false;
			}

			#endregion
		}

		#endregion

		#region PacketIOAsyncOperation class

		/// <summary>
		/// Carries the result of BeginReceivePayload: either the found payload or the exception
		/// raised on the worker, which EndReceivePayload hands back.
		/// </summary>
		private class PacketIOAsyncOperation : Xceed.Utils.Threading.EventAsyncOperation
		{
			public SSHPacketPayload Payload;
			public Exception Exception;

			public PacketIOAsyncOperation( bool completed, bool createAsyncWaitHandle )
				: base( completed, createAsyncWaitHandle )
			{
			}
		}

		private class PacketIOAsyncOperationCache : ObjectCache<PacketIOAsyncOperation>
		{
			#region ObjectCache<PacketIOAsyncOperation> Members

			protected override PacketIOAsyncOperation CreateObject()
			{
				// Each pooled operation starts uncompleted and with its own wait handle, so
				// EndReceivePayload can block on AsyncWaitHandle.
				return new PacketIOAsyncOperation( false, true );
			}

			/// <summary>
			/// Clears the caller's callback, state and results before reuse so that nothing from an
			/// earlier receive reaches a later caller.
			/// </summary>
			protected override void ResetObject( PacketIOAsyncOperation packetIOAsyncOperation )
			{
				packetIOAsyncOperation.Callback = null;
				packetIOAsyncOperation.State = null;
				packetIOAsyncOperation.Exception = null;
				packetIOAsyncOperation.Payload = null;
				packetIOAsyncOperation.Reset();
			}

			#endregion
		}

		#endregion

		#region Fields

		private object m_lock;
		private object m_packetReceiveLock;
		private object m_packetSendLock;
		private object m_onPacketReceiveLock;

		/// <summary>
		/// Volatile, and also read and written under m_lock so the check-and-set in DoConnect and
		/// DoDisconnect pairs with the read-thread exception.
		/// </summary>
		private volatile bool ConnectedInternal;

		protected SSHConnectionManager ConnectionManagerInternal;

		protected ISSHIOManager IOManagerInternal;
		protected SSHProtocolManager ProtocolManagerInternal;
		protected ISSHTraceWriter TraceWriterInternal;

		protected Stream PacketSenderStreamInternal;
		protected Stream PacketReceiverStreamInternal;

		protected List<ISSHPacketSender> PacketSendersInternal;
		protected List<ISSHPacketReceiver> PacketReceiversInternal;
		protected int BufferSizeInternal;

		/// <summary>
		/// Maps a payload ID byte to the payload type that is instantiated when that ID is read.
		/// </summary>
		protected Dictionary<byte, Type> PacketPayloadMapInternal;

		/// <summary>
		/// Kept sorted by Priority through binary-search insertion. OnPacketReceived walks it in
		/// this order.
		/// </summary>
		protected List<SSHPacketIOManager.PacketHandler> PacketHandlersInternal;
		protected PacketHandlerPriorityComparer PacketHandlerPriorityComparerInternal;

		/// <summary>
		/// Packets that no handler or selector took, in arrival order, waiting for a matching
		/// ReceivePayload.
		/// </summary>
		protected List<SSHPacket> ReceivedPacketsInternal;
		/// <summary>
		/// Selectors are matched first-in first-out, so the oldest waiting receive gets a contested
		/// packet.
		/// </summary>
		protected LinkedList<PacketSelector> ReceivedPacketSelectorsInternal;

		private PacketSelectorCache PacketSelectorCacheInternal;
		private PacketIOAsyncOperationCache PacketIOAsyncOperationCacheInternal;

		private Thread m_readThread;
		/// <summary>
		/// Set when the read thread dies from an exception; VerifyConnection reports it on later
		/// receives and sends.
		/// </summary>
		private Exception m_readThreadException;

		#endregion

		public SSHPacketIOManager()
			: base()
		{
			m_lock = new object();
			m_packetReceiveLock = new object();
			m_packetSendLock = new object();
			m_onPacketReceiveLock = new object();

			this.PacketReceiversInternal = new List<ISSHPacketReceiver>();
			this.PacketSendersInternal = new List<ISSHPacketSender>();
			this.PacketPayloadMapInternal = new Dictionary<byte, Type>();

			this.ReceivedPacketsInternal = new List<SSHPacket>();
			this.ReceivedPacketSelectorsInternal = new LinkedList<PacketSelector>();
			this.PacketSelectorCacheInternal = new PacketSelectorCache();
			this.PacketIOAsyncOperationCacheInternal = new PacketIOAsyncOperationCache();

			this.PacketHandlersInternal = new List<SSHPacketIOManager.PacketHandler>();
			this.PacketHandlerPriorityComparerInternal = new PacketHandlerPriorityComparer();
		}

		/// <summary>
		/// Handlers return true to claim a packet, which stops it from reaching the registered
		/// handlers and selectors.
		/// </summary>
		public event PacketReceivedDelegate PacketReceived;
		public event WaitingForPacketsDelegate WaitingForPackets;
		// PacketStreamEnded is used to signal the end of packet reception. This happens when 
		// the read thread exits with no unexpected exceptions.
		public event PacketStreamEndedDelegate PacketStreamEnded;


		#region Properties

		public SSHConnectionManager ConnectionManager
		{
			get { return this.ConnectionManagerInternal; }
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Senders are called in the order they were added, ahead of this manager, which writes the
		/// payload last in the chain.
		/// </summary>
		public void AddPacketSender( ISSHPacketSender sender )
		{
			lock( m_packetSendLock )
			{
				this.PacketSendersInternal.Add( sender );
			}
		}

		/// <summary>
		/// Receivers run in the order they were added, ahead of the manager's own ReadPacket, which
		/// always runs last.
		/// </summary>
		public void AddPacketReceiver( ISSHPacketReceiver receiver )
		{
			lock( m_packetReceiveLock )
			{
				this.PacketReceiversInternal.Add( receiver );
			}
		}

		public void AddPacketPayloadType<T>( byte id )
			where T : SSHPacketPayload
		{
			// Registers the type only, because AddPacketHandler ignores a null delegate.
			this.AddPacketPayloadType<T>( id, null, SSHPacketIOManager.PacketHandlerTypeHandler );
		}

		public void AddPacketPayloadType<T>( byte id, PacketHandlerDelegate packetHandler, byte priority )
			where T : SSHPacketPayload
		{
			Type payloadType = typeof( T );
			lock( m_packetReceiveLock )
			{
				// Dictionary.Add throws ArgumentException if the ID is already mapped, and in that
				// case no handler is added.
				this.PacketPayloadMapInternal.Add( id, payloadType );
			}

			this.AddPacketHandler( id, packetHandler, priority );
		}

		/// <summary>
		/// IDs that are not mapped are skipped. Handlers registered for those IDs stay in place.
		/// </summary>
		public void RemovePacketPayloadTypes( params byte[] ids )
		{
			lock( m_packetReceiveLock )
			{
				foreach( byte id in ids )
				{
					this.PacketPayloadMapInternal.Remove( id );
				}
			}
		}

		public void AddPacketHandler( byte idMask, PacketHandlerDelegate packetHandler, byte priority )
		{
			// A null delegate is ignored, which allows the type-only overload of
			// AddPacketPayloadType.
			if( packetHandler == null )
				return;

			lock( m_packetReceiveLock )
			{
				PacketHandler newHandler = new PacketHandler( idMask, priority, packetHandler );
				this.AddPacketHandler( newHandler );
			}
		}

		public void AddPacketHandler( SSHPacketIOManager.PacketHandler handler )
		{
			lock( m_packetReceiveLock )
			{
				// BinarySearch returns the complement of the insertion point when no equal
				// priority exists. Complementing it gives a position that keeps the list sorted.
				// When equal priorities exist, the handler goes just before whichever equal entry
				// the search lands on, so order among same-priority handlers is not the order of
				// addition.
				int index = this.PacketHandlersInternal.BinarySearch( handler, this.PacketHandlerPriorityComparerInternal );
				if( index < 0 )
					index = ~index;

				this.PacketHandlersInternal.Insert( index, handler );
			}
		}

		public void AddPacketHandlers( IEnumerable<PacketHandler> handlers )
		{
			if( handlers == null )
				return;

			lock( m_packetReceiveLock )
			{
				foreach( PacketHandler handler in handlers )
				{
					this.AddPacketHandler( handler );
				}
			}
		}

		/// <summary>
		/// Each delegate removes only its first matching entry. Delegates compare by target and
		/// method, so a delegate added twice needs two removals.
		/// </summary>
		public void RemovePacketHandlers( params PacketHandlerDelegate[] packetHandlers )
		{
			lock( m_packetReceiveLock )
			{
				foreach( PacketHandlerDelegate packetHandler in packetHandlers )
				{
					int index = this.PacketHandlersInternal.FindIndex(
						delegate( SSHPacketIOManager.PacketHandler _handler )
						{
							return _handler.HandlerMethod.Equals( packetHandler );
						} );

					if( index >= 0 )
						this.PacketHandlersInternal.RemoveAt( index );
				}
			}
		}

		#endregion Public Methods

		#region SSHConnectionManager overrides

		/// <summary>
		/// The connected flag is read under m_lock but set only after the fields are assigned and
		/// the read thread is started. A second call while connected does nothing.
		/// </summary>
		public virtual void DoConnect( SSHConnectionManager connectionManager, ISSHIOManager ioManager,
			SSHProtocolManager protocolManager )
		{
			bool connected;

			lock( m_lock )
			{
				connected = this.ConnectedInternal;
			}

			if( connected == false )
			{
				this.ConnectionManagerInternal = connectionManager;
				this.IOManagerInternal = ioManager;
				this.ProtocolManagerInternal = protocolManager;
				this.TraceWriterInternal = connectionManager.TraceWriter;

				// The read thread is created and started here to allow derived classes to
				// do something before reading packets all together.
				if( ( m_readThread == null ) && this.WantsReadThread() )
				{
					// A background thread, so a blocked read does not keep the process alive.
					m_readThread = new Thread( this.ReadThread );
					m_readThread.Name = string.Format( "{0}.Read", this.GetType().Name );
					m_readThread.IsBackground = true;
					m_readThreadException = null;
					m_readThread.Start();
				}

				lock( m_lock )
				{
					this.ConnectedInternal = true;
				}
			}
		}

		/// <summary>
		/// The flag is cleared under the same lock that reads it, so only one caller runs the
		/// teardown below.
		/// </summary>
		public virtual void DoDisconnect()
		{
			bool disconnecting;

			lock( m_lock )
			{
				disconnecting = this.ConnectedInternal;

				if( disconnecting )
					this.ConnectedInternal = false;
			}

			if( disconnecting )
			{
				// read thread
				if( m_readThread != null )
				{
					// Shut down read stream to wake up blocked ReadPacket call and then wait for thread to end.
					this.IOManagerInternal.ShutdownRead();
					if( this.TraceWriterInternal != null )
						this.TraceWriterInternal.WriteLine( "{0}.DoDisconnect() read shut down. Waiting for thread to join", this.GetType().Name );
					// Joining before clearing the lists ensures the read thread no longer
					// dispatches into the collections being emptied.
					m_readThread.Join();
					m_readThread = null;
				}

				this.ReceivedPacketsInternal.Clear();

				this.PacketReceiversInternal.Clear();
				this.PacketSendersInternal.Clear();
				this.PacketHandlersInternal.Clear();
				this.PacketPayloadMapInternal.Clear();

				this.IOManagerInternal = null;
				this.ProtocolManagerInternal = null;

				// Runs last, so woken ReceivePayload calls meet an already disconnected manager
				// and fail in VerifyConnection instead of waiting out their timeout.
				this.SignalPacketReception();
			}
		}

		#endregion SSHConnectionManager overrides

		#region ISSHPacketPayloadFactory Members

		/// <summary>
		/// Both factory members read the shared payload map under m_packetReceiveLock, the same
		/// lock used by AddPacketPayloadType and RemovePacketPayloadTypes.
		/// </summary>
		SSHPacketPayload ISSHPacketPayloadFactory.Create( byte payloadID )
		{
			return SSHPacketIOManager.DefaultSSHPacketPayloadFactoryCreate( payloadID, this.PacketPayloadMapInternal, m_packetReceiveLock );
		}

		Type ISSHPacketPayloadFactory.Map( byte payloadID )
		{
			return SSHPacketIOManager.DefaultSSHPacketPayloadFactoryMap( payloadID, this.PacketPayloadMapInternal, m_packetReceiveLock );
		}

		#endregion ISSHPacketPayloadFactory Members

		/// <summary>
		/// Default implementation of ISSHPacketPayloadFactory.Create
		/// </summary>
		/// <param name="payloadID">The id of the payload for which an instance is wanted.</param>
		/// <param name="map">Dictionary of known payload IDs to known SSHPacketPayload-derived types.</param>
		/// <param name="synchronizingObject">Object on which synchronization to access the dictionary is done.</param>
		/// <returns>An SSHPacketPayload-derived instance or null if map contains no mapping.</returns>
		public static SSHPacketPayload DefaultSSHPacketPayloadFactoryCreate( byte payloadID, IDictionary<byte, Type> map, object synchronizingObject )
		{
			SSHPacketPayload payload;
			Type mappedType;
			bool mapped;

			lock( synchronizingObject )
			{
				// Only the lookup is locked; constructing the instance happens outside the lock.
				mapped = map.TryGetValue( payloadID, out mappedType );
			}

			if( mapped )
				payload = ( SSHPacketPayload )Activator.CreateInstance( mappedType );
			else
				payload = null;

			return payload;
		}

		/// <summary>
		/// Default implementation of ISSHPacketPayloadFactory.Map
		/// </summary>
		/// <param name="payloadID">The id of the payload for which a type is wanted.</param>
		/// <param name="map">Dictionary of known payload IDs to known SSHPacketPayload-derived types.</param>
		/// <param name="synchronizingObject">Object on which synchronization to access the dictionary is done.</param>
		/// <returns>The SSHPacketPayload-derived type or null if map contains no mapping.</returns>
		public static Type DefaultSSHPacketPayloadFactoryMap( byte payloadID, IDictionary<byte, Type> map, object synchronizingObject )
		{
			Type mappedType = null;
			lock( synchronizingObject )
			{
				map.TryGetValue( payloadID, out mappedType );
			}

			return mappedType;
		}

		/// <summary>
		/// Derived classes return false to read packets some other way. DoConnect then starts no
		/// thread, and DoDisconnect skips the read shutdown and join.
		/// </summary>
		protected virtual bool WantsReadThread()
		{
			return true;
		}

		#region Packet sending and receiving

		/// <summary>
		/// Loops until ReceivePacket yields null. A normal end raises PacketStreamEnded, while an
		/// exception is stored for VerifyConnection, logged with its inner-exception chain, and
		/// wakes every waiting selector.
		/// </summary>
		private void ReadThread()
		{
			try
			{
				while( true )
				{
					SSHPacket packet = this.ReceivePacket();
					if( packet == null )
						break;

					// Serializes dispatch with AddArtificialReceivedPacket, so two packets are
					// never routed at the same time.
					lock( m_onPacketReceiveLock )
					{
						this.OnPacketReceived( packet, true );
					}
				}

				this.TraceWriterInternal.WriteLine( "{0}.ReadThread() ending", this.GetType().Name );

				if( this.PacketStreamEnded != null )
					this.PacketStreamEnded();
			}
			catch( Exception ex )
			{
				lock( m_lock )
				{
					m_readThreadException = ex;
				}

				this.TraceWriterInternal.WriteLine( "{0}.ReadThread() ends because {1} was thrown. Exception will be safely ignored", this.GetType().Name, ex.GetType().Name );

				string infoString = SSHException.BuildExceptionInformationString( "-->", ex );
				this.TraceWriterInternal.WriteLine( infoString );
				ex = ex.InnerException;
				while( ex != null )
				{
					infoString = SSHException.BuildExceptionInformationString( "-->Inner exception: ", ex );
					this.TraceWriterInternal.WriteLine( infoString );
					ex = ex.InnerException;
				}

				// Without this, receivers blocked in WaitForPackets would sleep until their
				// timeout even though no packet can arrive.
				this.SignalPacketReception();
			}
		}

		/// <summary>
		/// Starts the receiver chain: the first registered receiver, or this manager if none are
		/// registered, gets the enumerator and must pass the packet on to the next one. The packet
		/// built along the chain comes back through the ref argument.
		/// </summary>
		protected SSHPacket ReceivePacket()
		{
			int packetLength = 0;
			PacketProcessorEnumerator<ISSHPacketReceiver> enumerator =
				new PacketProcessorEnumerator<ISSHPacketReceiver>( this.PacketReceiversInternal.GetEnumerator(), this );
			enumerator.MoveNext();
			ISSHPacketReceiver receiver = enumerator.Current;
			Stream rawInputStream = this.IOManagerInternal.InputStream;
			SSHPacket packet = null;
			int count = 0;

			receiver.ReadPacket( enumerator, rawInputStream, ref count, ref packet, ref packetLength );

			return packet;
		}

		protected bool OnPacketReceived( SSHPacket packet )
		{
			return this.OnPacketReceived( packet, true );
		}

		/// <summary>
		/// Routing order is the PacketReceived event, then matching handlers by priority, then the
		/// oldest matching selector, then the queue. The first one that claims the packet stops the
		/// rest. The return value tells whether anything other than the queue took it.
		/// </summary>
		protected bool OnPacketReceived( SSHPacket packet, bool trace )
		{
			bool handled = false;
			byte id = packet.OpaquePayload.ID;
			string idString;
			string traceString = string.Empty;

			idString = this.TracePacketReceived( packet, id );
			// TracePacketReceived returns null for channel data, which turns tracing off for that
			// packet.
			if( idString == null )
				trace = false;

			packet.IDString = idString;
			if( trace )
			{
				// Trace all other packet types except CHANNEL_DATA
				SSHPayload _payload = packet.OpaquePayload;
				traceString = string.Format( "{0}.OnPacketReceived(): Received {1}", this.GetType().Name, idString );
			}

			if( this.PacketReceived != null )
			{
				handled = this.PacketReceived( packet );
				if( handled && trace )
					this.TraceWriterInternal.WriteLine( "{0}. Handled by PacketReceived event.", traceString );
			}

			if( !handled )
			{
				PacketHandler[] handlers;
				lock( m_packetReceiveLock )
				{
					// A snapshot copy, so handlers can add or remove handlers while this loop runs
					// without the lock being held.
					handlers = this.PacketHandlersInternal.ToArray();
				}

				foreach( PacketHandler handler in handlers )
				{
					bool isMatch;

					if( handler.IsMask )
						isMatch = ( ( handler.IDMask & id ) == id );
					else
						isMatch = ( handler.IDMask == id );

					if( isMatch )
					{
						if( trace )
							this.TraceWriterInternal.WriteLine( "{0}. Given to handler {1}...", traceString, handler.HandlerMethod.Method );

						try
						{
							// Assigning inside the condition both records the result and stops at
							// the first handler that returns true.
							if( handled = handler.HandlerMethod( packet ) )
								// Packet was handled do not send it to other handlers
								break;
						}
						catch( Exception exception )
						{
							string infoString = SSHException.BuildExceptionInformationString( "-->", exception );
							this.TraceWriterInternal.WriteLine( infoString );
							exception = exception.InnerException;
							while( exception != null )
							{
								infoString = SSHException.BuildExceptionInformationString( "-->Inner exception: ", exception );
								this.TraceWriterInternal.WriteLine( infoString );
								exception = exception.InnerException;
							}
							this.TraceWriterInternal.WriteLine( "Packet is considered handled" );
							// A throwing handler counts as having handled the packet, so the
							// packet is neither passed to selectors nor queued.
							handled = true;
						}
					}
				}
			}

			if( !handled )
			{
				PacketSelector packetSelector = null;

				lock( m_packetReceiveLock )
				{
					// Try to find a packet selector that wants this packet.
					for( LinkedListNode<PacketSelector> node = this.ReceivedPacketSelectorsInternal.First;
						 !handled && node != null;
						 node = node.Next )
					{
						packetSelector = node.Value;
						if( handled = this.SelectPacket( packet, packetSelector ) )
						{
							if( trace )
								this.TraceWriterInternal.WriteLine( "{0}. Selected by {1:X}. Signaling event.", traceString, packetSelector.TraceID );

							// Packet is to be passed to packetSelector.
							packetSelector.Packet = packet;
							// Remove packet selector from list to avoid another push below.
							this.ReceivedPacketSelectorsInternal.Remove( node );
							// Signal the selector that a match was found.
							if( packetSelector.EventWaitHandle == null )
								break;

							packetSelector.EventWaitHandle.Set();
							break;
						}
					}

					// No packet selector?
					if( !handled )
					{
						// Just trace
						if( trace )
							this.TraceWriterInternal.WriteLine( "{0}. Added to packet list.", traceString );

						// Queue packet.
						this.ReceivedPacketsInternal.Add( packet );
					}
				}
			}

			return handled;
		}

		/// <summary>
		/// A payload matches when its exact runtime type is listed and, if a predicate is present,
		/// the predicate accepts it. Derived types of a listed type do not match.
		/// </summary>
		protected bool SelectPacket( SSHPacket packet, PacketSelector packetSelector )
		{
			Type[] targetPayloadTypes = packetSelector.PayloadTypes;
			Predicate<SSHPacketPayload> matchMethod = packetSelector.MatchPayload;

			SSHPacketPayload payload = packet.OpaquePayload;
			Type payloadType = payload.GetType();

			return this.SelectPacket( payload, payloadType, targetPayloadTypes, matchMethod );
		}

		protected bool SelectPacket( SSHPacketPayload payload, Type payloadType, Type[] targetPayloadTypes,
			Predicate<SSHPacketPayload> matchMethod )
		{
			int payloadTypesLen = targetPayloadTypes.Length;
			for( int payloadTypesIdx = 0; payloadTypesIdx < payloadTypesLen; payloadTypesIdx++ )
			{
				// Type.Equals compares exact types, so subclasses are not accepted.
				if( targetPayloadTypes[ payloadTypesIdx ].Equals( payloadType ) )
				{
					bool match = true;
					if( matchMethod != null )
						match = matchMethod( payload );

					if( match )
						return true;
				}
			}

			return false;
		}

		public PayloadType ReceivePayload<PayloadType>()
			where PayloadType : SSHPacketPayload, new()
		{
			return this.ReceivePayload( null, true, true, typeof( PayloadType ) ) as PayloadType;
		}

		public PayloadType ReceivePayload<PayloadType>( bool wait )
			where PayloadType : SSHPacketPayload, new()
		{
			return this.ReceivePayload<PayloadType>( wait, true );
		}

		public PayloadType ReceivePayload<PayloadType>( bool wait, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return this.ReceivePayload( null, wait, trace, typeof( PayloadType ) ) as PayloadType;
		}

		public SSHPacketPayload ReceivePayload( params Type[] payloadTypes )
		{
			return this.ReceivePayload( null, true, true, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, params Type[] payloadTypes )
		{
			return this.ReceivePayload( match, true, true, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, bool wait, params Type[] payloadTypes )
		{
			return this.ReceivePayload( match, wait, true, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, bool wait, bool trace, params Type[] payloadTypes )
		{
			int timeout;

			// A zero timeout means a single look at the queue with no waiting.
			if( wait )
				timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;
			else
				timeout = 0;

			return this.ReceivePayload( match, timeout, true, null, trace, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, int timeout, bool trace, params Type[] payloadTypes )
		{
			return this.ReceivePayload( match, timeout, true, null, trace, payloadTypes );
		}

		/// <summary>
		/// With a non-zero timeout, the method loops: it scans the queue and, the first time
		/// nothing matches, registers a selector, then waits on it. A packet delivered to the
		/// selector ends the loop. A wake with no packet, such as from SignalPacketReception, goes
		/// back to scanning, where VerifyConnection throws if the manager has disconnected. On
		/// timeout it throws SSHTimeoutException or, when throwTimeoutException is false, returns
		/// null. A cancel always returns null.
		/// </summary>
		public virtual SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, int timeout, bool throwTimeoutException,
			WaitHandle cancelReceive, bool trace, params Type[] payloadTypes )
		{
			SSHPacket packet = null;
			SSHPacketPayload payload = null;
			LinkedListNode<SSHPacketIOManager.PacketSelector> packetSelectorNode = null;
			int count = payloadTypes.Length;
			// A timeout of zero skips selector creation, so the do-while below runs exactly once.
			bool needPacketSelector = ( timeout != 0 );

			string payloadTypesString = PayloadTypesToString( payloadTypes );
#pragma warning disable 219, 168
			string traceString = String.Empty;
			if( trace )
				traceString = this.GetType().Name;
#pragma warning restore 219, 168

			// Loop until packet is received or ReceivePayloadTimeout has expired.
			do
			{
				if( trace )
					this.TraceWriterInternal.WriteLine( "{2}.ReceivePayload() scans list for {0} packet type(s): {1}...", count, payloadTypesString, traceString );

				// The ref node is created on the first empty scan and reused afterward, so the
				// selector is queued only once per call.
				packet = this.ReceivePayloadCore( match, needPacketSelector, trace, payloadTypes, ref packetSelectorNode );

				if( packet != null )
				{
					payload = packet.OpaquePayload;
					if( trace && ( packet.IDString != null ) )
						this.TraceWriterInternal.WriteLine( "...{0}.ReceivePayload() takes packet {1} from list", traceString, packet.IDString );
					break;
				}

				// Wait for new packets only if receive loop is to be done again.
				if( needPacketSelector )
				{
					// Non-null here, because ReceivePayloadCore always creates a node when asked
					// and no packet was found.
					PacketSelector packetSelector = packetSelectorNode.Value;
					if( trace )
						this.TraceWriterInternal.WriteLine( "...{0}.ReceivePayload() waits for packet using selector {1:X}", traceString, packetSelector.TraceID );

					// A packet handed to the selector just as the wait ended, cancelled or timed out,
					// is still taken below.
					if( !this.WaitForPackets( timeout, cancelReceive, trace, packetSelector ) && !this.UnlinkPacketSelector( packetSelectorNode ) )
					{
						// WaitForPackets has timed out or has been cancelled.
						bool cancelled = false;
						if( cancelReceive != null )
							cancelled = cancelReceive.WaitOne( 0 );

						if( cancelled && trace )
							this.TraceWriterInternal.WriteLine( "...{0}.ReceivePayload() selector {1:X} canceled", traceString, packetSelector.TraceID );

						// Always release packet selector.
						this.ReleasePacketSelectorNode( packetSelectorNode );
						packetSelectorNode = null;

						// If receive was cancelled, just break. Otherwise...
						if( cancelled )
							break;

						// Stop looping because the wait has timed out.
						this.TraceWriterInternal.WriteLine( "{0} has timed out after {1}ms waiting for {2}", string.Format( "   ...{0}.ReceivePayload()", traceString ), timeout, payloadTypesString );
						lock( m_packetReceiveLock )
						{
							// Dumps the queue contents on timeout so the trace shows which packets
							// arrived instead of the one expected.
							this.TraceWriterInternal.WriteLine( "{0} packets still in receive list:", this.ReceivedPacketsInternal.Count );
							foreach( SSHPacket p in this.ReceivedPacketsInternal )
							{
								this.TraceWriterInternal.WriteLine( "- {0}", p.IDString );
							}
						}
						// Throw exception to give some indication that something is amiss.
						if( !throwTimeoutException )
							break;

						if( String.IsNullOrEmpty( traceString ) )
							traceString = this.GetType().Name;

						throw new SSHTimeoutException( timeout, traceString + ".ReceivePayload()", payloadTypesString );
					}
					else
					{
						// A packet has been received or the event was signalled on the wait's timeout.
						// Is it the packet that was expected?
						if( ( packet = packetSelector.Packet ) != null )
						{
							if( trace )
								this.TraceWriterInternal.WriteLine( "...{0}.ReceivePayload() takes packet {1} from selector {2:X}",
																	traceString, packet.IDString, packetSelector.TraceID );

							payload = packet.OpaquePayload;

							// Always release packet selector.
							this.ReleasePacketSelectorNode( packetSelectorNode );
							packetSelectorNode = null;

							break;
						}
					}
				}
				// Loop receive operation
			}
			while( needPacketSelector );

			return payload;
		}

		// Takes the selector out of the list, so no packet reaches it any more, and tells whether one
		// already has.
		protected bool UnlinkPacketSelector( LinkedListNode<PacketSelector> packetSelectorNode )
		{
			lock( m_packetReceiveLock )
			{
				if( packetSelectorNode.List != null )
					packetSelectorNode.List.Remove( packetSelectorNode );
			}

			return packetSelectorNode.Value.Packet != null;
		}

		/// <summary>
		/// Safe to call for a node that is already unlinked. It clears the request fields so the
		/// pooled selector keeps no payload types, predicate or packet.
		/// </summary>
		protected void ReleasePacketSelectorNode( LinkedListNode<PacketSelector> packetSelectorNode )
		{
			lock( m_packetReceiveLock )
			{
				LinkedList<PacketSelector> list = packetSelectorNode.List;
				if( list != null )
					list.Remove( packetSelectorNode );
			}

			PacketSelector packetSelector = packetSelectorNode.Value;
			packetSelector.PayloadTypes = null;
			packetSelector.MatchPayload = null;
			packetSelector.Packet = null;
			packetSelector.TraceID = 0;
			this.PacketSelectorCacheInternal.ReleaseObject( packetSelectorNode );
		}

		#region Begin / End Receive

		/// <summary>
		/// Uses the connection's ReceivePayloadTimeout as the wait limit.
		/// </summary>
		public IAsyncResult BeginReceivePayload( AsyncCallback callback, Object state,
			Predicate<SSHPacketPayload> match, bool trace, params Type[] payloadTypes )
		{
			int timeout = this.ConnectionManagerInternal.ReceivePayloadTimeout;
			return this.BeginReceivePayload( callback, state, match, timeout, trace, payloadTypes );
		}

		public IAsyncResult BeginReceivePayload( AsyncCallback callback, Object state,
			Predicate<SSHPacketPayload> match, int timeout, bool trace, params Type[] payloadTypes )
		{
			return this.BeginReceivePayload( callback, state, match, timeout, null, trace, payloadTypes );
		}

		/// <summary>
		/// Checks the queue on the calling thread first; a hit completes synchronously. Otherwise a
		/// thread-pool worker waits on the selector and stores the payload or the exception in the
		/// returned operation, then completes it. EndReceivePayload collects the result either way.
		/// </summary>
		public IAsyncResult BeginReceivePayload( AsyncCallback callback, Object state,
			Predicate<SSHPacketPayload> match, int timeout, WaitHandle cancelReceive, bool trace, params Type[] payloadTypes )
		{
			LinkedListNode<PacketSelector> packetSelectorNode = null;
			int count = payloadTypes.Length;
			string payloadTypesString = PayloadTypesToString( payloadTypes );

			if( trace )
				this.TraceWriterInternal.WriteLine( "{2}.BeginReceivePayload() looks for {0} packet type(s): {1}...", count, payloadTypesString, this.GetType().Name );

			// Is packet already there?
			SSHPacketPayload payload = null;
			// needPacketSelector is true, so on a miss the selector is registered before any
			// worker starts and no packet can slip past between the check and the wait.
			SSHPacket packet = this.ReceivePayloadCore( match, true, trace, payloadTypes, ref packetSelectorNode );
			if( packet != null )
			{
				payload = packet.OpaquePayload;
				if( trace && ( packet.IDString != null ) )
					this.TraceWriterInternal.WriteLine( "...{0}.BeginReceivePayload() takes packet {1}", this.GetType().Name, packet.IDString );
			}

			bool completedSynchronously = ( payload != null );
			PacketIOAsyncOperation asyncOperation = this.PacketIOAsyncOperationCacheInternal.AcquireObject();
			asyncOperation.Callback = callback;
			asyncOperation.State = state;
			asyncOperation.Payload = payload;

			if( completedSynchronously )
			{
				// Packet has already been found.
				asyncOperation.CompletedSynchronously = true;
			}
			else
			{
				// The worker captures packetSelectorNode and packet from this method, and it is
				// the only code that uses them after this point.
				ThreadPool.QueueUserWorkItem(
					delegate( object callbackState )
					{
						try
						{
							// Packet was on its way.
							PacketSelector packetSelector = packetSelectorNode.Value;
							do
							{
								if( trace )
									this.TraceWriterInternal.WriteLine( "{0} on ThreadPool waits for new packets...", this.GetType().Name );

								// A packet handed to the selector just as the wait ended is still taken below.
								if( !this.WaitForPackets( timeout, cancelReceive, trace, packetSelector ) && !this.UnlinkPacketSelector( packetSelectorNode ) )
								{
									if( trace )
										this.TraceWriterInternal.WriteLine( "{0} has timed out after {1}ms waiting for {2}", "   ...SSHPacketIOManager's receivePayloadThread()", timeout, payloadTypesString );

									// Unlike the synchronous path, a timeout here always throws,
									// and a cancel also ends up here, because both make
									// WaitForPackets return false.
									throw new SSHTimeoutException( timeout, "ReceivePayload()", payloadTypesString );
								}

								if( trace )
									this.TraceWriterInternal.WriteLine( "{2} on ThreadPool looks for {0} packet type(s): {1}...", count, payloadTypesString, this.GetType().Name );

								// The packet handed to the selector, else one that reached the list.
								packet = packetSelector.Packet ?? this.ReceivePayloadCore( match, true, trace, payloadTypes, ref packetSelectorNode );
								if( packet != null )
								{
									asyncOperation.Payload = packet.OpaquePayload;
									if( trace && ( packet.IDString != null ) )
										this.TraceWriterInternal.WriteLine( "{0} on ThreadPool takes packet {1}", this.GetType().Name, packet.IDString );
								}
								// else loop
							}
							while( ( asyncOperation.Payload == null ) );
						}
						catch( Exception exception )
						{
							asyncOperation.Exception = exception;
						}
						finally
						{
							// Always release packet selector, so no later packet is handed to it.
							this.ReleasePacketSelectorNode( packetSelectorNode );
							// Completes the operation on every path, so EndReceivePayload never
							// blocks forever.
							asyncOperation.OperationCompleted();
						}
					} );
			}

			return asyncOperation;
		}

		/// <summary>
		/// Blocks until the operation completes, then returns the operation to the pool. The caller
		/// must not touch asyncResult after this call.
		/// </summary>
		public SSHPacketPayload EndReceivePayload( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			PacketIOAsyncOperation asyncOperation = asyncResult as PacketIOAsyncOperation;
			if( asyncOperation == null )
				throw new ArgumentException( "Invalid IAsyncResult instance", "asyncResult" );

			if( !asyncOperation.IsCompleted )
				asyncOperation.AsyncWaitHandle.WaitOne();

			SSHPacketPayload payload = asyncOperation.Payload;
			Exception exception = asyncOperation.Exception;

			this.PacketIOAsyncOperationCacheInternal.ReleaseObject( asyncOperation );

			if( exception != null )
			{
				// Timeouts are rethrown as SSHTimeoutException. Any other worker failure is
				// wrapped in SSHException with the original as InnerException.
				if( exception is SSHTimeoutException )
					throw exception;

				throw new SSHException( "An exception was thrown in an asynchronous ReceivePayload operation. See InnerException for details", exception );
			}

			return payload;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Joins the type names with ", ", so { A, B } becomes "A, B" and an empty array gives an
		/// empty string.
		/// </summary>
		public static string PayloadTypesToString( params Type[] payloadTypes )
		{
			StringBuilder builder = new StringBuilder();
			foreach( Type t in payloadTypes )
			{
				if( builder.Length > 0 )
					builder.Append( ", " );
				builder.Append( t.Name );
			}
			return builder.ToString();
		}

		/// <summary>
		/// Throws through VerifyConnection when the manager is disconnected or the read thread has
		/// failed. It then removes and returns the oldest queued packet that matches. On a miss,
		/// when needPacketSelector is set and no node exists yet, it queues a new selector while
		/// still holding the lock, so that no packet can arrive unseen in between.
		/// </summary>
		protected virtual SSHPacket ReceivePayloadCore( Predicate<SSHPacketPayload> match, bool needPacketSelector, bool trace, Type[] payloadTypes, ref LinkedListNode<PacketSelector> packetSelectorNode )
		{
			SSHPacket packet = null;

			this.VerifyConnection();
			lock( m_packetReceiveLock )
			{
				int foundPacket = this.ReceivedPacketsInternal.FindIndex(
					delegate( SSHPacket _packet )
					{
						SSHPacketPayload payload = _packet.OpaquePayload;
						Type payloadType = payload.GetType();
						return this.SelectPacket( payload, payloadType, payloadTypes, match );
					} );

				if( foundPacket >= 0 )
				{
					// Take packet from list of received packets
					packet = this.ReceivedPacketsInternal[ foundPacket ];
					this.ReceivedPacketsInternal.RemoveAt( foundPacket );
				}
				else
				{
					// The caller requested a packet selector and one was not already created
					if( needPacketSelector && ( packetSelectorNode == null ) )
					{
						// None found. Create and push a packet selector for the expected payload.
						packetSelectorNode = this.PacketSelectorCacheInternal.AcquireObject();
						PacketSelector packetSelector = packetSelectorNode.Value;
						packetSelector.PayloadTypes = payloadTypes;
						packetSelector.MatchPayload = match;
						// The tick count serves only as a label in trace output and may repeat
						// between selectors.
						packetSelector.TraceID = Environment.TickCount;
						packetSelector.Packet = null;
						this.ReceivedPacketSelectorsInternal.AddLast( packetSelectorNode );
					}
				}
			}

			return packet;
		}

		/// <summary>
		/// Returns true only when the selector's event fired. A cancel or a timeout both return
		/// false, and if both the cancel handle and the event are signalled, WaitAny reports the
		/// cancel at index 0 first. Timeout.Infinite (-1) waits with no limit.
		/// </summary>
		protected virtual bool WaitForPackets( int timeout, WaitHandle cancelWait, bool trace, PacketSelector packetSelector )
		{
			this.OnWaitingForPackets();

			bool signalled;
			if( cancelWait != null )
			{
				// Slot 0 holds the caller's cancel handle; the selector cache clears it when the
				// selector is reused.
				packetSelector.WaitHandles[ 0 ] = cancelWait;
				signalled = ( WaitHandle.WaitAny( packetSelector.WaitHandles, timeout ) == 1 );
			}
			else
			{
				signalled = packetSelector.EventWaitHandle.WaitOne( timeout );
			}

			return signalled;
		}

		#endregion

		#endregion Packet sending and receiving

		public int SendPayload( SSHPacketPayload payload )
		{
			return this.SendPayload( payload, true );
		}

		public virtual int SendPayload( SSHPacketPayload payload, bool trace )
		{
			SSHPacket packet = SSHPacket.Create( payload );
			return this.SendPacket( packet, trace );
		}

		public int SendPacket( SSHPacketPayload payload )
		{
			return this.SendPayload( payload );
		}

		public int SendPacket( SSHPacket packet )
		{
			return this.SendPacket( packet, true );
		}

		/// <summary>
		/// Throws through VerifyConnection when the manager is disconnected or the read thread has
		/// failed. It then runs the sender chain in registration order with this manager last,
		/// adding up the bytes written through the ref count.
		/// </summary>
		public virtual int SendPacket( SSHPacket packet, bool trace )
		{
			this.VerifyConnection();

			int count = 0;
			PacketProcessorEnumerator<ISSHPacketSender> enumerator =
				new PacketProcessorEnumerator<ISSHPacketSender>( this.PacketSendersInternal.GetEnumerator(), this );
			enumerator.MoveNext();
			ISSHPacketSender sender = enumerator.Current;
			Stream rawOutputStream = this.IOManagerInternal.OutputStream;

			if( trace )
			{
				// The ID byte is cast to the enum for tracing only; channel data is left out to
				// keep the trace small.
				SSHConstants.PacketID id = ( SSHConstants.PacketID )packet.OpaquePayload.ID;
				// trace all info EXCEPT channel data
				if( id != SSHConstants.PacketID.SSH_MSG_CHANNEL_DATA )
					this.TraceWriterInternal.WriteLine( "{0}.SendPacket(): {1}", this.GetType().Name, id );
			}

			sender.WritePacket( enumerator, rawOutputStream, packet, ref count );

			return count;
		}

		#region Send/Receive Helpers

		public static ISSHPacketSender GetNextPacketSender( IEnumerator<ISSHPacketSender> enumerator )
		{
			return SSHPacketIOManager.GetNextPacketProcessor<ISSHPacketSender>( enumerator );
		}

		public static ISSHPacketReceiver GetNextPacketReceiver( IEnumerator<ISSHPacketReceiver> enumerator )
		{
			return SSHPacketIOManager.GetNextPacketProcessor<ISSHPacketReceiver>( enumerator );
		}

		/// <summary>
		/// Returns default(T), which is null for the interfaces above, once the enumerator is
		/// exhausted.
		/// </summary>
		public static T GetNextPacketProcessor<T>( IEnumerator<T> enumerator )
		{
			T next = default( T );

			if( enumerator.MoveNext() )
				next = enumerator.Current;

			return next;
		}

		/// <summary>
		/// Reads the single message-ID byte that starts the payload and counts it; derived classes
		/// may override how this byte is obtained.
		/// </summary>
		protected virtual byte ReadActualID( Stream stream, ref int count )
		{
			return SSHByte.Read( stream, ref count );
		}

		/// <summary>
		/// Wakes every waiting selector without giving it a packet and empties the list. A woken
		/// receive then finds Packet null, rescans the queue, and stops there if the manager has
		/// disconnected.
		/// </summary>
		protected void SignalPacketReception()
		{
			lock( m_packetReceiveLock )
			{
				for( LinkedListNode<PacketSelector> node = this.ReceivedPacketSelectorsInternal.First;
					 node != null;
					 node = node.Next )
				{
					node.Value.EventWaitHandle.Set();
				}

				this.ReceivedPacketSelectorsInternal.Clear();
			}
		}

		/// <summary>
		/// Hook that lets derived classes replace or adjust a freshly created packet before its
		/// payload is read.
		/// </summary>
		protected virtual SSHPacket OnSSHPacketCreated( SSHPacket packet )
		{
			return packet;
		}

		/// <summary>
		/// Raises WaitingForPackets before every blocking wait and always returns true.
		/// </summary>
		protected virtual bool OnWaitingForPackets()
		{
			bool waitAgain = true;

			if( this.WaitingForPackets != null )
				this.WaitingForPackets();

			return waitAgain;
		}

		/// <summary>
		/// Returns "ID/PayloadType seq#N" for tracing. It returns null for channel data, which
		/// tells OnPacketReceived not to trace that packet.
		/// </summary>
		protected virtual string TracePacketReceived( SSHPacket packet, Byte id )
		{
			SSHConstants.PacketID idEnum = ( SSHConstants.PacketID )id;

			if( idEnum == SSHConstants.PacketID.SSH_MSG_CHANNEL_DATA )
			{
				return null;
			}
			else
			{
				SSHPayload _payload = packet.OpaquePayload;

				return string.Format( "{0}/{1} seq#{2}",
									  idEnum.ToString(),
									  ( _payload != null ) ? _payload.GetType().Name : "<NULL PAYLOAD>",
									  packet.SequenceNumber );
			}
		}

		#region ISSHPacketReceiver Members

		/// <summary>
		/// This manager's place in the receiver chain, always last. It reads the ID, maps it to a
		/// registered type or falls back to UnknownPayload, builds the packet and has the payload
		/// read the rest of the stream. It then passes control on if the enumerator still has a
		/// receiver.
		/// </summary>
		void ISSHPacketReceiver.ReadPacket( IEnumerator<ISSHPacketReceiver> enumerator, Stream stream, ref int packetLength, ref SSHPacket packet, ref int count )
		{
			byte actualID = this.ReadActualID( stream, ref count );
			Type payloadType = ( ( ISSHPacketPayloadFactory )this ).Map( actualID );
			if( payloadType == null )
				payloadType = typeof( UnknownPayload );

			packet = SSHPacket.Create( payloadType );
			packet = this.OnSSHPacketCreated( packet );

			SSHPacketPayload payload = packet.OpaquePayload;
			// The packet length handed down the chain is given to the payload before Read so it
			// can size what it reads.
			payload.SetPacketLength( packetLength );

			payload.Read( stream, actualID, ref count );

			if( enumerator.MoveNext() )
				enumerator.Current.ReadPacket( enumerator, stream, ref packetLength, ref packet, ref count );
		}

		#endregion ISSHPacketProcessor Members

		#region SSHPacketSender Members

		/// <summary>
		/// This manager's place in the sender chain, always last. It writes the payload when there
		/// is one and then passes the same packet to any further sender.
		/// </summary>
		void ISSHPacketSender.WritePacket( IEnumerator<ISSHPacketSender> enumerator, Stream stream, SSHPacket packet, ref int count )
		{
			if( packet != null )
			{
				SSHPacketPayload payload = packet.OpaquePayload;
				if( payload != null )
				{
					payload.Write( stream, ref count );
				}
			}

			if( enumerator.MoveNext() )
			{
				enumerator.Current.WritePacket( enumerator, stream, packet, ref count );
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Two distinct failures: when disconnected, it throws with any read-thread exception
		/// attached as the inner exception. When still connected but the read thread has died, it
		/// throws with that exception.
		/// </summary>
		protected void VerifyConnection()
		{
			Exception exception;
			if( !this.VerifyConnection( out exception ) )
			{
				throw new SSHDisconnectedException( exception, "{0} is in the disconnected state.", this.GetType().Name );
			}

			if( exception != null )
			{
				throw new SSHDisconnectedException( exception, "{0} has been disconnected from an exception in the read thread. See the inner exception for details.", this.GetType().Name );
			}
		}

		/// <summary>
		/// The flag and the exception are read under one lock so they describe the same moment.
		/// </summary>
		protected virtual bool VerifyConnection( out Exception exception )
		{
			bool connectedInternal;

			lock( m_lock )
			{
				connectedInternal = this.ConnectedInternal;
				exception = m_readThreadException;
			}

			return connectedInternal;
		}

		#region Manual insertion of received packets

		/// <summary>
		/// The return value of the packet overload is discarded here.
		/// </summary>
		public void AddArtificialReceivedPacket( SSHPacketPayload payload )
		{
			SSHPacket packet = SSHPacket.Create( payload );
			this.AddArtificialReceivedPacket( packet );
		}

		/// <summary>
		/// Runs a locally built packet through the same handler, selector and queue routing as one
		/// read from the stream, serialized with the read thread through m_onPacketReceiveLock.
		/// </summary>
		public bool AddArtificialReceivedPacket( SSHPacket packet )
		{
			bool processed;
			lock( m_onPacketReceiveLock )
			{
				processed = this.OnPacketReceived( packet, true );
			}

			return processed;
		}

		#endregion Manual insertion of received packets
	}
}
