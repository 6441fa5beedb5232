using System.IO;
using Xceed.SSH;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelExitStatus
  {
    public int ExitStatus;

    public SSHChannelExitStatus()
    {
    }

    public SSHChannelExitStatus(Stream data)
    {
      this.Read  (data);
    }

    public void Read  (Stream data)
    {
      this.ExitStatus = SSHUInt32.Read (data);
    }
  }
}
