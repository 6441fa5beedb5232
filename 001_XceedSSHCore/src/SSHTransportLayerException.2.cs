/*
 * A distinct SSHException subtype whose constructors all forward to the base overloads with the
 * same parameters.
 */
using System;
using System.Security.Permissions;
namespace Xceed.SSH.Core
{
  public class SSHTransportLayerException : SSHException
  {
    public SSHTransportLayerException()
    {
    }

    public SSHTransportLayerException( string message )
      : base( message )
    {
    }

    public SSHTransportLayerException( string message, Exception innerException ) : base( message, innerException ) { }


    public SSHTransportLayerException( string format, params object[] args )
      : base( format, args )
    {
    }

    /// <summary>
    /// Putting the inner exception first keeps it out of the params array, so it is stored as the
    /// cause and not formatted.
    /// </summary>
    public SSHTransportLayerException( Exception innerException, string format, params object[] args )
      : base( innerException, format, args )
    {
    }
  }
}
