/*
 * Maps a one-byte payload identifier to a new payload instance or to its Type.
 */
using System;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketPayloadFactory
  {
    SSHPacketPayload Create( byte payloadID );
    Type Map( byte payloadID );
  }
}
