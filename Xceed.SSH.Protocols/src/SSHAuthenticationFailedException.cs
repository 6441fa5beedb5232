/*
 * Authentication exception for a failure reply from the server. It exposes that reply as a
 * UserAuthenticationFailurePayload, together with its partial-success flag and the list of methods
 * that can continue.
 */
using System;
using System.Collections.Generic;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationFailedException : SSHAuthenticationException
  {
    #region Constructors
    /// <summary>
    /// The reply's ToString() is evaluated in the argument list, so a null reply throws
    /// NullReferenceException here, before the base null check runs.
    /// </summary>
    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply )
    : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, DefaultMessageFormat, serviceName, authenticationMethodString, userName, authenticationRequestReply.ToString() )
    {
    }

    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, string format, params object[] args )
    : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, format, args )
    {
    }

    public SSHAuthenticationFailedException( string authenticationMethodString, string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply, Exception innerException, string format, params object[] args )
    : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, innerException, format, args )
    {
    }
    #endregion

    #region Overridable Public Methods
    /// <summary>
    /// The arguments, in order, are the service name, the method string, the user name and then the
    /// reply's text.
    /// </summary>
    public const string DefaultMessageFormat = "'{0}' using '{1}' authentication failed for user '{2}'. {3}";
    #endregion

    public UserAuthenticationFailurePayload AuthenticationFailurePayload
    {
      get
      {
        // Every constructor takes a UserAuthenticationFailurePayload and the base rejects null, so
        // this as-cast yields the stored reply.
        return this.AuthenticationRequestReplyInternal as UserAuthenticationFailurePayload;
      }
    }

    public bool PartialFailure
    {
      get
      {
        // Returns the reply's PartialSuccess flag under a different property name.
        return this.AuthenticationFailurePayload.PartialSuccess;
      }
    }

    public List<string> AuthenticationsThatCanContinue
    {
      get
      {
        return this.AuthenticationFailurePayload.AuthenticationsThatCanContinue;
      }
    }
  }
} // namespace Xceed.SSH.Protocols
