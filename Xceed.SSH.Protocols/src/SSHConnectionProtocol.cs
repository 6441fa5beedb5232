/*
 * Manages the SSH connection layer on top of a connection manager. On connect it registers the
 * channel and global-request payload types with the packet I/O manager, with handlers for EOF,
 * close, window-adjust, channel-request and global-request messages, and on disconnect it removes
 * them and drops its channels. Channels are opened synchronously: an open request is sent, then
 * the call blocks on the matching confirmation or failure, and the new channel is tracked in a
 * list guarded by one lock shared with the channel number counter. Incoming channel messages are
 * routed by matching the number the peer addressed to a tracked channel's own local number.
 * Command, subsystem, EOF and close requests are sent for a given channel, and closing removes it
 * from the list.
 */
using System;
using System.Collections.Generic;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// Implements the public API of the SSH connection protocol.
  /// </summary>
  /// <remarks>
  /// <para>The connection protocol can be used to open new channel to the server. While many channel
  /// types are available upon an SSH connection only the Session channel is implemented by this protocol
  /// implementation. More channel types may be added in the future</para>
  /// </remarks>
  public class SSHConnectionProtocol : SSHProtocol
  {
    #region Public API

    /// <summary>
    /// Ctor. Initializes the channel lock and the channel list.
    /// </summary>
    public SSHConnectionProtocol( )
    {
      // The same lock guards both ChannelListInternal and ChannelCounterInternal, because the
      // packet handlers and the public open and close methods all reach the list.
      m_channelLock = new object( );
      ChannelListInternal = new List<SSHConnectionProtocolChannel>( );
    }

    /// <summary>
    /// Maximum time to wait for confirmation of the closing of a channel by the remote host.
    /// </summary>
    public int ChannelCloseTimeout
    {
      get
      {
        return ChannelCloseTimeoutInternal;
      }

      set
      {
        // sanity check
        if( value < 0 )
          value = -1;

        // Negative input has already been clamped, so -5000 is stored as -1. The field starts at 0
        // because the constructor never assigns it. CloseChannel passes it as the wait limit
        // whenever WaitForChannelCloseMessage is not true.
        ChannelCloseTimeoutInternal = value;
      }

    }


    /// <summary>
    /// Seconds to wait for confirmation of the closing of a channel by the remote host.
    /// Convenient wrapper around ChannelCloseTimeout property.
    /// </summary>
    public int ChannelCloseTimeoutSeconds
    {
      get
      {
        // Converts milliseconds to seconds with Math.Round's default to-even midpoint rule: 1500
        // gives 2, 2500 gives 2, 1499 gives 1, and the clamped -1 gives 0.
        return (int)Math.Round( (ChannelCloseTimeoutInternal / 1000.0), 0 );
      }

      set
      {
        // Goes through the ChannelCloseTimeout setter, so a negative number of seconds, such as -2
        // becoming -2000, is clamped to -1 as well.
        ChannelCloseTimeout = value * 1000;
      }

    }


    /// <summary>
    /// Indicates whether we must wait for confirmation of the closing of a channel, or if we send the confirmation and close
    /// our channel without waiting for confirmation that the channel was closed remotely.
    /// </summary>
    public bool? WaitForChannelCloseMessage
    {
      get
      {
        // Only true makes CloseChannel wait for the peer's close with no time limit; null and
        // false both make it wait at most ChannelCloseTimeout.
        return WaitForChannelCloseMessageInternal;
      }

      set
      {
        WaitForChannelCloseMessageInternal = value;
      }

    }
    #endregion Public API

    #region Protected members


    /// <summary>
    /// Keeps the connection manager and its trace writer for the handlers and the close logic. It
    /// then tells the packet I/O manager which payload class to build for each connection-layer
    /// message ID. IDs registered with a handler and the ConnectionProtocol group are dispatched to
    /// the On...Received methods below; the rest are registered only so they can be parsed for the
    /// blocking receive calls.
    /// </summary>
    protected override void DoConnect( SSHConnectionManager connectionManager )
    {
      ConnectionManagerInternal = connectionManager;
      TraceWriterInternal = connectionManager.TraceWriter;

      SSHPacketIOManager packetIOManager = connectionManager.PacketIOManager;

      // Only the "session" type of channel is supported now.
      // More can be added if need arises...
      packetIOManager.AddPacketPayloadType<ChannelOpenInteractiveSessionPayload>( SSHConstants.SSH_MSG_CHANNEL_OPEN );
      packetIOManager.AddPacketPayloadType<ChannelOpenConfirmationPayload>( SSHConstants.SSH_MSG_CHANNEL_OPEN_CONFIRMATION );
      packetIOManager.AddPacketPayloadType<ChannelOpenFailurePayload>( SSHConstants.SSH_MSG_CHANNEL_OPEN_FAILURE );

      packetIOManager.AddPacketPayloadType<ChannelDataPayload>( SSHConstants.SSH_MSG_CHANNEL_DATA );
      packetIOManager.AddPacketPayloadType<ChannelEofPayload>( SSHConstants.SSH_MSG_CHANNEL_EOF, OnChannelEofReceived, (byte)SSHMessageGroup.ConnectionProtocol );
      packetIOManager.AddPacketPayloadType<ChannelClosePayload>( SSHConstants.SSH_MSG_CHANNEL_CLOSE, OnChannelCloseReceived, (byte)SSHMessageGroup.ConnectionProtocol );
      packetIOManager.AddPacketPayloadType<ChannelSuccessPayload>( SSHConstants.SSH_MSG_CHANNEL_SUCCESS );
      packetIOManager.AddPacketPayloadType<ChannelFailurePayload>( SSHConstants.SSH_MSG_CHANNEL_FAILURE );
      packetIOManager.AddPacketPayloadType<ChannelWindowAdjustPayload>( SSHConstants.SSH_MSG_CHANNEL_WINDOW_ADJUST, OnChannelWindowAdjustReceived, (byte)SSHMessageGroup.ConnectionProtocol );
      packetIOManager.AddPacketPayloadType<ChannelRequestPayload>( SSHConstants.SSH_MSG_CHANNEL_REQUEST, OnChannelRequestReceived, (byte)SSHMessageGroup.ConnectionProtocol );

      // Global requests are not tied to any channel; they are answered by OnGlobalRequestReceived.
      packetIOManager.AddPacketPayloadType<GlobalRequestPayload>( SSHConstants.SSH_MSG_GLOBAL_REQUEST, OnGlobalRequestReceived, (byte)SSHMessageGroup.ConnectionProtocol );

    }


    protected override void DoDisconnect( )
    {
      // Unregisters every message ID that DoConnect added, then the five handlers, so later
      // packets for this layer are no longer dispatched here. ConnectionManagerInternal must still
      // be set when this runs.
      SSHPacketIOManager packetIOManager = ConnectionManagerInternal.PacketIOManager;
      packetIOManager.RemovePacketPayloadTypes( new byte[] { SSHConstants.SSH_MSG_CHANNEL_OPEN,
                                                             SSHConstants.SSH_MSG_CHANNEL_OPEN_CONFIRMATION,
                                                             SSHConstants.SSH_MSG_CHANNEL_OPEN_FAILURE,

                                                             SSHConstants.SSH_MSG_CHANNEL_DATA,
                                                             SSHConstants.SSH_MSG_CHANNEL_EOF,
                                                             SSHConstants.SSH_MSG_CHANNEL_CLOSE,
                                                             SSHConstants.SSH_MSG_CHANNEL_SUCCESS,
                                                             SSHConstants.SSH_MSG_CHANNEL_FAILURE,
                                                             SSHConstants.SSH_MSG_CHANNEL_WINDOW_ADJUST,
                                                             SSHConstants.SSH_MSG_CHANNEL_REQUEST,

                                                             SSHConstants.SSH_MSG_GLOBAL_REQUEST
                                                           } );

      packetIOManager.RemovePacketHandlers( new PacketHandlerDelegate[] { OnGlobalRequestReceived, OnChannelWindowAdjustReceived, OnChannelRequestReceived, OnChannelEofReceived, OnChannelCloseReceived } );

      // Channels are dropped from the list here without being closed or disposed. The two fields
      // are nulled last, and CloseChannel checks both for null, so it can still be called on a
      // channel afterwards.
      ChannelListInternal.Clear( );

      TraceWriterInternal = null;
      ConnectionManagerInternal = null;
    }


    /// <summary>
    /// Handles window-adjust messages. It finds the tracked channel the message addresses and lets
    /// it grow its remote window, and the channel's answer decides whether packet reception goes
    /// on. A message for an unknown channel is only traced, and reception continues.
    /// </summary>
    protected bool OnChannelWindowAdjustReceived( SSHPacket packet )
    {
      // Do nothing if not connected, this is probably a spurious packet. Just keep receiving...
      if( !ConnectedInternal )
        return true;

      bool continueReceivingPackets = true;

      SSHConnectionProtocolChannel channel;
      ChannelWindowAdjustPayload windowAdjustmentPayload = ObtainChannelPayload<ChannelWindowAdjustPayload>( packet, out channel );
      if( channel != null )
      {
        long totalRemoteWindowSize;
        continueReceivingPackets = channel.OnWindowAdjustReceived( windowAdjustmentPayload, out totalRemoteWindowSize );

        TraceWriterInternal.WriteLine( "ChannelWindowAdjust on {0}/{1} received: {2} bytes added to remote window. We can now send up to {3} bytes",
                                       channel.SenderChannel,
                                       channel.RecipientChannel,
                                       windowAdjustmentPayload.BytesToAdd,
                                       totalRemoteWindowSize );
      }
      else
      {
        TraceWriterInternal.WriteLine( "ATTENTION: ChannelWindowAdjust from {0} received but channel cannot be found. {1} bytes should have been added to the remote window.",
                                       windowAdjustmentPayload.RecipientChannel,
                                       windowAdjustmentPayload.BytesToAdd );
      }

      return continueReceivingPackets;
    }


    /// <summary>
    /// Handles channel requests from the peer. Only exit-status and exit-signal are read, and their
    /// decoded data is stored on the addressed channel; every other request type is ignored. No
    /// reply is sent from here, and the method always returns true so reception goes on.
    /// </summary>
    protected bool OnChannelRequestReceived( SSHPacket packet )
    {
      // Do nothing if not connected, this is probably a spurious packet. Just keep receiving...
      if( !ConnectedInternal )
        return true;

      SSHConnectionProtocolChannel channel;
      ChannelRequestPayload clientRequest = ObtainChannelPayload<ChannelRequestPayload>( packet, out channel );
      // The ordinal comparison means request names must match exactly, including case.
      if( StringComparer.Ordinal.Compare( clientRequest.RequestType, "exit-status" ) == 0 )
      {
        // The data is decoded before the channel lookup is checked, so it can still be traced when
        // the channel has already left the list.
        SSHChannelExitStatus exitStatus = new SSHChannelExitStatus( clientRequest.Data );
        TraceWriterInternal.WriteLine( "ChannelRequest on {0} received: '{1}': {2}",
                                       clientRequest.RecipientChannel,
                                       clientRequest.RequestType,
                                       exitStatus.ExitStatus );
        if( channel != null )
          channel.ChannelExitStatus = exitStatus;
      }
      else if( StringComparer.Ordinal.Compare( clientRequest.RequestType, "exit-signal" ) == 0 )
      {
        SSHChannelExitSignal exitSignal = new SSHChannelExitSignal( clientRequest.Data );
        TraceWriterInternal.WriteLine( "ChannelRequest on {0} received: '{1}': {2}: {3}",
                                       clientRequest.RecipientChannel,
                                       clientRequest.RequestType,
                                       exitSignal.SignalName,
                                       exitSignal.ErrorMessage );
        if( channel != null )
          channel.ChannelExitSignal = exitSignal;
      }

      if( channel == null )
      {
        TraceWriterInternal.WriteLine( "ChannelRequest on {0} received but channel cannot be found. The channel might be closing",
                                       clientRequest.RecipientChannel );
      }

      return true;
    }


    /// <summary>
    /// Handles EOF by handing the payload to the addressed channel's OnEofReceived, whose result
    /// decides whether reception continues. A message for an unknown channel is traced, and
    /// reception continues.
    /// </summary>
    protected bool OnChannelEofReceived( SSHPacket packet )
    {
      // Do nothing if not connected, this is probably a spurious packet. Just keep receiving...
      if( !ConnectedInternal )
        return true;

      bool continueReceivingPackets = true;

      SSHConnectionProtocolChannel channel;
      ChannelEofPayload eofPayload = ObtainChannelPayload<ChannelEofPayload>( packet, out channel );
      if( channel != null )
      {
        continueReceivingPackets = channel.OnEofReceived( eofPayload );

        TraceWriterInternal.WriteLine( "ChannelEOF on {0}/{1} received",
                                       channel.SenderChannel,
                                       channel.RecipientChannel );
      }
      else
      {
        TraceWriterInternal.WriteLine( "ChannelEOF for {0} received but channel cannot be found. The channel might be closing",
                                       eofPayload.RecipientChannel );
      }

      return continueReceivingPackets;
    }


    /// <summary>
    /// Handles the peer's close by passing closedRemotely as true to CloseChannel, so the reply
    /// close is sent without waiting for another close from the peer. A close for a channel no
    /// longer in the list, such as one this side already closed and removed, is only traced.
    /// </summary>
    protected bool OnChannelCloseReceived( SSHPacket packet )
    {
      // Do nothing if not connected, this is probably a spurious packet. Just keep receiving...
      if( !ConnectedInternal )
        return true;

      bool continueReceivingPackets;

      SSHConnectionProtocolChannel channel;
      ChannelClosePayload closePayload = ObtainChannelPayload<ChannelClosePayload>( packet, out channel );
      if( channel != null )
      {
        continueReceivingPackets = CloseChannel( channel, true );
      }
      else
      {
        // The trace writer is null-checked here, unlike in the other handlers, since DoDisconnect
        // sets it to null.
        if( TraceWriterInternal != null )
        {
          TraceWriterInternal.WriteLine( "ChannelClose for {0} received but channel is not in the list. The channel might have been closed already.",
                                         closePayload.RecipientChannel );
        }

        continueReceivingPackets = true;
      }

      return continueReceivingPackets;
    }


    /// <summary>
    /// Unwraps the typed payload and looks up its channel in one step. The cast needs the packet to
    /// have been built as SSHPacket&lt;PayloadType&gt;, which matches the payload type registered
    /// for that message ID in DoConnect; a packet of another type throws InvalidCastException.
    /// </summary>
    protected PayloadType ObtainChannelPayload<PayloadType>( SSHPacket packet, out SSHConnectionProtocolChannel channel )
      where PayloadType : ChannelPayload, new()
    {
      PayloadType payload = ( (SSHPacket<PayloadType>)packet ).Payload;

      channel = FindChannelFromPayload( payload );

      return payload;
    }


    /// <summary>
    /// Matches the number the peer addressed (the payload's RecipientChannel) against each
    /// channel's own local number (SenderChannel), because the peer addresses messages with the
    /// number chosen here when opening. For example, a channel opened locally as #3 receives
    /// messages whose RecipientChannel is 3. It returns null when no channel matches, and the
    /// search runs under the lock so it never sees the list mid-change.
    /// </summary>
    protected SSHConnectionProtocolChannel FindChannelFromPayload( ChannelPayload payload )
    {
      SSHConnectionProtocolChannel channelFound;

      lock( m_channelLock )
      {
        channelFound = ChannelListInternal.Find( delegate ( SSHConnectionProtocolChannel _channel )
        {
          return _channel.SenderChannel == payload.RecipientChannel;
        } );
      }

      return channelFound;
    }


    /// <summary>
    /// Opens an interactive session channel.
    /// </summary>
    /// <remarks>
    /// <para>This is the channel type use to start a shell, to launch a binary on the remote host...</para>
    /// <para>In this protocol implementation it is the only channel type implemented at this time.
    /// Others may be added in future versions or through derivation of <see cref="SSHConnectionProtocol"/> and
    /// manipulation of both protected members ConnectionManager and ChannelList.</para>
    /// </remarks>
    /// <example>
    /// <usage>This code calls the method passing all the mandatory parameters for it to work.</usage>
    /// <code Source="..\Examples\NetSSH_sample_CommandLine.cs" region="SSHConnectionProtocol.OpenInteractiveSessionChannel"/>
    /// </example>
    public SSHConnectionProtocolChannel OpenInteractiveSessionChannel( long initialLocalWindowSize,
                                                                       long windowAdjustmentThreshold,
                                                                       long windowTargetSize,
                                                                       long maximumLocalPacketSize )
    {
      // Each size travels as a 32-bit unsigned field in the SSH messages, so values above
      // UInt32.MaxValue are rejected before the casts below.
      if( initialLocalWindowSize > UInt32.MaxValue )
        throw new ArgumentOutOfRangeException( "initialLocalWindowSize > UInt32.MaxValue" );

      if( windowAdjustmentThreshold > UInt32.MaxValue )
        throw new ArgumentOutOfRangeException( "windowAdjustmentThreshold > UInt32.MaxValue" );

      if( windowTargetSize > UInt32.MaxValue )
        throw new ArgumentOutOfRangeException( "windowTargetSize > UInt32.MaxValue" );

      if( maximumLocalPacketSize > UInt32.MaxValue )
        throw new ArgumentOutOfRangeException( "maximumLocalPacketSize > UInt32.MaxValue" );

      UInt32 localWindowSize = (UInt32)initialLocalWindowSize;
      UInt32 adjustmentThreshold = (UInt32)windowAdjustmentThreshold;
      UInt32 targetWindowSize = (UInt32)windowTargetSize;
      UInt32 localMaximumPacketSize = (UInt32)maximumLocalPacketSize;

      SSHConnectionProtocolChannel newChannel = null;

      SSHConnectionManager connectionManager = base.ConnectionManager;
      SSHPacketIOManager packetIOManager = connectionManager.PacketIOManager;
      SSHProtocolManager protocolManager = connectionManager.ProtocolManager;

      // Channel open request
      ChannelOpenInteractiveSessionPayload channelOpenPayload = new ChannelOpenInteractiveSessionPayload( );
      // The local number comes from the shared counter, so the first channel on a fresh instance
      // is #1. The peer puts this number in the RecipientChannel of every message it sends on this
      // channel.
      channelOpenPayload.SenderChannel = GetNewChannelNumber( );
      // The payload fields are int. In the default unchecked context the cast keeps the 32-bit
      // pattern, so a window of 4294967295 is stored as -1 and reads back as 4294967295 when cast
      // to UInt32.
      channelOpenPayload.InitialWindowSize = (int)localWindowSize;
      channelOpenPayload.MaximumPacketSize = (int)localMaximumPacketSize;

      TraceWriterInternal.WriteLine( "Requesting new channel. Type: '{1}'. Local #{0}. Local window {2} bytes. Local max packet {3} bytes",
                                      channelOpenPayload.SenderChannel,
                                      "session",
                                      localWindowSize,
                                      localMaximumPacketSize );

      packetIOManager.SendPayload( channelOpenPayload );

      // Blocks until a confirmation or failure addressed to the new local number arrives; the
      // filter does not match payloads for other channel numbers.
      SSHPacketPayload channelOpenResponsePayload = ReceiveChannelPayload( packetIOManager,
                                                                           channelOpenPayload.SenderChannel,
                                                                           typeof( ChannelOpenConfirmationPayload ),
                                                                           typeof( ChannelOpenFailurePayload ) );

      ChannelOpenConfirmationPayload channelOpenConfirmationPayload;
      ChannelOpenFailurePayload channelOpenFailurePayload;

      // Any response that is not a confirmation is handled as the failure payload.
      if( ( channelOpenConfirmationPayload = channelOpenResponsePayload as ChannelOpenConfirmationPayload ) != null )
      {
        //add the new channel to the list
        UInt32 remoteWindowSize = (UInt32)channelOpenConfirmationPayload.InitialWindowSize;
        UInt32 remoteMaximumPacketSize = (UInt32)channelOpenConfirmationPayload.MaximumPacketSize;

        TraceWriterInternal.WriteLine( "New channel opened. Type: '{2}'. Local #{0}. Remote #{1}. Remote window {3} bytes. Remote max packet {4} bytes",
                                       channelOpenConfirmationPayload.RecipientChannel,
                                       channelOpenConfirmationPayload.SenderChannel,
                                       "session",
                                       remoteWindowSize,
                                       remoteMaximumPacketSize );

        // The channel keeps both numbers: outgoing messages are addressed with the peer's number,
        // and incoming ones are matched on the local number in FindChannelFromPayload.
        newChannel = new SSHConnectionProtocolChannel( this,
                                                       channelOpenConfirmationPayload.RecipientChannel, //our "new" channel number
                                                       channelOpenConfirmationPayload.SenderChannel, //the remote channel number
                                                       remoteWindowSize,
                                                       localWindowSize,
                                                       remoteMaximumPacketSize,
                                                       targetWindowSize,
                                                       adjustmentThreshold );

        // Handlers can find the channel only once it has been added, so a window adjust or EOF
        // handled before this point finds no channel and is only traced.
        lock( m_channelLock )
        {
          ChannelListInternal.Add( newChannel );
        }
      }
      else
      {
        channelOpenFailurePayload = channelOpenResponsePayload as ChannelOpenFailurePayload;

        TraceWriterInternal.WriteLine( "New channel open type '{0}' failed. Local #{1}. Reason {2}: {3}",
                                       "session",
                                       channelOpenFailurePayload.RecipientChannel,
                                       channelOpenFailurePayload.ReasonCode,
                                       channelOpenFailurePayload.Description );

        // The exception carries the failure payload, which holds the peer's reason code and
        // description.
        throw new SSHOpenChannelFailedException( "session", channelOpenFailurePayload );
      }

      return newChannel;
    }


    /// <summary>
    /// Starts the specified SSH command on the server.
    /// </summary>
    public void StartCommand( SSHConnectionProtocolChannel channel, string command, int timeout )
    {
      SSHConnectionManager connectionManager = base.ConnectionManager;
      SSHPacketIOManager packetIOManager = connectionManager.PacketIOManager;
      SSHProtocolManager protocolManager = connectionManager.ProtocolManager;


      // Sends an exec request with WantReply set, so the peer must answer with success or failure.
      // The call then blocks on the channel for that answer, passing timeout; a failure answer is
      // traced and raised as SSHChannelRequestFailedException.
      ChannelRequestExecuteCommandPayload channelRequestExecuteCommandPayload = new ChannelRequestExecuteCommandPayload( );
      channelRequestExecuteCommandPayload.RecipientChannel = channel.RecipientChannel;
      channelRequestExecuteCommandPayload.Command = command;
      channelRequestExecuteCommandPayload.WantReply = true;
      packetIOManager.SendPayload( channelRequestExecuteCommandPayload );

      SSHPacketPayload channelResponsePayload = channel.ReceivePayload( packetIOManager, timeout, true, typeof( ChannelSuccessPayload ), typeof( ChannelFailurePayload ) );

      ChannelSuccessPayload channelSuccessPayload;
      ChannelFailurePayload channelFailurePayload;

      if( ( channelSuccessPayload = channelResponsePayload as ChannelSuccessPayload ) != null )
      {
        TraceWriterInternal.WriteLine( "Channel {0} started remote command '{1}'",
                                       channelSuccessPayload.RecipientChannel,
                                       command );
      }
      else
      {
        // Any answer other than success is handled as failure.
        channelFailurePayload = channelResponsePayload as ChannelFailurePayload;

        string messageFormat = "Channel {0} could not start remote command '{1}'";
        string message = string.Format( messageFormat,
                                        channelFailurePayload.RecipientChannel,
                                        command );
        TraceWriterInternal.WriteLine( message );
        throw new SSHChannelRequestFailedException( channelFailurePayload, message );
      }
    }


    /// <summary>
    /// Starts the specified SFTP subsystem on the server.
    /// </summary>
    public void StartSubsystem( SSHConnectionProtocolChannel channel, string subsystemName )
    {
      SSHConnectionManager connectionManager = base.ConnectionManager;
      SSHPacketIOManager packetIOManager = connectionManager.PacketIOManager;
      SSHProtocolManager protocolManager = connectionManager.ProtocolManager;

      SSHTransportLayerProtocol transportLayerProtocol = protocolManager.GetProtocol<SSHTransportLayerProtocol>( true );

      // Works like the StartCommand exchange, but with a subsystem request, and the wait for
      // success or failure uses the channel's ReceivePayload overload that takes no timeout
      // argument.
      ChannelRequestSubsystemPayload channelRequestSubsystemPayload = new ChannelRequestSubsystemPayload( );
      channelRequestSubsystemPayload.RecipientChannel = channel.RecipientChannel;
      channelRequestSubsystemPayload.SubsystemName = subsystemName;
      channelRequestSubsystemPayload.WantReply = true;
      packetIOManager.SendPayload( channelRequestSubsystemPayload );

      SSHPacketPayload channelResponsePayload = channel.ReceivePayload( packetIOManager, typeof( ChannelSuccessPayload ), typeof( ChannelFailurePayload ) );

      ChannelSuccessPayload channelSuccessPayload;
      ChannelFailurePayload channelFailurePayload;

      if( ( channelSuccessPayload = channelResponsePayload as ChannelSuccessPayload ) != null )
      {
        TraceWriterInternal.WriteLine( "Channel {0} started subsystem '{1}'",
                                       channelSuccessPayload.RecipientChannel,
                                       subsystemName );
      }
      else
      {
        channelFailurePayload = channelResponsePayload as ChannelFailurePayload;

        string messageFormat = "Channel {0} start subsystem '{1}' failed";
        string message = string.Format( messageFormat,
                                        channelFailurePayload.RecipientChannel,
                                        subsystemName );
        TraceWriterInternal.WriteLine( message );
        throw new SSHChannelRequestFailedException( channelFailurePayload, message );
      }
    }


    /// <summary>
    /// Typed shortcut over the overload below. It waits for exactly one payload type on the given
    /// channel number and casts the result, which is null if the received payload is not a
    /// PayloadType.
    /// </summary>
    public static PayloadType ReceiveChannelPayload<PayloadType>( SSHPacketIOManager packetIOManager, int channelNumber )
      where PayloadType : SSHPacketPayload, new( )
    {
      return ReceiveChannelPayload( packetIOManager, channelNumber, typeof( PayloadType ) ) as PayloadType;
    }


    /// <summary>
    /// This method is static so it can be used before a channel object exists, as
    /// OpenInteractiveSessionChannel does. The filter accepts only channel payloads whose
    /// RecipientChannel equals channelNumber, meaning payloads the peer addressed to the local
    /// number; payloadTypes lists the acceptable payload classes.
    /// </summary>
    public static SSHPacketPayload ReceiveChannelPayload( SSHPacketIOManager packetIOManager, int channelNumber, params Type[] payloadTypes )
    {
      return packetIOManager.ReceivePayload( delegate ( SSHPacketPayload _payload )
      {
        ChannelPayload channelPayload = _payload as ChannelPayload;
        return ( channelPayload != null && channelPayload.RecipientChannel == channelNumber );
      }, true, false, payloadTypes );
    }


    /// <summary>
    /// Signals to the remote host that this client host has finished sending data.
    /// </summary>
    /// <remarks>
    /// The channel can still be used to receive data once the EOF has been sent.
    /// </remarks>
    public void SignalChannelEof( SSHConnectionProtocolChannel channel )
    {
      // A null channel, or one whose CanTransmit is false, makes this a silent no-op, so callers
      // need not check first.
      if( channel == null || !channel.CanTransmit )
        return;

      SSHPacketIOManager packetIOManager = ConnectionManagerInternal.PacketIOManager;
      SSHProtocolManager protocolManager = ConnectionManagerInternal.ProtocolManager;

      SSHTransportLayerProtocol transportLayerProtocol = protocolManager.GetProtocol<SSHTransportLayerProtocol>( true );

      ChannelEofPayload channelEofPayload = new ChannelEofPayload( );
      // Outgoing messages are addressed with the peer's number for the channel.
      channelEofPayload.RecipientChannel = channel.RecipientChannel;
      packetIOManager.SendPayload( channelEofPayload );

      // OnEofSent is not reached if SendPayload throws.
      channel.OnEofSent( );
    }


    /// <summary>
    /// Closes a channel on this side's initiative, so CloseChannel also waits for the peer's close.
    /// </summary>
    public bool CloseChannel( SSHConnectionProtocolChannel channel )
    {
      return CloseChannel( channel, false );
    }


    /// <summary>
    /// Returns true only when this call actually performed the close, as decided by
    /// channel.OnClosed; a later call on a channel that is already closed returns false and sends
    /// nothing. In both cases the channel is removed from the list.
    /// </summary>
    public bool CloseChannel( SSHConnectionProtocolChannel channel, bool closedRemotely )
    {
      if( channel == null )
        return false;

      SSHConnectionProtocolChannelState state = channel.State;

      // When OnClosed returns false, the close is treated as already done: nothing is sent and the
      // channel is not disposed again here.
      bool isClosed = channel.OnClosed( );

      if( TraceWriterInternal != null )
      {
        TraceWriterInternal.WriteLine( "SSHConnectionProtocol.CloseChannel() for {0}/{1}. Remote: {2}.{3}",
                                       channel.SenderChannel,
                                       channel.RecipientChannel,
                                       closedRemotely,
                                       ( ( !isClosed ) ? " Ignored. Already closed" : String.Empty ) );
      }

      try
      {
        if( isClosed )
        {
          try
          {
            //send the response immediately
            ChannelClosePayload channelClosePayload = new ChannelClosePayload( );
            channelClosePayload.RecipientChannel = channel.RecipientChannel;
            // After DoDisconnect has nulled the manager, nothing is sent, but the channel is still
            // disposed and removed.
            if( ConnectionManagerInternal != null )
            {
              var packetIOManager = ConnectionManagerInternal.PacketIOManager;
              packetIOManager.SendPayload( channelClosePayload );

              // When this side started the close, it waits for the peer's close on the channel:
              // with no limit if WaitForChannelCloseMessage is true, otherwise for at most
              // ChannelCloseTimeout. When the peer started it, its close is the one just answered,
              // so no further wait is made.
              if( !closedRemotely )
              {
                channelClosePayload = ( WaitForChannelCloseMessageInternal == true )
                                      ? channel.ReceivePayload<ChannelClosePayload>( packetIOManager, true, true )
                                      : channel.ReceivePayload<ChannelClosePayload>( packetIOManager, ChannelCloseTimeoutInternal, false, true );
              }
            }
          }
          finally
          {
            // Disposal runs even if sending or waiting throws.
            channel.Dispose( );
          }
        }
      }
      finally
      {
        // The outer finally removes the channel from the list on every path, including when it was
        // already closed or an exception escapes, so the handlers stop finding it.
        lock( m_channelLock )
        {
          ChannelListInternal.Remove( channel );
        }
      }

      return isClosed;
    }


    /// <summary>
    /// Numbers are handed out by pre-increment under the lock, so concurrent callers get distinct
    /// values: 1, 2, 3 and so on from a fresh instance. Numbers are not reused after a channel
    /// closes.
    /// </summary>
    protected int GetNewChannelNumber( )
    {
      int channelNumber;

      lock( m_channelLock )
      {
        channelNumber = ++ChannelCounterInternal;
      }

      return channelNumber;
    }


    /// <summary>
    /// Some (presumably buggy) servers ignore our communicated maximum packet size when they send data on a channel.
    /// See http://community.globalscape.com/forums/t/11324.aspx .
    /// When the window size is larger that the maximum packet size (something that should never happen in theory) it
    /// may result in the server ignoring those settings and sending packets larger that the maximum packet size
    /// communicated. This breaks our channel protocol and causes random exceptions. They should occur less often or
    /// be eliminated by making the effective window size equal to the maximum packet size.
    /// </summary>
    /// <param name="windowSize">effective window size.</param>
    /// <param name="maximumPacketSize">effective maximum packet size.</param>
    /// <param name="serverIDString">server identification string.</param>
    /// <param name="traceWriter">trace writer (can be null).</param>
    public static void OverrideChannelParameters( ref int windowSize, ref int maximumPacketSize, SSHIdentificationStringByteReader serverIDString, ISSHTraceWriter traceWriter )
    {
      String[] bugServerIdentification = new string[]
      {
        "1.36 sshlib: GlobalScape",           //seen in 2 cases so far, but strangely the string I found in the code of the sshd server I analysed was "1.36_sshlib GlobalSCAPE"
        "1.36_sshlib GlobalSCAPE"             //this is from sshd_config of an EFT 5.1 server, but they don't exhibit the buggy window size behaviour. Only internal servers
      };

      int i;
      // The server's software version and comments are joined with one space and compared
      // ordinally and in full against each table entry, scanning from the last entry down; i ends
      // at -1 when no entry matches.
      String serverType = String.Format( "{0} {1}", serverIDString.SoftwareVersion, serverIDString.Comments );
      for( i = bugServerIdentification.Length - 1; i >= 0; --i )
      {
        if( StringComparer.Ordinal.Compare( bugServerIdentification[ i ], serverType ) == 0 )
          break;
      }

      // A match produces only a trace line, and only when a trace writer was given.
      if( i >= 0 && traceWriter != null )
      {
        traceWriter.WriteLine( "SSHConnectionProtocol.OverrideChannelParameters(): Buggy server '{0}' detected. We believe it ignores our maximum packet size when we receive data. No special action required.", bugServerIdentification[ i ] );
      }
    }


    /// <summary>
    /// Handles global requests. Every request, whatever its name, is refused when the peer wants a
    /// reply and ignored otherwise, and the method always returns true. For port-forwarding
    /// requests the data is parsed only to enrich the trace; a parse failure is caught and traced
    /// instead.
    /// </summary>
    protected bool OnGlobalRequestReceived( SSHPacket packet )
    {
      SSHPacketPayload responsePayload = null;

      GlobalRequestPayload globalRequest = ( packet as SSHPacket<GlobalRequestPayload> ).Payload;
      if( StringComparer.Ordinal.Compare( globalRequest.RequestName, "tcpip-forward" ) == 0
          || StringComparer.Ordinal.Compare( globalRequest.RequestName, "cancel-tcpip-forward" ) == 0 )
      {
        try
        {
          SshTcpIpForwardPayload sshTcpIpForwardPayload = new SshTcpIpForwardPayload( globalRequest.Data );

          TraceWriterInternal.WriteLine( "GlobalRequest received: '{0}', WantReply {1}, Address '{2}', Port {3}",
                                         globalRequest.RequestName,
                                         globalRequest.WantReply,
                                         sshTcpIpForwardPayload.Address,
                                         sshTcpIpForwardPayload.Port );
        }
        catch
        {
          TraceWriterInternal.WriteLine( "GlobalRequest received: '{0}', WantReply {1}, unable to interpret data as SshTcpIpForwardPayload",
                                         globalRequest.RequestName,
                                         globalRequest.WantReply );

        }

        // A request that does not ask for a reply gets none, as the SSH protocol requires.
        if( globalRequest.WantReply )
        {
          responsePayload = new RequestFailurePayload( );
        }
      }
      else
      {
        TraceWriterInternal.WriteLine( "GlobalRequest received: '{0}', WantReply {1}", globalRequest.RequestName, globalRequest.WantReply );

        if( globalRequest.WantReply )
        {
          responsePayload = new RequestFailurePayload( );
        }
      }

      if( responsePayload != null )
      {
        var packetIOManager = ConnectionManagerInternal.PacketIOManager;

        // The payload ID is cast to the PacketID enumeration so the trace shows the message name.
        TraceWriterInternal.WriteLine( "OnGlobalRequestReceived() sends: '{0}'", (SSHConstants.PacketID)responsePayload.ID );

        packetIOManager.SendPayload( responsePayload );
      }

      return true;
    }


    protected ISSHTraceWriter TraceWriterInternal;
    /// <summary>
    /// The tracked open channels, searched by the handlers; this class adds, searches and removes
    /// entries under m_channelLock.
    /// </summary>
    protected List<SSHConnectionProtocolChannel> ChannelListInternal;
    /// <summary>
    /// The last channel number handed out. It starts at 0, so the first number is 1.
    /// </summary>
    protected int ChannelCounterInternal;
    /// <summary>
    /// Milliseconds; any negative value is stored as -1.
    /// </summary>
    protected int ChannelCloseTimeoutInternal;
    /// <summary>
    /// Only true selects an unbounded wait for the peer's close.
    /// </summary>
    protected Nullable<bool> WaitForChannelCloseMessageInternal;

    #endregion Protected members

    #region Private members

    /// <summary>
    /// Shared by the channel list and the channel counter.
    /// </summary>
    private object m_channelLock;

    /// <summary>
    /// Bytes an SSH_MSG_CHANNEL_DATA message spends before its data: the message byte, the uint32
    /// recipient channel and the uint32 data length, so 1 + 4 + 4 = 9.
    /// </summary>
    public const int ChannelDataPacketOverhead = 9;
    /// <summary>
    /// Extended data adds a uint32 data type code, so 9 + 4 = 13.
    /// </summary>
    public const int ChannelExtendedDataPacketOverhead = 13;

    #endregion
  }
}
