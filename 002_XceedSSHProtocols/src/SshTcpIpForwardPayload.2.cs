using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshTcpIpForwardPayload
  {
    public string Address;
    public int Port;

    public SshTcpIpForwardPayload()
    {
    }

    public SshTcpIpForwardPayload( Stream data )
    {
      this.Read( data );
    }

    public void Read( Stream data )
    {
      this.Address = SSHString.Read( data, System.Text.Encoding.ASCII );
      this.Port = SSHUInt32.Read( data );
    }
  }
}
