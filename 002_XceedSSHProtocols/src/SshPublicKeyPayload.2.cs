using System.IO;

namespace Xceed.SSH.Protocols
{
  public abstract class SshPublicKeyPayload : SshPublicKeyAlgorithmPayload
  {
    public virtual void PopulatePublicKeyData(byte[] publicKeyData)
    {
      this.PopulatePublicKeyData( publicKeyData, 0, publicKeyData.Length );
    }

    public virtual void PopulatePublicKeyData( byte[] publicKeyData, int offset, int count )
    {
      using( MemoryStream publicKeyDataStream
        = new MemoryStream( publicKeyData, offset, count, false ) )
      {
        count = 0;
        this.PopulatePublicKeyData( publicKeyDataStream, ref count );
      }
    }

    public abstract void PopulatePublicKeyData( Stream stream, ref int count );
  }
}
