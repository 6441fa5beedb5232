/*
 * Handler signature taking an SSHPacket and returning a bool.
 */
namespace Xceed.SSH.Core
{
  public delegate bool PacketHandlerDelegate( SSHPacket packet );
}
