using System.IO;

namespace Xceed.SSH.Protocols
{
  public abstract class SshSignaturePayload : SshPublicKeyAlgorithmPayload
  {
    public virtual void PopulateSignature( byte[] signature )
    {
      this.PopulateSignature( signature, 0, signature.Length );
    }

    public virtual void PopulateSignature( byte[] signature, int offset, int count )
    {
      using( MemoryStream signatureDataStream
        = new MemoryStream( signature, offset, count, false ) )
      {
        count = 0;
        this.PopulateSignature( signatureDataStream, ref count );
      }
    }

    public abstract void PopulateSignature( Stream stream, ref int count );

    public abstract byte[] Signature
    {
      get;
    }
  }
}
