using System;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public abstract class SshPrivateKeyPayload : SshPublicKeyAlgorithmPayload, IDisposable
  {
    public virtual void PopulatePrivateKeyData( byte[] privateKeyData )
    {
      this.PopulatePrivateKeyData( privateKeyData, 0, privateKeyData.Length );
    }

    public virtual void PopulatePrivateKeyData( byte[] privateKeyData, int offset, int count )
    {
      using( MemoryStream privateKeyDataStream
        = new MemoryStream( privateKeyData, offset, count, false ) )
      {
        count = 0;
        this.PopulatePrivateKeyData( privateKeyDataStream, ref count );
      }
    }

    public abstract void Dispose();

    public abstract void PopulatePrivateKeyData( Stream stream, ref int count );
  }
}
