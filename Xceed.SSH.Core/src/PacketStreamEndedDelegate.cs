/*
 * Parameterless callback signature with no result, for the end of a packet stream.
 */
namespace Xceed.SSH.Core
{
  public delegate void PacketStreamEndedDelegate();
}
