/*
 * A transport layer exception that adds only its own type; the second constructor hands a format
 * string and its arguments to the base.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class SSHKeyExchangeException : Xceed.SSH.Core.SSHTransportLayerException
  {
    public SSHKeyExchangeException( string message )
      : base( message )
    {
    }

    public SSHKeyExchangeException( string format, params object[] args )
      : base( format, args )
    {
    }
  }
}
