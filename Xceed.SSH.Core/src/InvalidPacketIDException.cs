/*
 * Exception for a packet whose ID differs from the expected one, keeping both byte IDs as
 * properties. The message is built from the default format, optionally after caller text, with the
 * actual ID first and the expected ID second.
 */
namespace Xceed.SSH.Core
{
  public class InvalidPacketIDException : SSHException
  {
    #region Protected Constants

    protected const string DefaultMessageFormat = "Invalid packet ID. An attempt to process the ID '{0}' when ID '{1}' was expected.";

    #endregion

    #region Private Variables

    private byte m_actualPacketID;
    private byte m_expectedPacketID;

    #endregion

    #region Public Constructors

    public InvalidPacketIDException(byte actualPacketID, byte expectedPacketID)
    : base(DefaultMessageFormat, actualPacketID, expectedPacketID)
    {
      this.Initialize(actualPacketID, expectedPacketID);
    }

    /// <summary>
    /// The caller's text is joined with a space before the default format. For example, "Auth:"
    /// with 60 and 52 reads "Auth: Invalid packet ID. An attempt to process the ID '60' when ID
    /// '52' was expected."
    /// </summary>
    public InvalidPacketIDException(string message, byte actualPacketID, byte expectedPacketID)
    : base(message + " " + DefaultMessageFormat, actualPacketID, expectedPacketID)
    {
      this.Initialize(actualPacketID, expectedPacketID);
    }

    #endregion

    private void Initialize(byte actualPacketID, byte expectedPacketID)
    {
      m_actualPacketID = actualPacketID;
      m_expectedPacketID = expectedPacketID;
    }

    #region Public Properties

    public byte ActualPacketID
    {
      get
      {
        return m_actualPacketID;
      }
    }

    public byte ExpectedPacketID
    {
      get
      {
        return m_expectedPacketID;
      }
    }
    #endregion
  }
}
