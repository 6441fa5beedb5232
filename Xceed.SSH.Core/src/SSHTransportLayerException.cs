/*
 * Exception type for transport-layer errors with no added state. Each of its five constructors
 * forwards to the SSHException constructor of the same shape.
 */
using System;
using Xceed.SSH.Core;

namespace Xceed.SSH.Core
{
  public class SSHTransportLayerException : SSHException
  {
    #region Public Constructors

    public SSHTransportLayerException()
    {
    }

    public SSHTransportLayerException(string message)
        : base(message)
    {
    }

    public SSHTransportLayerException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public SSHTransportLayerException(string format, params object[] args)
        : base(format, args)
    {
    }

    public SSHTransportLayerException(Exception innerException, string format, params object[] args)
        : base(innerException, format, args)
    {
    }

    #endregion
  }
}
