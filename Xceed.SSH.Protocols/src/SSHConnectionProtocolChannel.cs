/*
 * Keeps flow-control accounting for one channel of an SSH connection and sends and filters that
 * channel's packets around it. Outgoing payloads that consume window bytes are charged against the
 * peer's remote window. Payloads too large for the window or for the peer's maximum packet length
 * are split into chunks. A sender with no room blocks on RemoteWindowAdjustedInternal until
 * AddToRemoteWindow or OnClosed signals it. Incoming payloads addressed to this channel are
 * charged against the local window, and when it falls to the threshold a window-adjust packet tops
 * it back up toward the target size. The window counters and the state are shared across threads
 * under m_lock.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{

	/// <summary>
	/// Plugs into the packet send and receive chains (WritePacket, ReadPacket) and is also used
	/// directly through SendPayload and the ReceivePayload filters. Either way, window accounting
	/// happens once per payload.
	/// </summary>
	public class SSHConnectionProtocolChannel : ISSHPacketSender, ISSHPacketReceiver, IDisposable
	{
		/// <summary>
		/// Upper bound for window sizes and packet lengths, UInt32.MaxValue as the constructor's
		/// messages state. Remote inputs above it are rejected and local inputs are clamped to it.
		/// </summary>
		public const long MaxWindowSize = 0xffffffff;
		/// <summary>
		/// Int32.MaxValue. CurrentRemoteWindowSizeClamped and the chunk arithmetic in SendPayload
		/// cap values at this so they can be cast to int.
		/// </summary>
		public const long DefaultTargetWindowSize = 0x7fffffff;
		/// <summary>
		/// Default local threshold, equal to DefaultTargetWindowSize / 2 in integer division. The
		/// shorter constructor passes it.
		/// </summary>
		public const long DefaultWindowSizeAdjustThreshold = 0x3fffffff;
		/// <summary>
		/// Lower bound enforced by the MaximumRemotePacketLength setter.
		/// </summary>
		public const int MinimumRemotePacketLength = 1024;

		/// <summary>
		/// Guards the remote window, the add and subtract operations on the local window, and
		/// StateInternal. It also guards the Set in OnClosed.
		/// </summary>
		object m_lock;

		protected SSHConnectionProtocol ConnectionProtocolInternal;
		protected ISSHTraceWriter TraceWriterInternal;
		/// <summary>
		/// Channel number the peer assigned. It is written into outgoing payloads such as the
		/// window adjust in AdjustLocalWindow.
		/// </summary>
		protected int RecipientChannelInternal;
		/// <summary>
		/// This side's channel number. Incoming payloads are claimed only when their
		/// RecipientChannel equals it, and ToString prints it first.
		/// </summary>
		protected int SenderChannelInternal;
		protected long InitialRemoteWindowSizeInternal;
		protected long CurrentMaximumRemotePacketLengthInternal;
		protected long MaximumRemotePacketLengthInternal;
		/// <summary>
		/// Bytes the peer will still accept. SendPayload and ProcessPayloadForTransmit reduce it,
		/// and AddToRemoteWindow raises it when a window adjust arrives.
		/// </summary>
		protected long CurrentRemoteWindowSizeInternal;
		/// <summary>
		/// Bytes this side will still accept. SubtractFromLocalWindow reduces it for received data,
		/// and AdjustLocalWindow raises it after sending a window adjust.
		/// </summary>
		protected long CurrentLocalWindowSizeInternal;
		/// <summary>
		/// When the local window would drop to this value or below, SubtractFromLocalWindow reports
		/// an adjustment back up to LocalWindowTargetSizeInternal.
		/// </summary>
		protected long LocalWindowAdjustThresholdInternal;
		protected long LocalWindowTargetSizeInternal;
		protected SSHConnectionProtocolChannelState StateInternal;

		protected SSHChannelExitStatus ChannelExitStatusInternal;
		protected SSHChannelExitSignal ChannelExitSignalInternal;

		/// <summary>
		/// Manual-reset event signaled while senders may proceed. It is reset when a subtraction
		/// finds too little remote window, and set again by AddToRemoteWindow and OnClosed.
		/// </summary>
		protected EventWaitHandle RemoteWindowAdjustedInternal;

		public event System.EventHandler ChannelClosed;

		/// <summary>
		/// Uses MaxWindowSize as the local target and DefaultWindowSizeAdjustThreshold as the
		/// threshold.
		/// </summary>
		public SSHConnectionProtocolChannel(
			SSHConnectionProtocol connectionProtocol,
			int senderChannel,
			int recipientChannel,
			long initialRemoteWindowSize,
			long initialLocalWindowSize,
			long maximumRemotePacketLength
			)
			: this( connectionProtocol, senderChannel, recipientChannel, initialRemoteWindowSize, initialLocalWindowSize, maximumRemotePacketLength, MaxWindowSize, DefaultWindowSizeAdjustThreshold )
		{

		}

		/// <summary>
		/// Validates and clamps the window parameters and stores them. It then runs a zero-byte
		/// local window pass, which sends a window adjust right away if the initial local window is
		/// already at or below the threshold.
		/// </summary>
		public SSHConnectionProtocolChannel(
			SSHConnectionProtocol connectionProtocol,
			int senderChannel,
			int recipientChannel,
			long initialRemoteWindowSize,
			long initialLocalWindowSize,
			long maximumRemotePacketLength,
			long localWindowTargetSize,
			long localWindowAdjustThreshold
		 )
		{
			if( connectionProtocol == null )
				throw new ArgumentNullException( "connectionProtocol" );

			// The remote window and packet length come from the peer and must fit in 32 bits.
			// Larger values throw instead of being clamped.
			if( initialRemoteWindowSize > MaxWindowSize )
				throw new ArgumentOutOfRangeException( "initialRemoteWindowSize > UInt32.MaxValue" );

			if( maximumRemotePacketLength > MaxWindowSize )
				throw new ArgumentOutOfRangeException( "maximumRemotePacketLength > UInt32.MaxValue" );

			// The maximum local window size can be a 64bit quantity, but let's enforce a 32bit limit
			// since the protocol cannot natively support it
			initialLocalWindowSize = Math.Min( initialLocalWindowSize, MaxWindowSize );
			// Clamping happens before the threshold check, so the threshold is compared against
			// the clamped target.
			localWindowTargetSize = Math.Min( localWindowTargetSize, MaxWindowSize );

			// Adjust the threshold to half the window size if it's larger than that
			if( localWindowAdjustThreshold > localWindowTargetSize )
				localWindowAdjustThreshold = localWindowTargetSize / 2;

			// The lock and the fields must all be set before ProcessLocalWindow runs at the end,
			// because that call locks m_lock, traces, and may send through
			// ConnectionProtocolInternal.
			m_lock = new object();
			this.ConnectionProtocolInternal = connectionProtocol;
			// The trace writer is taken from the connection manager once and used unchecked by the
			// window methods, so it must not be null.
			this.TraceWriterInternal = connectionProtocol.ConnectionManager.TraceWriter;
			this.SenderChannelInternal = senderChannel;
			this.RecipientChannelInternal = recipientChannel;
			this.InitialRemoteWindowSizeInternal = initialRemoteWindowSize;

			// remote window size will be set to the value specified in the SSH_MSG_CHANNEL_OPEN_CONFIRMATION packet
			this.CurrentRemoteWindowSizeInternal = initialRemoteWindowSize;

			this.MaximumRemotePacketLengthInternal = maximumRemotePacketLength;
			this.CurrentMaximumRemotePacketLengthInternal = maximumRemotePacketLength;

			// local window sizes
			this.CurrentLocalWindowSizeInternal = initialLocalWindowSize;
			this.LocalWindowAdjustThresholdInternal = localWindowAdjustThreshold;
			this.LocalWindowTargetSizeInternal = localWindowTargetSize;

			// Created signaled, so the first send never blocks until a subtraction actually fails.
			this.RemoteWindowAdjustedInternal = new ManualResetEvent( true );

			this.StateInternal = SSHConnectionProtocolChannelState.Opened;

			// make sure that we are not close to “depleting the local window”, and adjust if we are
			this.ProcessLocalWindow( 0 );
		}

		/// <summary>
		/// Runs only when Dispose was not called. Dispose(false) just drops the event reference.
		/// </summary>
		~SSHConnectionProtocolChannel()
		{
			this.Dispose( false );
		}


		public void Dispose()
		{
			this.Dispose( true );

			GC.SuppressFinalize( this );
		}


		/// <summary>
		/// With explicitDispose true, closes the wait handle and ignores any error from Close. The
		/// reference is cleared on both paths.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
			if( explicitDispose )
			{
				// Dispose managed objects only
				if( this.RemoteWindowAdjustedInternal != null )
				{
					try
					{
						this.RemoteWindowAdjustedInternal.Close();
					}
					catch
					{
					}
				}
			}

			// Dispose unmanaged objects
			this.RemoteWindowAdjustedInternal = null;
		}

		public int RecipientChannel
		{
			get
			{
				return this.RecipientChannelInternal;
			}
		}

		public int SenderChannel
		{
			get
			{
				return this.SenderChannelInternal;
			}
		}

		public long InitialRemoteWindowSize
		{
			get
			{
				return this.InitialRemoteWindowSizeInternal;
			}
		}

		public long CurrentRemoteWindowSize
		{
			get
			{
				lock( m_lock )
				{
					return this.CurrentRemoteWindowSizeInternal;
				}
			}
		}

		/// <summary>
		/// Returns the remote window as an int, capped at int.MaxValue. For example, a window of
		/// 3,000,000,000 reads as 2,147,483,647, while 65,536 reads unchanged.
		/// </summary>
		public int CurrentRemoteWindowSizeClamped
		{
			get
			{
				long size;

				lock( m_lock )
					size = this.CurrentRemoteWindowSizeInternal;

				if( size < DefaultTargetWindowSize )
					return (int)size;

				return int.MaxValue;
			}
		}

		public long MaximumRemotePacketLength
		{
			get
			{
				return this.CurrentMaximumRemotePacketLengthInternal;
			}

			// 0 restores the length given at construction, values at or below 1024 throw, and
			// values above the original are lowered to it. With an original of 32,768, setting
			// 65,536 stores 32,768 and setting 4,096 stores 4,096.
			set
			{
				// Allow special value of 0 to reset length to maximum specified
				// at the time of creating the connection protocol channel.
				if( value == 0 )
					value = this.MaximumRemotePacketLengthInternal;

				if( value <= MinimumRemotePacketLength )
					throw new ArgumentOutOfRangeException( "MaximumRemotePacketLength cannot be smaller than " + MinimumRemotePacketLength.ToString() );

				if( value > this.MaximumRemotePacketLengthInternal )
					value = this.MaximumRemotePacketLengthInternal;

				this.CurrentMaximumRemotePacketLengthInternal = value;
			}
		}

		public long CurrentLocalWindowSize
		{
			get
			{
				return this.CurrentLocalWindowSizeInternal;
			}
			set
			{
				this.CurrentLocalWindowSizeInternal = value;
			}
		}

		/// <summary>
		/// Reads and writes take m_lock, so CanTransmit and CanReceive see a consistent value.
		/// </summary>
		public SSHConnectionProtocolChannelState State
		{
			get
			{
				lock( m_lock )
				{
					return this.StateInternal;
				}
			}

			set
			{
				lock( m_lock )
				{
					// Only assignments to a lower enum value take effect. States therefore move
					// one way through this setter, and OnEofSent or OnEofReceived are ignored once
					// the state is already lower.
					if( value < this.StateInternal )
						this.StateInternal = value;
				}
			}
		}

		/// <summary>
		/// True for states above Closed other than EofTransmit. ProcessPayloadForTransmit applies
		/// the matching check with an exception.
		/// </summary>
		public bool CanTransmit
		{
			get
			{
				SSHConnectionProtocolChannelState state = this.State;
				return ( state > SSHConnectionProtocolChannelState.Closed ) && ( state != SSHConnectionProtocolChannelState.EofTransmit );
			}
		}

		/// <summary>
		/// Mirror of CanTransmit for the receive direction. It excludes EofReceive, which
		/// ProcessPayloadForReceive also rejects for anything but a channel close.
		/// </summary>
		public bool CanReceive
		{
			get
			{
				SSHConnectionProtocolChannelState state = this.State;
				return ( state > SSHConnectionProtocolChannelState.Closed ) && ( state != SSHConnectionProtocolChannelState.EofReceive );
			}
		}

		public SSHChannelExitStatus ChannelExitStatus
		{
			get
			{
				return this.ChannelExitStatusInternal;
			}
			set
			{
				this.ChannelExitStatusInternal = value;
			}
		}

		public SSHChannelExitSignal ChannelExitSignal
		{
			get
			{
				return this.ChannelExitSignalInternal;
			}
			set
			{
				this.ChannelExitSignalInternal = value;
			}
		}

		public bool OnWindowAdjustReceived( ChannelWindowAdjustPayload payload )
		{
			long windowSize;
			return this.OnWindowAdjustReceived( payload, out windowSize );
		}

		/// <summary>
		/// Always returns true. The out value is the remote window after the peer's bytes are
		/// added, which also releases any sender waiting on the event.
		/// </summary>
		public bool OnWindowAdjustReceived( ChannelWindowAdjustPayload payload, out long remoteWindowSize )
		{
			remoteWindowSize = this.AddToRemoteWindow( payload.BytesToAdd );

			// return true if successfully processed
			return true;
		}

		/// <summary>
		/// Goes through the State setter, so it applies only if EofTransmit is lower than the
		/// current state.
		/// </summary>
		public void OnEofSent()
		{
			this.State = SSHConnectionProtocolChannelState.EofTransmit;
		}

		/// <summary>
		/// Always reports the payload as handled, even when the setter leaves the state unchanged.
		/// </summary>
		public bool OnEofReceived( ChannelEofPayload payload )
		{
			this.State = SSHConnectionProtocolChannelState.EofReceive;

			return true;
		}

		/// <summary>
		/// Moves the state to Closed under the lock and reports whether it was already Closed. Only
		/// the first call raises ChannelClosed and signals the event, which wakes blocked senders
		/// so they can re-check the state and throw.
		/// </summary>
		public bool OnClosed()
		{
			bool changedState;

			lock( m_lock )
			{
				SSHConnectionProtocolChannelState oldState = this.StateInternal;
				this.StateInternal = SSHConnectionProtocolChannelState.Closed;

				changedState = ( oldState != SSHConnectionProtocolChannelState.Closed );
			}

			if( changedState )
			{
				// Raised after m_lock is released, so handlers may read State or other locked
				// members without deadlock.
				if( this.ChannelClosed != null )
				{
		            ChannelClosed(this, new EventArgs());
				}

				lock( m_lock )
				{
					this.RemoteWindowAdjustedInternal.Set();
				}
			}

			return changedState;
		}

		/// <summary>
		/// The int is reinterpreted as unsigned, so a peer's 32-bit bytes-to-add above int.MaxValue
		/// still adds correctly. For example, -1 adds 4,294,967,295. Setting the event releases
		/// senders blocked in WaitForRemoteWindowAdjust.
		/// </summary>
		public long AddToRemoteWindow( int numBytes )
		{
			uint uNumBytes = (uint)numBytes;

			lock( m_lock )
			{
				long size = this.CurrentRemoteWindowSizeInternal;
				size += uNumBytes;
				this.CurrentRemoteWindowSizeInternal = size;

				this.RemoteWindowAdjustedInternal.Set();

				return this.CurrentRemoteWindowSizeInternal;
			}
		}

		public bool SubtractFromRemoteWindow( int numBytes )
		{
			long tempSize;
			return this.SubtractFromRemoteWindow( numBytes, out tempSize );
		}

		/// <summary>
		/// The subtraction is all or nothing. With a window of 100 and a request of 150, the result
		/// would be -50, so the window stays 100, the event is reset and false is returned. A
		/// request of 60 leaves 40 and returns true.
		/// </summary>
		public bool SubtractFromRemoteWindow( int numBytes, out long currentRemoteWindowSize )
		{
			bool rval = false;
			uint uNumBytes = (uint)numBytes;

			lock( m_lock )
			{
				long size = this.CurrentRemoteWindowSizeInternal;
				size -= uNumBytes;

				this.TraceWriterInternal.WriteLine( "SubtractFromRemoteWindow( {1} ) for {0}. Window now {2} bytes", this.ToString(), numBytes, size );

				// if the windows size goes smaller than 0, we take it as a signal the remote
				// wants to put "we are out of space" back pressure on us
				if( size < 0 )
				{
					// Resetting here makes the next WaitForRemoteWindowAdjust block until
					// AddToRemoteWindow or OnClosed sets the event again.
					this.RemoteWindowAdjustedInternal.Reset();

					// indicates that there is NOT enough room in the remote window for the data to be sent
					rval = false;
				}
				else
				{
					this.CurrentRemoteWindowSizeInternal = size;

					// indicates that there is enough room in the remote window for the data to be sent
					rval = true;
				}

				currentRemoteWindowSize = this.CurrentRemoteWindowSizeInternal;
			}

			return rval;
		}

		/// <summary>
		/// Adds <paramref name="numBytes"/> bytes to the local window.
		/// </summary>
		/// <returns>
		/// The new local window size.
		/// </returns>
		public long AddToLocalWindow( int numBytes )
		{
			// The same unsigned reinterpretation as AddToRemoteWindow applies, so the local window
			// only grows here.
			uint uNumBytes = (uint)numBytes;

			lock( m_lock )
			{
				long size = this.CurrentLocalWindowSizeInternal;
				size += uNumBytes;
				this.CurrentLocalWindowSizeInternal = size;

				return this.CurrentLocalWindowSizeInternal;
			}
		}

		/// <summary>
		/// Removes a certain amount of bytes from the local channel window to reflect
		/// having received bytes from the channel.
		/// </summary>
		/// <param name="numBytes">Number of bytes to be removed from the local window</param>
		/// <param name="windowAdjustmentBytes">(OUT) Number of bytes as the window needs to be adjusted back towards target (total)</param>
		/// <param name="currentLocalWindowSize">(OUT) Amount of bytes remaining in the local window</param>
		public bool SubtractFromLocalWindow( int numBytes, out long windowAdjustmentBytes, out long currentLocalWindowSize )
		{
			bool isEnough;
			uint uNumBytes = (uint)numBytes;

			lock( m_lock )
			{
				// Remove the bytes
				long size = this.CurrentLocalWindowSizeInternal;
				// For example, with a target of 2,097,152, a threshold of 1,048,576 and a window
				// of 1,050,000, receiving 10,000 leaves 1,040,000. That is at or below the
				// threshold, so the adjustment is 2,097,152 - 1,040,000 = 1,057,152. The
				// adjustment is reported even when the subtraction is refused.
				size -= uNumBytes;

				// check that the window is above threshold with some margin  
				if( size <= this.LocalWindowAdjustThresholdInternal )
				{
					// compute the amount to add
					windowAdjustmentBytes = this.LocalWindowTargetSizeInternal - size;
				}
				else
				{
					windowAdjustmentBytes = 0;
				}

				// enough room 
				if( ( size >= 0 ) || ( numBytes == 0 ) )
				{
					// A zero-byte request always commits, because it leaves the window unchanged.
					// That lets ComputeLocalWindowAdjustmentBytes and the constructor query the
					// adjustment without side effects.
					this.CurrentLocalWindowSizeInternal = size;

					this.TraceWriterInternal.WriteLine( "SubtractFromLocalWindow( {1} ) for {0}. Window now {2} bytes", this.ToString(), numBytes, size );

					isEnough = true;
				}
				else
				{
					isEnough = false;
				}

				currentLocalWindowSize = this.CurrentLocalWindowSizeInternal;
			}

			return isEnough;
		}

		/// <summary>
		/// Subtracts zero bytes to read the pending adjustment without changing the window. It
		/// returns 0 while the window is above the threshold.
		/// </summary>
		public long ComputeLocalWindowAdjustmentBytes()
		{
			long unused;
			long windowAdjustmentBytes;

			this.SubtractFromLocalWindow( 0, out windowAdjustmentBytes, out unused );

			return windowAdjustmentBytes;
		}

		/// <summary>
		/// Sends a payload, splitting window-consuming payloads into chunks that fit both the
		/// remote window and the peer's maximum packet length. It returns the summed result of the
		/// packet manager's sends. Payloads that do not consume window bytes go straight through.
		/// </summary>
		public int SendPayload( SSHPacketIOManager packetIOManager, SSHPacketPayload payload, bool trace )
		{
			ISSHConnectionProtocolChannelWindowDataConsumer windowDataConsumer = payload as ISSHConnectionProtocolChannelWindowDataConsumer;

			if( windowDataConsumer != null )
			{
				int dataLength = windowDataConsumer.ComputeWindowDataConsumption();
				int packetOverhead = windowDataConsumer.GetPacketOverhead();
				int packetLength = dataLength + packetOverhead;

				long channelCurrentRemoteWindowSize = this.CurrentRemoteWindowSizeClamped;
				long remoteMaximumPacketSize = this.MaximumRemotePacketLength;

				// The overhead is added so packetLength can be compared against the limit. For
				// example, with a window of 100,000, an overhead of 20 and a maximum packet of
				// 32,768, the limit is min(100,020, 32,768) = 32,768.
				long adjustedRemoteWindowSize = channelCurrentRemoteWindowSize + packetOverhead;

				if( adjustedRemoteWindowSize > remoteMaximumPacketSize )
					adjustedRemoteWindowSize = (long)remoteMaximumPacketSize;

				// Send as usual if it fits within the maximum
				// packet length and there is enough data in remote window.
				if( packetLength <= adjustedRemoteWindowSize )
				{
					// The whole-payload path charges the window once here. The payload is then
					// sent through packetIOManager directly, so the send chain must not charge it
					// again.
					windowDataConsumer.SetDataWindow( 0, -1 );
					this.ProcessPayloadForTransmit( payload, dataLength );

					return packetIOManager.SendPayload( payload, trace );
				}

				// Break down packet into no larger than the maximum packet length.
				//
				// Each window adjust packet from the remote may change
				// the maximum packet size, so we need to check it on each
				// chunk send.
				//
				// CRITICAL: all calculations needs to validate currently
				// computed adjustedRemoteWindowSize first, which may require recalculation
				// of the default target window sizes.
				//
				// NOTE: The channel window size and target window sizes are limited to UInt32.MaxValue or DefaultTargetWindowSize (Int32.MaxValue)
				// to avoid integer overflow between 32bit and 64bit quantities. However, the remote peer may return bytes-to-add which
				// put the limit back at UInt32.MaxValue.
				long localMaximumDataChunkSize;
				uint bytes = 0;
				int dataOffset = 0;
				int dataRemaining = dataLength;
				int chunkCounter = 1;

				// The maximum amount of data that the current remote channel window may allow
				localMaximumDataChunkSize = ( adjustedRemoteWindowSize - packetOverhead );
				int defaultTargetWindowMaximumRemoteDataSize = ( localMaximumDataChunkSize <= DefaultTargetWindowSize ) ? (int)localMaximumDataChunkSize : int.MaxValue;

				// The maximum amount of data that the current remote channel window may allow
				localMaximumDataChunkSize = ( remoteMaximumPacketSize - packetOverhead );
				// Largest data length per chunk. Continuing the example, 32,768 - 20 = 32,748, so
				// 70,000 bytes of data go out as 32,748, 32,748 and 4,504, provided the window
				// stays large enough.
				int defaultTargetMaximumRemoteDataSize = ( localMaximumDataChunkSize <= DefaultTargetWindowSize ) ? (int)localMaximumDataChunkSize : int.MaxValue;

				while( dataRemaining > 0 )
				{
					// Make sure we have some room in the window before proceeding.
					channelCurrentRemoteWindowSize = this.CurrentRemoteWindowSizeClamped;
					// An empty window resets the event and blocks for up to ReceivePayloadTimeout.
					// A timeout throws SSHTimeoutException out of SendPayload. The reset happens under
					// the lock AddToRemoteWindow sets the event under, and only while the window is
					// still empty, so an adjust that came in since the read above is not lost.
					if( channelCurrentRemoteWindowSize <= 0 )
					{
						lock( m_lock )
						{
							if( this.CurrentRemoteWindowSizeInternal <= 0 )
								this.RemoteWindowAdjustedInternal.Reset();
						}

						this.WaitForRemoteWindowAdjust( true );
						channelCurrentRemoteWindowSize = this.CurrentRemoteWindowSizeClamped;
					}

					// Each chunk is limited by the smaller of the per-packet data limit and the
					// window just read, so a shrinking window yields smaller chunks rather than a
					// failed send.
					localMaximumDataChunkSize = ( defaultTargetMaximumRemoteDataSize <= channelCurrentRemoteWindowSize ) ? defaultTargetMaximumRemoteDataSize : (int)channelCurrentRemoteWindowSize;
					int localPacketDataLength = ( dataRemaining <= localMaximumDataChunkSize ) ? dataRemaining : (int)localMaximumDataChunkSize;

					windowDataConsumer.SetDataWindow( dataOffset, localPacketDataLength );
					dataRemaining -= localPacketDataLength;

					this.TraceWriterInternal.WriteLine( "SSHConnectionProtocolChannel.SendPayload() sends {0} segment {1}. {3}:{4} of {2}. {5} remain", (SSHConstants.PacketID)payload.ID, chunkCounter, dataLength, dataOffset, localPacketDataLength, dataRemaining );

					// The consumer now reports only the current data window, so this charges just
					// this chunk's bytes. It may still block if another sender drained the window
					// in between.
					this.ProcessPayloadForTransmit( payload, windowDataConsumer );

					bytes += (uint)packetIOManager.SendPayload( payload, trace );

					dataOffset += localPacketDataLength;
					chunkCounter++;
				}

				return (int)bytes;
			}

			return packetIOManager.SendPayload( payload, trace );
		}

		#region ISSHPacketSender.WritePacket

		/// <summary>
		/// Charges the window before the packet continues down the sender chain. A full window
		/// therefore blocks this thread, and a closed channel throws before anything is written.
		/// </summary>
		void ISSHPacketSender.WritePacket( IEnumerator<ISSHPacketSender> enumerator, Stream stream, SSHPacket packet, ref int count )
		{
			// Adjust remote window if needed
			this.ProcessPayloadForTransmit( packet );

			// pass along down the chain
			if( enumerator.MoveNext() )
				enumerator.Current.WritePacket( enumerator, stream, packet, ref count );
		}

		#endregion ISSHPacketSender.WritePacket

		/// <summary>
		/// Process the packet before the network transmission of it, including
		/// making sure that enough space is available in the remote window.
		/// </summary>
		protected void ProcessPayloadForTransmit( SSHPacket packet )
		{
			// Payloads that do not implement the window consumer interface consume zero bytes and
			// get only the state check.
			SSHPacketPayload payload = packet.OpaquePayload;

			ISSHConnectionProtocolChannelWindowDataConsumer windowDataConsumer = payload as ISSHConnectionProtocolChannelWindowDataConsumer;

			this.ProcessPayloadForTransmit( payload, windowDataConsumer );
		}

		protected void ProcessPayloadForTransmit( SSHPacketPayload payload, ISSHConnectionProtocolChannelWindowDataConsumer windowDataConsumer )
		{
			// The consumer's reported consumption is what gets charged, so it can differ from the
			// payload's data length.
			int consumed = 0;

			if( windowDataConsumer != null )
			{
				// specifically request for the number of window bytes consumed, it can be different from the length
				// of data in the packet payload
				consumed = windowDataConsumer.ComputeWindowDataConsumption();
			}

			this.ProcessPayloadForTransmit( payload, consumed );
		}

		/// <summary>
		/// Rejects sends on a closed channel, and rejects anything but a channel close after EOF
		/// was sent. It then waits in a loop until the whole byte count fits the remote window.
		/// </summary>
		protected void ProcessPayloadForTransmit( SSHPacketPayload payload, int windowDataConsumed )
		{
			byte id = payload.ID;

			SSHConnectionProtocolChannelState state = this.State;

			if( state < SSHConnectionProtocolChannelState.Closed )
			{
				throw new SSHChannelClosedException( this, state );
			}
			else if( ( state == SSHConnectionProtocolChannelState.EofTransmit )
				&& ( id != SSHConstants.SSH_MSG_CHANNEL_CLOSE ) )
			{
				throw new SSHChannelClosedException( this, state );
			}

			if( windowDataConsumed > 0 )
			{
				long remainingWindowSpace;
				bool found;

				int remaining = windowDataConsumed;
				// Each failed all-or-nothing subtraction waits once for an adjustment, which
				// throws on timeout. The loop then retries with the full amount, so a peer that
				// grants less each time keeps the sender waiting.
				do
				{
					found = this.SubtractFromRemoteWindow( remaining, out remainingWindowSpace );

					if( !found )
					{
						int waitingTimeout = this.ConnectionProtocolInternal.ConnectionManager.ReceivePayloadTimeout;
						this.TraceWriterInternal.WriteLine( "Channel {0}/{1} remote window too small at {2} bytes to send {3} bytes of data. Waiting {4}ms for ChannelWindowAdjustPayload", SenderChannelInternal, RecipientChannelInternal, remainingWindowSpace, remaining, waitingTimeout );

						this.WaitForRemoteWindowAdjust( waitingTimeout, true );

						// The state is re-read because OnClosed also sets the event. A wake caused
						// by closing the channel ends in SSHChannelClosedException instead of
						// another retry.
						state = this.State;
						if( state <= SSHConnectionProtocolChannelState.Closed + 1 )
						{
							throw new SSHChannelClosedException( this, state );
						}
					}
				}
				while( found == false );
			}
		}

		protected bool WaitForRemoteWindowAdjust( bool throwException )
		{
			int waitingTimeout = this.ConnectionProtocolInternal.ConnectionManager.ReceivePayloadTimeout;
			return this.WaitForRemoteWindowAdjust( waitingTimeout, throwException );
		}

		/// <summary>
		/// Returns at once while the event is set. Otherwise it waits up to timeout milliseconds
		/// and returns false or throws SSHTimeoutException, depending on throwException.
		/// </summary>
		protected bool WaitForRemoteWindowAdjust( int timeout, bool throwException )
		{
			this.TraceWriterInternal.WriteLine( "SSHConnectionProtocolChannel.WaitForRemoteWindowAdjust for {0}ms", timeout );

			bool success = this.RemoteWindowAdjustedInternal.WaitOne( timeout );

			if( success == false )
			{
				this.TraceWriterInternal.WriteLine( "{0} has timed out after {1}ms waiting for {2}", "   ...SSHConnectionProtocolChannel.WaitForRemoteWindowAdjust()", timeout, typeof( ChannelWindowAdjustPayload ).Name );
				if( throwException )
				{
					throw new SSHTimeoutException( timeout, "SSHConnectionProtocolChannel.WaitForRemoteWindowAdjust()", typeof( ChannelWindowAdjustPayload ).Name );
				}
			}

			return success;
		}

		public IAsyncResult BeginReceivePayload<PayloadType>( AsyncCallback callback, Object state, SSHPacketIOManager packetIOManager, int timeout, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return this.BeginReceivePayload( callback, state, packetIOManager, timeout, trace, typeof( PayloadType ) );
		}

		/// <summary>
		/// Passes PacketIOManagerPacketHandler as the filter, so only this channel's payloads
		/// complete the operation, and they are window-charged as they are accepted.
		/// </summary>
		public IAsyncResult BeginReceivePayload( AsyncCallback callback, Object state, SSHPacketIOManager packetIOManager, int timeout, bool trace, params Type[] payloadTypes )
		{
			return packetIOManager.BeginReceivePayload( callback, state, this.PacketIOManagerPacketHandler, timeout, trace, payloadTypes );
		}

		public SSHPacketPayload EndReceivePayload( SSHPacketIOManager packetIOManager, IAsyncResult asyncResult )
		{
			return packetIOManager.EndReceivePayload( asyncResult );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, true, false, typeof( PayloadType ) ) as PayloadType );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager, bool wait, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, wait, trace, typeof( PayloadType ) ) as PayloadType );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager, int timeout, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, timeout, true, null, trace, typeof( PayloadType ) ) as PayloadType );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager, int timeout, bool trace, WaitHandle cancelReceive )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, timeout, true, cancelReceive, trace, typeof( PayloadType ) ) as PayloadType );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager, int timeout, bool throwTimeoutException, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, timeout, throwTimeoutException, null, trace, typeof( PayloadType ) ) as PayloadType );
		}

		public PayloadType ReceivePayload<PayloadType>( SSHPacketIOManager packetIOManager, int timeout, bool throwTimeoutException, WaitHandle cancelReceive, bool trace )
			where PayloadType : SSHPacketPayload, new()
		{
			return ( ReceivePayload( packetIOManager, timeout, throwTimeoutException, cancelReceive, trace, typeof( PayloadType ) ) as PayloadType );
		}

		public SSHPacketPayload ReceivePayload( SSHPacketIOManager packetIOManager, params Type[] payloadTypes )
		{
			return this.ReceivePayload( packetIOManager, true, false, payloadTypes );
		}

		/// <summary>
		/// wait false means a zero timeout, which polls for a matching payload instead of blocking.
		/// </summary>
		public SSHPacketPayload ReceivePayload( SSHPacketIOManager packetIOManager, bool wait, bool trace, params Type[] payloadTypes )
		{
			int timeout;

			if( wait )
				timeout = this.ConnectionProtocolInternal.ConnectionManager.ReceivePayloadTimeout;
			else
				timeout = 0;

			return this.ReceivePayload( packetIOManager, timeout, true, null, trace, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( SSHPacketIOManager packetIOManager, int timeout, bool trace, params Type[] payloadTypes )
		{
			return this.ReceivePayload( packetIOManager, timeout, true, null, trace, payloadTypes );
		}

		public SSHPacketPayload ReceivePayload( SSHPacketIOManager packetIOManager, int timeout, bool throwTimeoutException, bool trace, params Type[] payloadTypes )
		{
			return this.ReceivePayload( packetIOManager, timeout, throwTimeoutException, null, trace, payloadTypes );
		}

		/// <summary>
		/// All ReceivePayload overloads end here. The handler both selects this channel's payloads
		/// and charges the local window for them, which may throw SSHChannelWindowEmptyException.
		/// </summary>
		public SSHPacketPayload ReceivePayload( SSHPacketIOManager packetIOManager, int timeout, bool throwTimeoutException, WaitHandle cancelReceive, bool trace, params Type[] payloadTypes )
		{
			return packetIOManager.ReceivePayload( this.PacketIOManagerPacketHandler, timeout, throwTimeoutException, cancelReceive, trace, payloadTypes );
		}

		public bool PacketIOManagerPacketHandler( SSHPacket packet )
		{
			return this.PacketIOManagerPacketHandler( packet.OpaquePayload );
		}

		/// <summary>
		/// Non-channel payloads become null and are never claimed.
		/// </summary>
		public bool PacketIOManagerPacketHandler( SSHPacketPayload payload )
		{
			ChannelPayload channelPayload = payload as ChannelPayload;

			return this.PacketIOManagerPacketHandler( channelPayload );
		}

		public bool PacketIOManagerPacketHandler( ChannelPayload channelPayload )
		{
			return this.PacketIOManagerPacketHandler( channelPayload, true );
		}

		/// <summary>
		/// Claims a payload only if it is a ChannelPayload addressed to SenderChannelInternal.
		/// Claimed payloads are state-checked and window-charged immediately, and unclaimed ones
		/// are left untouched.
		/// </summary>
		public bool PacketIOManagerPacketHandler( ChannelPayload channelPayload, bool autoAdjustLocalWindow )
		{
			bool isMine = ( ( channelPayload != null )
				&& ( channelPayload.RecipientChannel == SenderChannelInternal ) );

			if( isMine )
				this.ProcessPayloadForReceive( channelPayload, autoAdjustLocalWindow );

			return isMine;
		}

		#region ISSHPacketReceiver.ReadPacket

		/// <summary>
		/// Lets the later receivers build the packet first, then state-checks and window-charges
		/// what came back. A null packet means nothing was read.
		/// </summary>
		void ISSHPacketReceiver.ReadPacket( IEnumerator<ISSHPacketReceiver> enumerator, Stream stream, ref int packetLength, ref SSHPacket packet, ref int count )
		{
			// fill the packet first
			if( enumerator.MoveNext() )
				enumerator.Current.ReadPacket( enumerator, stream, ref packetLength, ref packet, ref count );

			if( packet == null )
				return; //nothing to do

			SSHPacketPayload payload = packet.OpaquePayload;
			this.ProcessPayloadForReceive( payload, true );
		}

		#endregion ISSHPacketReceiver.ReadPacket

		protected void ProcessPayloadForReceive( SSHPacketPayload payload )
		{
			this.ProcessPayloadForReceive( payload, true );
		}

		/// <summary>
		/// Throws if the channel is below Closed. Data the server sent before its EOF is still
		/// handed out after the EOF has been received. For window-consuming payloads it charges the
		/// local window, and with autoAdjustLocalWindow it may send a window adjust.
		/// </summary>
		protected void ProcessPayloadForReceive( SSHPacketPayload payload, bool autoAdjustLocalWindow )
		{
			byte id = payload.ID;

			SSHConnectionProtocolChannelState state = this.State;

			if( state < SSHConnectionProtocolChannelState.Closed )
			{
				throw new SSHChannelClosedException( this, state );
			}

			ISSHConnectionProtocolChannelWindowDataConsumer windowDataConsumer = payload as ISSHConnectionProtocolChannelWindowDataConsumer;

			if( windowDataConsumer != null )
			{
				long localAdjustBytes;
				long windowSizeRemaining;

				int dataSize = windowDataConsumer.ComputeWindowDataConsumption();
				// False means the data exceeds the remaining local window. The window is then left
				// unchanged and no adjustment is sent before the exception.
				if( this.ProcessLocalWindow( dataSize, autoAdjustLocalWindow, out localAdjustBytes, out windowSizeRemaining ) == false )
				{
					this.TraceWriterInternal.WriteLine( "SSHConnectionProtocolChannel.ProcessPayloadForReceive() local window is empty. Packet '{0}' consuming {1} bytes would make the window, currently at {2} bytes, empty", (SSHConstants.PacketID)id, dataSize, windowSizeRemaining );

					throw new SSHChannelWindowEmptyException( this, dataSize, windowSizeRemaining );
				}
			}
		}

		/// <summary>
		/// Computes the adjustment needed for the local window, subtract dataSize from it
		/// and if it enough space was available adjust the window automatically.
		/// </summary>
		/// <returns>
		/// true if there were enough room, false if it was not enough room.
		/// </returns>
		protected bool ProcessLocalWindow( int dataSize )
		{
			return this.ProcessLocalWindow( dataSize, true );
		}

		/// <summary>
		/// Computes the adjustment needed for the local window, subtract dataSize from it
		/// and if it enough space was available optionnaly adjust the window automatically.
		/// </summary>
		protected bool ProcessLocalWindow( int dataSize, bool autoAdjust )
		{
			long remainingWindowSpace;
			long localAdjustBytes;

			return this.ProcessLocalWindow( dataSize, autoAdjust, out localAdjustBytes, out remainingWindowSpace );
		}

		/// <summary>
		/// Window adjusts are sent only after a successful subtraction, so a refused payload never
		/// triggers one.
		/// </summary>
		protected bool ProcessLocalWindow( int dataSize, bool autoAdjust, out long windowAdjustmentBytes, out long currentLocalWindowSize )
		{
			bool ok = this.SubtractFromLocalWindow( dataSize, out windowAdjustmentBytes, out currentLocalWindowSize );

			if( ok & autoAdjust )
				this.AdjustLocalWindow( windowAdjustmentBytes, currentLocalWindowSize );

			return ok;
		}

		/// <summary>
		/// Public entry for a manual adjustment, for use when receiving with autoAdjustLocalWindow
		/// false. The current window is used only for the trace line.
		/// </summary>
		public void AdjustLocalWindow( long windowAdjustmentBytes )
		{
			long currentWindowSize = this.CurrentLocalWindowSize;
			this.AdjustLocalWindow( windowAdjustmentBytes, currentWindowSize );
		}

		/// <summary>
		/// Does nothing for a zero adjustment. Otherwise it sends SSH_MSG_CHANNEL_WINDOW_ADJUST to
		/// the peer's channel number and grows the local window by the same amount. In the
		/// SubtractFromLocalWindow example, 1,040,000 + 1,057,152 restores the window to the
		/// 2,097,152 target.
		/// </summary>
		protected void AdjustLocalWindow( long windowAdjustmentBytes, long currentLocalWindowSize )
		{
			if( windowAdjustmentBytes > 0 )
			{
				SSHPacketIOManager packetIOManager = this.ConnectionProtocolInternal.ConnectionManager.PacketIOManager;

				ChannelWindowAdjustPayload adjustPayload = new ChannelWindowAdjustPayload();
				adjustPayload.RecipientChannel = this.RecipientChannelInternal;
				adjustPayload.BytesToAdd = (int)windowAdjustmentBytes;

				try
				{
					this.TraceWriterInternal.WriteLine( "SSHConnectionProtocolChannel.AdjustLocalWindow() sends SSH_MSG_CHANNEL_WINDOW_ADJUST on channel {0}/{1} adding {2} bytes to make local window {3} bytes", this.SenderChannelInternal, adjustPayload.RecipientChannel, adjustPayload.BytesToAdd, currentLocalWindowSize + adjustPayload.BytesToAdd );
					packetIOManager.SendPayload( adjustPayload );
					// The local window grows only after the send returns. If the send throws, the
					// error is swallowed and the window stays as it was, so the next threshold
					// check computes a new adjustment.
					this.AddToLocalWindow( adjustPayload.BytesToAdd );
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Formats the channel as sender/recipient, for example 3/7. The window trace lines use
		/// this format.
		/// </summary>
		public override string ToString()
		{
			return this.SenderChannelInternal.ToString() + "/" + this.RecipientChannelInternal.ToString();
		}
	}
}
