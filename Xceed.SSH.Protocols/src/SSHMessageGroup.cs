using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  // The handler priority of each protocol's packet handlers, as SSHPacketIOManager orders them.
  public enum SSHMessageGroup : byte
  {
    ConnectionProtocol = SSHPacketIOManager.PacketHandlerTypeHandler
  }
}
