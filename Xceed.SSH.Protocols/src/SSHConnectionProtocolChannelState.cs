/*
 * Lists four channel states; Closed is the zero value, so a default state is Closed.
 */
namespace Xceed.SSH.Protocols
{
  public enum SSHConnectionProtocolChannelState
  {
    Closed,
    EofTransmit,
    EofReceive,
    Opened
  }
}
