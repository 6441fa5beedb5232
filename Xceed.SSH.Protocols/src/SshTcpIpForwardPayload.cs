/*
 * Parses a port-forward request body: an ASCII address string followed by a 32-bit port, read in
 * that order either by the stream constructor or by Read.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshTcpIpForwardPayload
  {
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

    public string Address;
    public Int32 Port;
  }
}
