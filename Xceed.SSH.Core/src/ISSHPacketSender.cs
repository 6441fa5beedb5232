/*
 * Writes a packet to a stream along an enumerator of senders, updating a count by ref.
 */
using System.Collections.Generic;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHPacketSender
  {
    void WritePacket( IEnumerator<ISSHPacketSender> enumerator, Stream stream, SSHPacket packet, ref int count );
  }
}
