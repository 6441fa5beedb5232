/*
 * Reads a packet from a stream along an enumerator of receivers, with length, packet and count
 * passed by ref.
 */
using System.Collections.Generic;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketReceiver
  {
    void ReadPacket( IEnumerator<ISSHPacketReceiver> enumerator, Stream stream, ref int packetLength, ref SSHPacket packet, ref int count );
  }
}
