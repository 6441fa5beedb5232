/*
 * Holds a command's exit status, read from the stream as one 32-bit value; the parameterless
 * constructor starts it at zero.
 */
using System;
using Xceed.SSH.Core;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelExitStatus
  {
    public SSHChannelExitStatus()
    {
      this.ExitStatus = 0;
    }

    public SSHChannelExitStatus( Stream data )
    {
      this.Read( data );
    }

    public void Read( Stream data )
    {
      this.ExitStatus = SSHUInt32.Read( data );
    }

    public Int32 ExitStatus;
  }
}
