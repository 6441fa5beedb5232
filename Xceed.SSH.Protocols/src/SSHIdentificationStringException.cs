/*
 * A transport layer exception that adds only its own type and passes the message, and optionally
 * an inner exception, to the base, so callers can catch it separately.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class SSHIdentificationStringException : Xceed.SSH.Core.SSHTransportLayerException
  {
    public SSHIdentificationStringException( string message )
      : base( message )
    {
    }

    public SSHIdentificationStringException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
