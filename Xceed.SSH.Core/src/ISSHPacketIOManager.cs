/*
 * Sends payloads and receives one, chosen by generic type, by a list of accepted types, or by
 * those types plus a predicate.
 */
using System;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketIOManager
  {
    void SendPayload( SSHPayload payload );

    PayloadType ReceivePayload<PayloadType>() where PayloadType : SSHPacketPayload, new();
    SSHPacketPayload ReceivePayload( params Type[] payloadTypes );
    SSHPacketPayload ReceivePayload( Predicate<SSHPacketPayload> match, params Type[] payloadTypes );
  }
}
