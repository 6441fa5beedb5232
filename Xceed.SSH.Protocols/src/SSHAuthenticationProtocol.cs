/*
 * Connecting registers three payload types with the packet IO manager under their packet IDs, so
 * incoming failure, success and banner messages are built as those payloads. Disconnecting removes
 * the same three IDs through the connection manager saved at connect, so DoDisconnect relies on
 * DoConnect having run first.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  // The SSH authentication protocol ("ssh-userauth"): registers the payloads the server answers an
  // authentication request with, and keeps the public key algorithms the server accepts.
  public class SSHAuthenticationProtocol : SSHProtocol
  {
    public string[] PublicKeyAlgorithmsAccepted;

    protected override void DoConnect( SSHConnectionManager connectionManager )
    {
      // Kept because DoDisconnect gets no connection manager of its own.
      ConnectionManagerInternal = connectionManager;

      SSHPacketIOManager packetIOManager = connectionManager.PacketIOManager;
      packetIOManager.AddPacketPayloadType<UserAuthenticationFailurePayload>( UserAuthenticationFailurePayload.PacketID );
      packetIOManager.AddPacketPayloadType<UserAuthenticationSuccessPayload>( UserAuthenticationSuccessPayload.PacketID );
      packetIOManager.AddPacketPayloadType<UserAuthenticationBannerPayload>( UserAuthenticationBannerPayload.PacketID );
    }

    protected override void DoDisconnect( )
    {
      ConnectionManagerInternal.PacketIOManager.RemovePacketPayloadTypes( UserAuthenticationFailurePayload.PacketID,
                                                                          UserAuthenticationSuccessPayload.PacketID,
                                                                          UserAuthenticationBannerPayload.PacketID );
    }
  }
}
