/*
 * Holds an extension whose name has no dedicated payload class. The name is fixed at construction,
 * and its value is kept as raw bytes so it can be read and written back unchanged.
 */
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class UnknownExtensionPayload : SSHExtensionPayload
  {
    /// <summary>
    /// Passes true, so reading begins at the value and the name supplied here is not re-read or
    /// checked.
    /// </summary>
    public UnknownExtensionPayload( string extensionName )
      : base( true )
    {
      this.m_extensionName = extensionName;
    }

    public override string ExtensionName
    {
      get
      {
        return this.m_extensionName;
      }
    }

    protected override int DoGetCurrentSize()
    {
      // Name bytes plus the raw value as an SSH string, matching DoWrite.
      return base.DoGetCurrentSize() + SSHString.GetSize( this.ExtensionValue );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      base.DoRead( stream, ref count );

      // Fills ExtensionValue directly through the out parameter, without interpreting the value.
      SSHString.Read( stream, out this.ExtensionValue, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return base.DoWrite( stream ) + SSHString.Write( this.ExtensionValue, stream );
    }

    public override string ToString()
    {
      // Leaves out ExtensionValue and reports only the name, marked unsupported.
      return string.Format( "Extension name: \"{0}\". Unsupported", this.ExtensionName );
    }

    private string m_extensionName;
    public byte[] ExtensionValue;
  }
}
