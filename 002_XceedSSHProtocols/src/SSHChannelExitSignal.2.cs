using System.Text;
using System.IO;
using Xceed.SSH;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelExitSignal
  {
    public string  SignalName;
    public bool CoreDumped;
    public string  ErrorMessage;
    public string  LanguageTag;

    public SSHChannelExitSignal()
    {
    }

    public SSHChannelExitSignal( Stream data )
    {
      Read( data );
    }

    public void Read( Stream data )
    {
      this.SignalName = SSHString.Read( data, System.Text.Encoding.ASCII );
      this.CoreDumped = SSHBool.Read( data );
      this.ErrorMessage = SSHString.Read( data, System.Text.Encoding.UTF8 );
      this.LanguageTag = SSHString.Read( data, System.Text.Encoding.ASCII );
    }
  }
}
