/*
 * Reads and writes an ECDSA signature: the algorithm name string, then a blob holding the integers
 * r and s. A blob set through SignatureBlob or PopulateSignature is written as is; when it is
 * null, sizing and writing build the blob from r and s instead. Reading only stores the blob.
 * DecodeBlob splits a blob back into r and s without touching any payload instance.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaSignaturePayload : SshSignaturePayload
  {
    public SshEcDsaSignaturePayload( EllipticCurve ellipticCurve )
    {
      if( ellipticCurve == null )
        throw new ArgumentNullException( "ellipticCurve" );

      m_ellipticCurve = ellipticCurve;
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ecdsa-sha2-" + m_ellipticCurve.Name;
      }
    }

    public override byte[] Signature
    {
      get
      {
        return this.SignatureBlob;
      }
    }

    /// <summary>
    /// Sums each integer's size plus 4. DoWrite passes this total as the declared blob length, so r
    /// and s must be set and stay unchanged between sizing and writing.
    /// </summary>
    public int ComputeBlobSize()
    {
      int offset = 0;

      offset += SSHMPInt.GetSize( this.r ) + 4;
      offset += SSHMPInt.GetSize( this.s ) + 4;

      return offset;
    }

    protected override int DoGetCurrentSize()
    {
      uint offset = 0;

      offset += (uint)SSHString.GetSize( PublicKeyAlgorithmString, Encoding.ASCII );

      // A stored blob takes precedence over r and s, so SignatureBlob must be cleared for newly
      // set r and s values to be sized and written.
      if( this.SignatureBlob == null )
        offset += (uint)this.ComputeBlobSize();
      else
        offset += (uint)SSHString.GetSize( this.SignatureBlob );

      return (int)offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );
      string expectedString = this.PublicKeyAlgorithmString;

      if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The signature identifier should be {0} but it's {1}", expectedString, pkAlgorithmString );

      this.PopulateSignature( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      uint offset = 0;

      offset += (uint)SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream );

      if( this.SignatureBlob == null )
      {
        // This method adds the figure that SSHString.Write leaves in count to its total, not the
        // return values of the two integer writes.
        int count = 0;
        using( Stream blobStream = SSHString.Write( this.ComputeBlobSize(), stream, ref count ) )
        {
          SSHMPInt.Write( this.r, blobStream, false );
          SSHMPInt.Write( this.s, blobStream, false );
        }
        offset += (uint)count;
      }
      else
        offset += (uint)SSHString.Write( this.SignatureBlob, stream );

      return (int)offset;
    }

    public override void PopulateSignature( byte[] signature )
    {
      this.SignatureBlob = signature;
    }

    public override void PopulateSignature( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.SignatureBlob, ref count );
    }

    public static void DecodeBlob( byte[] signatureBlob, out byte[] r, out byte[] s )
    {
      int count = 0;
      SshEcDsaSignaturePayload.DecodeBlob( signatureBlob, out r, out s, ref count );
    }
    
    public static void DecodeBlob( byte[] signatureBlob, out byte[] r, out byte[] s, ref int count )
    {
      // Reads r and then s from a read-only stream over the blob, passing the same count to both
      // reads.
      using( MemoryStream blobStream = new MemoryStream( signatureBlob, false ) )
      {
        SSHMPInt.Read( blobStream, out r, false, ref count );
        SSHMPInt.Read( blobStream, out s, false, ref count );
      }
    }

    private EllipticCurve m_ellipticCurve;

    public byte[] SignatureBlob = null;
    public byte[] r = null;
    public byte[] s = null;
  }
}
