/*
 * Signals use of a connection-protocol channel that is no longer open, keeping the channel and the
 * state it was in. The default message shows the channel's sender and recipient numbers and the
 * state. Initialize stores both values after a null check.
 */
using System;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelClosedException : SSHConnectionProtocolException
  {
    #region Constructors
    /// <summary>
    /// The channel's properties are read while building the base message, so a null channel throws
    /// NullReferenceException here, before Initialize's check.
    /// </summary>
    public SSHChannelClosedException( SSHConnectionProtocolChannel channel, SSHConnectionProtocolChannelState state )
    : base( DefaultMessageFormat, channel.SenderChannel, channel.RecipientChannel, state )
    {
      this.Initialize( channel, state );
    }

    public SSHChannelClosedException( SSHConnectionProtocolChannel channel, SSHConnectionProtocolChannelState state, string format, params object[] args )
    : base( format, args )
    {
      this.Initialize( channel, state );
    }

    public SSHChannelClosedException( SSHConnectionProtocolChannel channel, SSHConnectionProtocolChannelState state, Exception innerException, string format, params object[] args )
    : base( innerException, format, args )
    {
      this.Initialize( channel, state );
    }

    private void Initialize(SSHConnectionProtocolChannel channel, SSHConnectionProtocolChannelState state)
    {
      if( channel == null )
      {
        throw new ArgumentNullException( "channel" );
      }

      this.ChannelInternal = channel;
      this.StateInternal = state;
    }
    #endregion

    #region Overridable Public Methods
    /// <summary>
    /// {0}/{1} are the sender and recipient channel numbers, and {2} is the text of the state
    /// value.
    /// </summary>
    private const string DefaultMessageFormat = "Channel {0}/{1} is no longer open (state '{2}')";
    #endregion

    #region Protected Fields
    /// <summary>
    /// Protected so that subclasses can read or set them directly; the public properties just
    /// return them.
    /// </summary>
    protected SSHConnectionProtocolChannel ChannelInternal;
    protected SSHConnectionProtocolChannelState StateInternal;
    #endregion

    public SSHConnectionProtocolChannel Channel
    {
      get
      {
        return this.ChannelInternal;
      }
    }

    public SSHConnectionProtocolChannelState State
    {
      get
      {
        return this.StateInternal;
      }
    }
  }
} // namespace Xceed.SSH.Protocols
