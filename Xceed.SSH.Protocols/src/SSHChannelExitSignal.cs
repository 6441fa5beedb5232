/*
 * Parses an exit-signal message body from a stream in fixed order: an ASCII signal name, a
 * core-dump flag, a UTF-8 error message and an ASCII language tag.
 */
using Xceed.SSH.Core;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class SSHChannelExitSignal
  {
    /// <summary>
    /// Leaves every field null or false for callers that fill the fields themselves.
    /// </summary>
    public SSHChannelExitSignal()
    {
      SignalName = null;
      CoreDumped = false;
      ErrorMessage = null;
      LanguageTag = null;
    }

    public SSHChannelExitSignal( Stream data )
    {
      this.Read( data );
    }

    public void Read( Stream data )
    {
      this.SignalName = SSHString.Read( data, System.Text.Encoding.ASCII );
      this.CoreDumped = SSHBool.Read( data );
      this.ErrorMessage = SSHString.Read( data, System.Text.Encoding.UTF8 );
      this.LanguageTag = SSHString.Read( data, System.Text.Encoding.ASCII );
    }

    public string SignalName;
    public bool CoreDumped;
    public string ErrorMessage;
    public string LanguageTag;
  }
}
