/*
 * Base exception for user authentication errors, carrying the method string, service name, user
 * name and the server's reply payload. Each constructor lets the base class build the message
 * first, then calls Initialize, which rejects a null reply and stores the four values in protected
 * fields. Subclasses read those fields directly, and the public properties only return them.
 */
using System;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationException : SSHAuthenticationProtocolException
  {
    #region Constructors
    /// <summary>
    /// The default message uses only the method string and user name; the service name is stored
    /// but not shown.
    /// </summary>
    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply )
    : base( DefaultMessageFormat, authenticationMethodString, userName )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply, string format, params object[] args )
    : base( format, args )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    public SSHAuthenticationException( string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply, Exception innerException, string format, params object[] args )
    : base( innerException, format, args )
    {
      this.Initialize( authenticationMethodString, serviceName, userName, authenticationRequestReply );
    }

    /// <summary>
    /// This runs after the base constructor, so the message is already formatted when a null reply
    /// raises ArgumentNullException; the other three values may be null.
    /// </summary>
    private void Initialize(string authenticationMethodString, string serviceName, string userName, SSHPacketPayload authenticationRequestReply)
    {
      if( authenticationRequestReply == null )
      {
        throw new ArgumentNullException( "authenticationRequestReply" );
      }

      this.AuthenticationMethodStringInternal = authenticationMethodString;
      this.ServiceNameInternal = serviceName;
      this.UserNameInternal = userName;
      this.AuthenticationRequestReplyInternal = authenticationRequestReply;
    }
    #endregion

    #region Overridable Public Methods
    /// <summary>
    /// {0} takes the authentication method string and {1} the user name.
    /// </summary>
    private const string DefaultMessageFormat = "An error occurred during {0} authentication for user '{1}'.";
    #endregion

    #region Protected Fields
    /// <summary>
    /// Protected so that subclasses can read the reply as their own payload type without keeping a
    /// separate copy.
    /// </summary>
    protected SSHPacketPayload AuthenticationRequestReplyInternal;
    protected string AuthenticationMethodStringInternal;
    protected string ServiceNameInternal;
    protected string UserNameInternal;
    #endregion

    public string AuthenticationMethodString
    {
      get
      {
        return this.AuthenticationMethodStringInternal;
      }
    }

    public string ServiceName
    {
      get
      {
        return this.ServiceNameInternal;
      }
    }

    public string UserName
    {
      get
      {
        return this.UserNameInternal;
      }
    }

    public SSHPacketPayload AuthenticationRequestReply
    {
      get
      {
        return this.AuthenticationRequestReplyInternal;
      }
    }
  }
} // namespace Xceed.SSH.Protocols
