/*
 * Raised when consuming a number of bytes would empty a channel's window. It keeps the channel,
 * the byte count and the current window size for the message and the properties.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelWindowEmptyException : SSHConnectionProtocolException
  {
    #region Constructors
    public SSHChannelWindowEmptyException( SSHConnectionProtocolChannel channel, int dataSize, long currentWindowSize )
    : base( DefaultMessageFormat, channel.SenderChannel, channel.RecipientChannel, dataSize, currentWindowSize )
    {
      // This check comes after the base call has already read channel.SenderChannel, so a null
      // channel fails there first with NullReferenceException.
      if( channel == null )
      {
        throw new System.ArgumentNullException( "channel" );
      }

      this.ChannelInternal = channel;
      this.DataSizeInternal = dataSize;
      this.CurrentWindowSizeInternal = currentWindowSize;
    }
    #endregion

    /// <summary>
    /// Example: a dataSize of 100 and a window of 100 give "Consuming 100 bytes would make the
    /// window, currently at 100 bytes, empty."
    /// </summary>
    private const string DefaultMessageFormat = "Channel {0}/{1}'s window is about to become empty. Consuming {2} bytes would make the window, currently at {3} bytes, empty.";

    #region Protected Fields
    protected SSHConnectionProtocolChannel ChannelInternal;
    protected int DataSizeInternal;
    protected long CurrentWindowSizeInternal;
    #endregion

    #region Public Properties
    public SSHConnectionProtocolChannel Channel
    {
      get
      {
        return this.ChannelInternal;
      }
    }

    public int DataSize
    {
      get
      {
        return this.DataSizeInternal;
      }
    }

    public long CurrentWindowSize
    {
      get
      {
        return this.CurrentWindowSizeInternal;
      }
    }
    #endregion
  }
} // namespace Xceed.SSH.Protocols
