/*
 * A serializable SSHException subtype whose constructors all forward to the matching base
 * overloads, so the base does the message formatting and keeps the inner cause.
 */
using System;
using System.Net.Sockets;
using System.Security;
using System.Security.Permissions;

namespace Xceed.SSH.Core
{
  [Serializable]
  public class SSHDisconnectedException : SSHException
  {
    public const string DefaultMessage = "";

    public SSHDisconnectedException( string message )
       : base( message )
    {
    }

    public SSHDisconnectedException( string message, Exception innerException )
      : base( message, innerException )
    {
    }

    public SSHDisconnectedException( string format, params object[] args )
      : base( format, args )
    {
    }

    /// <summary>
    /// The inner exception comes first so that it is never taken into the params array as a format
    /// argument.
    /// </summary>
    public SSHDisconnectedException( Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
    }

    private void Initialize()
    {
    }
  }
}
