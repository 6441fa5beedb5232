/*
 * Base for signature payloads. Subclasses read from a stream and expose the signature bytes, and
 * the byte-array overloads route a slice through that stream reader.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public abstract class SshSignaturePayload : SshPublicKeyAlgorithmPayload
  {
    public abstract void PopulateSignature( Stream stream, ref int count );
    public abstract Byte[] Signature
    {
      get;
    }

    public virtual void PopulateSignature( byte[] signature )
    {
      this.PopulateSignature( signature, 0, signature.Length );
    }

    public virtual void PopulateSignature( Byte[] signature, int offset, int count )
    {
      using( MemoryStream signatureStream = new MemoryStream( signature, offset, count, false ) )
      {
        // Reset so that the count the subclass reader reports starts at zero, independent of the
        // slice length.
        count = 0;
        this.PopulateSignature( signatureStream, ref count );
      }
    }
  }
}
