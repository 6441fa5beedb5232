/*
 * Serializable exception for a wait that timed out, exposing the timeout in milliseconds as
 * Timeout. The first two constructors build DefaultMessage from the topic, timeout and target. The
 * format overloads take any message, so the timeout is stored but need not appear in the text.
 */
using System;

namespace Xceed.SSH.Core
{
  [Serializable]
  public class SSHTimeoutException : SSHException
  {
    #region Public Constants

    public const string DefaultMessage = "{0} has timed out after {1}ms waiting for {2}";

    #endregion

    #region Public Variables

    protected int TimeoutInternal;

    #endregion

    #region Public Constructors

    /// <summary>
    /// The format argument order differs from the parameter order: topic fills {0}, timeout {1} and
    /// waitTarget {2}. For example, 5000, "Connect", "banner" gives "Connect has timed out after
    /// 5000ms waiting for banner".
    /// </summary>
    public SSHTimeoutException(int timeout, string topic, string waitTarget)
      : base(DefaultMessage, topic, timeout, waitTarget)
    {
      this.Initialize(timeout);
    }

    public SSHTimeoutException(int timeout, string topic, string waitTarget, Exception innerException)
      : base(innerException, DefaultMessage, topic, timeout, waitTarget)
    {
      this.Initialize(timeout);
    }

    public SSHTimeoutException(int timeout, string format, params object[] args)
      : base(format, args)
    {
      this.Initialize(timeout);
    }

    public SSHTimeoutException(int timeout, Exception innerException, string format, params object[] args)
      : base(innerException, format, args)
    {
      this.Initialize(timeout);
    }

    #endregion

    private void Initialize(int timeout)
    {
      TimeoutInternal = timeout;
    }

    #region Public Properties

    public int Timeout
    {
      get
      {
        return TimeoutInternal;
      }
    }

    #endregion
  }
}
