/*
 * Payload for the "server-sig-algs" extension. It carries the list of public-key signature
 * algorithms the server accepts and answers membership queries. Serialization extends the base:
 * the name comes first, then a name-list.
 */
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class ServerPublicKeySignatureAlgorithmsExtensionPayload : SSHExtensionPayload
  {
    /// <summary>
    /// Passes true, so DoRead starts at the name-list and assumes the extension name has already
    /// been consumed.
    /// </summary>
    public ServerPublicKeySignatureAlgorithmsExtensionPayload()
      : base( true )
    {
    }

    public override string ExtensionName
    {
      get
      {
        return "server-sig-algs";
      }
    }

    protected override int DoGetCurrentSize()
    {
      // The name's size plus the name-list size, matching the layout DoWrite produces.
      int length = base.DoGetCurrentSize();
      length += SSHNameList.GetSize( this.PublicKeyAlgorithmsAccepted );

      return length;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      // With skipping enabled, the base reads nothing, so the stream must already sit at the
      // name-list.
      base.DoRead( stream, ref count );

      this.PublicKeyAlgorithmsAccepted = SSHNameList.Read( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      // The base writes the name first. The list must follow it, so this order is fixed.
      int length = base.DoWrite( stream );
      length += SSHNameList.Write( stream, this.PublicKeyAlgorithmsAccepted );

      return length;
    }

    /// <summary>
    /// Delegates to SSHNameList.Find against the list last read or assigned.
    /// </summary>
    public bool IsPublicKeyAlgorithmAccepted( string publicKeyAlgorithmName )
    {
      return SSHNameList.Find( publicKeyAlgorithmName, this.PublicKeyAlgorithmsAccepted );
    }

    public override string ToString()
    {
      return string.Format( "Extension name: \"{0}\". public-key-algorithms-accepted: {1}", this.ExtensionName, SSHNameList.ToString( this.PublicKeyAlgorithmsAccepted ) );
    }

    /// <summary>
    /// Public field. Reads overwrite it, and callers may set it before writing.
    /// </summary>
    public string[] PublicKeyAlgorithmsAccepted;
  }
}
