/*
 * Exception raised when a channel request is refused, keeping the failure payload for callers.
 * Every constructor ends in Initialize, which stores the payload exposed by ChannelFailurePayload.
 */
namespace Xceed.SSH.Protocols
{
  public class SSHChannelRequestFailedException : Xceed.SSH.Core.SSHConnectionProtocolException
  {
    private const string DefaultMessageFormat = "Channel {0} request failed";

    /// <summary>
    /// Message becomes "Channel 3 request failed" for RecipientChannel 3. The payload is
    /// dereferenced in the base call before Initialize runs, so null fails with
    /// NullReferenceException here instead of ArgumentNullException.
    /// </summary>
    public SSHChannelRequestFailedException( ChannelFailurePayload channelFailurePayload )
      : base( DefaultMessageFormat, channelFailurePayload.RecipientChannel )
    {
      this.Initialize( channelFailurePayload );
    }

    /// <summary>
    /// Here a null payload reaches Initialize and raises ArgumentNullException.
    /// </summary>
    public SSHChannelRequestFailedException( ChannelFailurePayload channelFailurePayload,
                                      string format, params object[] args )
      : base( format, args )
    {
      this.Initialize( channelFailurePayload );
    }

    public SSHChannelRequestFailedException( ChannelFailurePayload channelFailurePayload,
                                      System.Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
      this.Initialize( channelFailurePayload );
    }

    /// <summary>
    /// Shared by all constructors. It rejects a null payload and stores it, so the property never
    /// returns null once construction succeeds.
    /// </summary>
    private void Initialize( ChannelFailurePayload channelFailurePayload )
    {
      if( channelFailurePayload == null )
      {
        throw new System.ArgumentNullException( "channelFailurePayload" );
      }

      this.ChannelFailurePayloadInternal = channelFailurePayload;
    }

    public ChannelFailurePayload ChannelFailurePayload
    {
      get
      {
        return this.ChannelFailurePayloadInternal;
      }
    }

    /// <summary>
    /// Protected, so subclasses can replace the stored payload after construction.
    /// </summary>
    protected ChannelFailurePayload ChannelFailurePayloadInternal;
  }
}
