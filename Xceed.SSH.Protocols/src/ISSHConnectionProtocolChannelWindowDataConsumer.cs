/*
 * Declares how an item reports its packet overhead and window consumption and receives an offset
 * and count range.
 */
namespace Xceed.SSH.Protocols
{
  public interface ISSHConnectionProtocolChannelWindowDataConsumer
  {
    int GetPacketOverhead();
    int ComputeWindowDataConsumption();
    void SetDataWindow( int offset, int count );
  }
}
