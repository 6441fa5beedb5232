/*
 * A distinct SSHException subtype; each constructor forwards unchanged to the base overload with
 * the same parameters.
 */
using System;

namespace Xceed.SSH.Core
{
  public class SSHConnectionProtocolException : SSHException
  {
    public SSHConnectionProtocolException()
    {
    }

    public SSHConnectionProtocolException( string message )
      : base( message )
    {
    }

    public SSHConnectionProtocolException( string message, Exception innerException ) : base( message, innerException ) { }


    /// <summary>
    /// Braces in format must reference indexes within args, or string.Format in the base throws
    /// FormatException during construction.
    /// </summary>
    public SSHConnectionProtocolException( string format, params object[] args )
      : base( format, args )
    {
    }

    public SSHConnectionProtocolException( Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
    }
  }
}
