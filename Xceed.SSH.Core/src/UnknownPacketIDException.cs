/*
 * Exception for an unrecognised packet ID. It stores the byte as ActualPacketID and places it in
 * the message, optionally after caller text joined with a space.
 */
namespace Xceed.SSH.Core
{
  public class UnknownPacketIDException : SSHException
  {
    #region Protected Constants

    protected const string DefaultMessageFormat = "Unknown packet ID. An attempt to process the ID '{0}' was made.";

    #endregion

    #region Private Variables

    private byte m_actualPacketID;

    #endregion

    #region Public Constructors

    public UnknownPacketIDException(byte actualPacketID)
      : base(DefaultMessageFormat, actualPacketID)
    {
      this.Initialize(actualPacketID);
    }

    /// <summary>
    /// The byte is formatted as a decimal number, so ID 255 reads '255' in the message.
    /// </summary>
    public UnknownPacketIDException(string message, byte actualPacketID)
      : base(message + " " + DefaultMessageFormat, actualPacketID)
    {
      this.Initialize(actualPacketID);
    }

    #endregion

    private void Initialize(byte actualPacketID)
    {
      m_actualPacketID = actualPacketID;
    }

    #region Public Properties

    public byte ActualPacketID
    {
      get
      {
        return m_actualPacketID;
      }
    }
    #endregion
  }
}
