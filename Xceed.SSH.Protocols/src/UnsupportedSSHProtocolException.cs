/*
 * Transport-layer exception for a server that reports an SSH protocol version this component does
 * not implement. It keeps both versions, reachable through ActualVersion and DesiredVersion.
 */
namespace Xceed.SSH.Protocols
{
  public class UnsupportedSSHProtocolException : Xceed.SSH.Core.SSHTransportLayerException
  {
    /// <summary>
    /// {0} is the server's version and {1} the version this component implements, both passed as
    /// strings.
    /// </summary>
    protected const string DefaultMessageFormat = "The SSH server indicated it implements SSH protocol version {0}. This component implements version {1}.";

    public UnsupportedSSHProtocolException( string actualVersion, string desiredVersion )
      : base( DefaultMessageFormat, actualVersion, desiredVersion )
    {
      this.Initialize( actualVersion, desiredVersion );
    }

    /// <summary>
    /// Prepends the caller's text and a space to the default format. The combined string is then
    /// formatted with the two versions, so the message gives the caller's text first and the
    /// version sentence after it.
    /// </summary>
    public UnsupportedSSHProtocolException( string message, string actualVersion, string desiredVersion )
      : base( message + " " + DefaultMessageFormat, actualVersion, desiredVersion )
    {
      this.Initialize( actualVersion, desiredVersion );
    }

    /// <summary>
    /// Stores the versions unchecked. Either may be null.
    /// </summary>
    private void Initialize( string actualVersion, string desiredVersion )
    {
      m_actualVersion = actualVersion;
      m_desiredVersion = desiredVersion;
    }

    public string ActualVersion
    {
      get
      {
        return m_actualVersion;
      }
    }

    public string DesiredVersion
    {
      get
      {
        return m_desiredVersion;
      }
    }

    private string m_actualVersion;
    private string m_desiredVersion;
  }
}
