/*
 * Exposes a transport layer protocol alongside Connect and Disconnect calls.
 */
namespace Xceed.SSH.Protocols
{
  public interface ISSHProtocolsManager
  {
    ISSHTransportLayerProtocol TransportLayerProtocol { get; }

    void Connect();
    void Disconnect();
  }
}
