/*
 * Protocol that connects through an SSHConnectionManager, disconnects, and reports its manager and
 * connected state.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHProtocol
  {
    SSHConnectionManager ConnectionManager { get; }
    bool Connected { get; }

    void Connect( SSHConnectionManager connectionManager );
    void Disconnect();
  }
}
