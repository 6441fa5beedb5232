/*
 * Callback signature for a received SSHPacket that returns a bool.
 */
namespace Xceed.SSH.Core
{
  public delegate bool PacketReceivedDelegate( SSHPacket packet );
}
