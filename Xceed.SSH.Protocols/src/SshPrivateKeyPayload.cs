/*
 * Base for private key payloads. Subclasses supply Dispose and a stream reader, and the byte-array
 * overloads wrap the data in a read-only stream for that reader.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public abstract class SshPrivateKeyPayload : SshPublicKeyAlgorithmPayload, IDisposable
  {
    public abstract void Dispose();

    public abstract void PopulatePrivateKeyData( Stream stream, ref int count );

    public virtual void PopulatePrivateKeyData( byte[] privateKeyData )
    {
      this.PopulatePrivateKeyData( privateKeyData, 0, privateKeyData.Length );
    }

    public virtual void PopulatePrivateKeyData( byte[] privateKeyData, int offset, int count )
    {
      using( MemoryStream privateKeyStream = new MemoryStream( privateKeyData, offset, count, false ) )
      {
        // The caller's count only sizes the slice; it is then reset and reused as the read
        // counter.
        count = 0;
        this.PopulatePrivateKeyData( privateKeyStream, ref count );
      }
    }
  }
}
