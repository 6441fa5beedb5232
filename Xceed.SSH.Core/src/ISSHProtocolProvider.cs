/*
 * Protocol provider that connects over an ISSHIOManager and exposes its SSHConnectionManager.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHProtocolProvider
  {
    SSHConnectionManager ConnectionManager { get; }

    void DoConnect( ISSHIOManager ioManager );
    void DoDisconnect();
  }
}
