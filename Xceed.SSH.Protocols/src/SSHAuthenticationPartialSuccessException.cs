/*
 * Exception for an authentication attempt where the server accepted the method but more steps are
 * still needed. It passes the method, service, user and failure reply to
 * SSHAuthenticationFailedException, and the three constructors differ only in how the message is
 * built.
 */
namespace Xceed.SSH.Protocols
{
  public class SSHAuthenticationPartialSuccessException : SSHAuthenticationFailedException
  {
    /// <summary>
    /// Public, so callers of the other constructors can reuse it. Its placeholders are filled by
    /// the first constructor as {0} service, {1} method, {2} user and {3} the reply's ToString().
    /// </summary>
    public const string DefaultMessageFormat = "'{0}' using '{1}' authentication succeeded for user '{2}' BUT {3}.";

    /// <summary>
    /// Builds the default message. With service "ssh-connection", method "password" and user "u1",
    /// it reads "'ssh-connection' using 'password' authentication succeeded for user 'u1' BUT "
    /// followed by the reply text. authenticationRequestReply is dereferenced in the base call, so
    /// null fails with NullReferenceException.
    /// </summary>
    public SSHAuthenticationPartialSuccessException( string authenticationMethodString,
                                              string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply )
        : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, DefaultMessageFormat, serviceName, authenticationMethodString, userName, authenticationRequestReply.ToString() )
    {
    }

    /// <summary>
    /// Uses a caller-supplied format and arguments instead of DefaultMessageFormat. Null is not
    /// dereferenced here.
    /// </summary>
    public SSHAuthenticationPartialSuccessException( string authenticationMethodString,
                                              string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply,
                                              string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, format, args )
    {
    }

    /// <summary>
    /// Same as the format overload but chains innerException as the cause.
    /// </summary>
    public SSHAuthenticationPartialSuccessException( string authenticationMethodString,
                                              string serviceName, string userName, UserAuthenticationFailurePayload authenticationRequestReply,
                                              System.Exception innerException, string format, params object[] args )
      : base( authenticationMethodString, serviceName, userName, authenticationRequestReply, innerException, format, args )
    {
    }
  }
}
