/*
 * Exception for a length outside an expected range, with an optional minimum, a maximum and the
 * actual length. Every constructor casts its int arguments to uint, formats them into the message
 * through SSHException, and stores them through Initialize. The properties cast the stored values
 * back to int. When no minimum is given, the message shows NullValue in its place and
 * MinimumExpectedSize returns null.
 */
namespace Xceed.SSH.Core
{
  public class InvalidLengthException : SSHException
  {
    #region Public Constants

    /// <summary>
    /// The arguments fill {0} with the minimum, {1} with the maximum and {2} with the actual
    /// length. For example, 1, 10 and 12 read "1 &lt;= 12 &lt;= 10".
    /// </summary>
    public const string DefaultMessageFormat = "Invalid length. The length should be {0} <= {2} <= {1}.";
    public const string NullValue = "n/a";

    #endregion

    #region Private Variables

    private uint? m_minimumExpectedSize;
    private uint? m_maximumExpectedSize;
    private uint m_actualSize;
    #endregion

    #region Public Constructors

    public InvalidLengthException(int maximumExpectedSize, int actualSize)
    : base(DefaultMessageFormat, NullValue, (uint)maximumExpectedSize, (uint)actualSize)
    {
      this.Initialize(null, maximumExpectedSize, actualSize);
    }

    public InvalidLengthException(int minimumExpectedSize, int maximumExpectedSize, int actualSize)
    : base(DefaultMessageFormat, (uint)minimumExpectedSize, (uint)maximumExpectedSize, (uint)actualSize)
    {
      this.Initialize(minimumExpectedSize, maximumExpectedSize, actualSize);
    }

    /// <summary>
    /// Unlike the character and packet-ID exceptions, the caller's message is used as the whole
    /// format string rather than prefixed to DefaultMessageFormat. It must contain its own {0} to
    /// {2} placeholders for the values to appear.
    /// </summary>
    public InvalidLengthException(string message, int maximumExpectedSize, int actualSize)
    : base(message, NullValue, (uint)maximumExpectedSize, (uint)actualSize)
    {
      this.Initialize(null, maximumExpectedSize, actualSize);
    }

    public InvalidLengthException(string message, int minimumExpectedSize, int maximumExpectedSize, int actualSize)
    : base(message, (uint)minimumExpectedSize, (uint)maximumExpectedSize, (uint)actualSize)
    {
      this.Initialize(minimumExpectedSize, maximumExpectedSize, actualSize);
    }

    #endregion

    private void Initialize(int? minimumExpectedSize, int maximumExpectedSize, int actualSize)
    {
      // A null minimum stays null, and any other value is cast to uint.
      m_minimumExpectedSize = (minimumExpectedSize == null) ? (uint?)null : (uint)minimumExpectedSize;
      m_maximumExpectedSize = (uint)maximumExpectedSize;
      m_actualSize = (uint)actualSize;
    }

    #region Public Properties
    public int? MinimumExpectedSize
    {
      get
      {
        return (int?)m_minimumExpectedSize;
      }
    }

    public int? MaximumExpectedSize
    {
      get
      {
        return (int?)m_maximumExpectedSize;
      }
    }

    public int ActualSize
    {
      get
      {
        return (int)m_actualSize;
      }
    }

    #endregion
  }
}
