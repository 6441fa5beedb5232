/*
 * A distinct SSHException subtype whose constructors only forward to the matching base overloads,
 * so formatting and storing the message and inner exception happen in SSHException.
 */
using System;

namespace Xceed.SSH.Core
{
  public class SSHAuthenticationProtocolException : SSHException
  {
    public SSHAuthenticationProtocolException()
    {
    }

    /// <summary>
    /// A lone string binds here rather than to the params overload, so braces in it stay literal.
    /// </summary>
    public SSHAuthenticationProtocolException( string message )
      : base( message )
    {
    }

    public SSHAuthenticationProtocolException( string message, Exception innerException )
      : base( message, innerException )
    {
    }

    public SSHAuthenticationProtocolException( string format, params object[] args )
      : base( format, args )
    {
    }

    public SSHAuthenticationProtocolException( Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
    }

  }
}
