/*
 * Base for public key payloads. The byte-array overloads read a slice through the subclass's
 * stream reader.
 */
using System.IO;

namespace Xceed.SSH.Protocols
{
  public abstract class SshPublicKeyPayload : SshPublicKeyAlgorithmPayload
  {
    public abstract void PopulatePublicKeyData( Stream stream, ref int count );

    public virtual void PopulatePublicKeyData( byte[] publicKeyData )
    {
      this.PopulatePublicKeyData( publicKeyData, 0, publicKeyData.Length );
    }

    public virtual void PopulatePublicKeyData( byte[] publicKeyData, int offset, int count )
    {
      using( MemoryStream publicKeyStream = new MemoryStream( publicKeyData, offset, count, false ) )
      {
        // The count argument has already sized the stream, so it is reused from zero as the read
        // counter.
        count = 0;
        this.PopulatePublicKeyData( publicKeyStream, ref count );
      }
    }
  }
}
