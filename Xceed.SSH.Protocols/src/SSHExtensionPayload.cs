/*
 * Base class for one SSH extension entry. It serializes the extension name as an ASCII SSH string,
 * and subclasses append their value after calling the base. Reading can skip the name when it was
 * already consumed, but size and writing always include it, so both reflect the full written form.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public abstract class SSHExtensionPayload : SSHPayload
  {
    /// <summary>
    /// The default constructor skips the name read, like every subclass shown, which pass true
    /// explicitly.
    /// </summary>
    public SSHExtensionPayload()
      : this( true )
    {
    }

    public SSHExtensionPayload( bool skipExtensionNameRead )
    {
      this.SkipExtensionNameRead = skipExtensionNameRead;
    }

    public abstract string ExtensionName
    {
      get;
    }

    /// <summary>
    /// Counts the name even when SkipExtensionNameRead is set, because the value describes what
    /// DoWrite emits.
    /// </summary>
    protected override int DoGetCurrentSize()
    {
      return 0 + SSHString.GetSize( this.ExtensionName, System.Text.Encoding.ASCII );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      if( !this.SkipExtensionNameRead )
      {
        // Reads the name only when the caller has not already consumed it from the stream, and
        // advances count.
        string extensionName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );

        string expectedExtensionName = this.ExtensionName;
        // Ordinal check. A payload that reads a different name throws SSHException naming its own
        // type, the name read and the name expected.
        if( StringComparer.Ordinal.Compare( extensionName, expectedExtensionName ) != 0 )
          throw new SSHException( "{0} read an incorrect extension name '{1}'. It should be '{2}'", this.GetType().Name, extensionName, expectedExtensionName );
      }
    }

    protected override int DoWrite( Stream stream )
    {
      int length = 0;
      length += SSHString.Write( this.ExtensionName, System.Text.Encoding.ASCII, stream );
      return length;
    }

    /// <summary>
    /// Public and mutable. Changing it after construction changes how the next DoRead treats the
    /// stream.
    /// </summary>
    public bool SkipExtensionNameRead;
  }
}
