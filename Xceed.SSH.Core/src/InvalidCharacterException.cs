/*
 * Exception that carries the offending character and the string it appeared in. Both constructors
 * format the message from these two values and also keep them for the InvalidChar and HostString
 * properties.
 */
namespace Xceed.SSH.Core
{
  public class InvalidCharacterException : SSHException
  {
    #region Protected Constants

    protected const string DefaultMessageFormat = "Invalid character. The character '{0}' cannot be used in the string \"{1}\".";

    #endregion

    #region Private Variables

    private char m_invalidChar;
    private string m_hostString;

    #endregion

    #region Public Constructors

    public InvalidCharacterException(char invalidChar, string hostString) : base(DefaultMessageFormat, invalidChar, hostString)
    {
      this.Initialize(invalidChar, hostString);
    }

    /// <summary>
    /// The caller's text is joined with a space before DefaultMessageFormat, and the whole string
    /// goes to string.Format. Any braces inside message are therefore read as placeholders too.
    /// </summary>
    public InvalidCharacterException(string message, char invalidChar, string hostString) : base(message + " " + DefaultMessageFormat, invalidChar, hostString)
    {
      this.Initialize(invalidChar, hostString);
    }

    #endregion

    #region Public Properties

    public char InvalidChar
    {
      get
      {
        return m_invalidChar;
      }
    }

    public string HostString
    {
      get
      {
        return m_hostString;
      }
    }

    #endregion

    private void Initialize(char invalidChar, string hostString)
    {
      m_invalidChar = invalidChar;
      m_hostString = hostString;
    }
  }
}
