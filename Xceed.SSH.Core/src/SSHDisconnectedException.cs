/*
 * Serializable exception for a dropped session that adds no state. Every constructor takes a
 * message or a format string and forwards it to SSHException, and with no parameterless
 * constructor the caller always supplies text.
 */
using System;

namespace Xceed.SSH.Core
{
  [Serializable]
  public class SSHDisconnectedException : SSHException
  {
    #region Public Constants

    public const string DefaultMessage = "";

    #endregion

    #region Public Constructors

    public SSHDisconnectedException(string message)
        : base(message)
    {
    }

    public SSHDisconnectedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public SSHDisconnectedException(string format, params object[] args)
        : base(format, args)
    {
    }

    public SSHDisconnectedException(Exception innerException, string format, params object[] args)
        : base(innerException, format, args)
    {
    }

    #endregion

    private void Initialize()
    {
    }

  }
}
