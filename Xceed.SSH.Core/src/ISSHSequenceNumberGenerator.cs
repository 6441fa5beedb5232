/*
 * Exposes a packet sequence number as a read-only int.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHSequenceNumberGenerator
  {
    int PacketSequenceNumber { get; }
  }
}
