/*
 * Runs key exchange, starting from the server's key exchange initialization payload.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHKeyExchangeProvider
  {
    void KeyExchange( SSHPacketPayload serverKeyExchangeInitialization );
  }
}
