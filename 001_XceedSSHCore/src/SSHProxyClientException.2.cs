/*
 * A distinct SSHException subtype that callers can catch on its own; its formatting constructors
 * run string.Format themselves and hand only the finished text to the base.
 */
using System;
using System.Security.Permissions;

namespace Xceed.SSH.Core
{
  public class SSHProxyClientException : SSHException
  {
    public SSHProxyClientException( string message )
      : base( message )
    {
    }

    public SSHProxyClientException( string message, Exception innerException )
      : base( message, innerException )
    {
    }

    /// <summary>
    /// A format whose placeholder indexes go past args throws FormatException before the exception
    /// is built.
    /// </summary>
    public SSHProxyClientException( string format, params object[] args )
      : base( string.Format( format, args ) )
    {
    }

    public SSHProxyClientException( Exception innerException, string format, params object[] args )
      : base( string.Format( format, args ), innerException )
    {
    }
  }
}
