/*
 * Exception raised when opening a channel fails, keeping the requested channel type and the
 * failure payload. Every constructor ends in Initialize, which checks the payload and stores both
 * values behind read-only properties.
 */
namespace Xceed.SSH.Protocols
{
  public class SSHOpenChannelFailedException : Xceed.SSH.Core.SSHConnectionProtocolException
  {
    /// <summary>
    /// Filled as {0} channel type, {1} the payload's RecipientChannel (labelled "Local #"), {2}
    /// reason code and {3} description. For example: "Channel open type session failed. Local #0.
    /// Reason 1: text".
    /// </summary>
    private const string DefaultMessageFormat = "Channel open type {0} failed. Local #{1}. Reason {2}: {3}";

    /// <summary>
    /// Reads four payload members in the base call, before Initialize, so a null payload throws
    /// NullReferenceException here.
    /// </summary>
    public SSHOpenChannelFailedException( string channelType, ChannelOpenFailurePayload channelOpenFailurePayload )
      : base( DefaultMessageFormat, channelType, channelOpenFailurePayload.RecipientChannel, channelOpenFailurePayload.ReasonCode, channelOpenFailurePayload.Description )
    {
      this.Initialize( channelType, channelOpenFailurePayload );
    }

    /// <summary>
    /// With a custom format the payload is not touched until Initialize, so null gives
    /// ArgumentNullException.
    /// </summary>
    public SSHOpenChannelFailedException( string channelType, ChannelOpenFailurePayload channelOpenFailurePayload,
                                      string format, params object[] args )
      : base( format, args )
    {
      this.Initialize( channelType, channelOpenFailurePayload );
    }

    public SSHOpenChannelFailedException( string channelType, ChannelOpenFailurePayload channelOpenFailurePayload,
                                      System.Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
      this.Initialize( channelType, channelOpenFailurePayload );
    }

    /// <summary>
    /// Only the payload is checked for null. channelType is stored as given and may be null.
    /// </summary>
    private void Initialize( string channelType, ChannelOpenFailurePayload channelOpenFailurePayload )
    {
      if( channelOpenFailurePayload == null )
      {
        throw new System.ArgumentNullException( "channelOpenFailurePayload" );
      }

      this.ChannelTypeInternal = channelType;
      this.ChannelOpenFailurePayloadInternal = channelOpenFailurePayload;
    }

    public ChannelOpenFailurePayload ChannelOpenFailurePayload
    {
      get
      {
        return this.ChannelOpenFailurePayloadInternal;
      }
    }

    public string ChannelType
    {
      get
      {
        return this.ChannelTypeInternal;
      }
    }

    /// <summary>
    /// Both fields are protected, so subclasses may reassign what the public properties return.
    /// </summary>
    protected ChannelOpenFailurePayload ChannelOpenFailurePayloadInternal;
    protected string ChannelTypeInternal;
  }
}
