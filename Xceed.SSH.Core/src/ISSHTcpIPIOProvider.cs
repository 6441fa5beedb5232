/*
 * Adds IP endpoints to the IO provider. PrepareConnect takes either address strings with ports, or
 * endpoints plus a server name.
 */
using System.Net;

namespace Xceed.SSH.Core
{
  public interface ISSHTcpIPIOProvider : ISSHIOProvider
  {
    IPEndPoint LocalEndPoint { get; set; }
    IPEndPoint ServerEndPoint { get; }

    void PrepareConnect( string localAddress, int localPort, string serverAddress, int serverPort );
    void PrepareConnect( IPEndPoint localEndPoint, IPEndPoint serverEndPoint, string serverName );
  }
}
