/*
 * An empty marker interface for SSH packet types; it declares no members.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHPacket
  {
  }
}
