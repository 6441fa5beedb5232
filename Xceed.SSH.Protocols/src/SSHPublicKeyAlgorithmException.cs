/*
 * A transport layer exception that adds only its own type, built either from a message and an
 * inner exception or from a format string and its arguments.
 */
using System;

namespace Xceed.SSH.Protocols
{
  public class SSHPublicKeyAlgorithmException : Xceed.SSH.Core.SSHTransportLayerException
  {
    public SSHPublicKeyAlgorithmException( string message, Exception innerException )
      : base( message, innerException )
    {
    }

    public SSHPublicKeyAlgorithmException( string format, params object[] args )
      : base( format, args )
    {
    }
  }
}
