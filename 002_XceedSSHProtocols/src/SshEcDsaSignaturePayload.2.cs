using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaSignaturePayload : SshSignaturePayload
  {
    private EllipticCurve m_ellipticCurve;
    public byte[] SignatureBlob;
    public byte[] r;
    public byte[] s;

    public SshEcDsaSignaturePayload(EllipticCurve ellipticCurve)
    {
      if( ellipticCurve == null )
        throw new System.ArgumentNullException( "ellipticCurve" );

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

    public int ComputeBlobSize()
    {
      return 0
        + ( SSHMPInt.GetSize( this.r ) + 4 )
        + ( SSHMPInt.GetSize( this.s ) + 4 );
    }

    protected override int DoGetCurrentSize()
    {
      uint size = 0;
      size += (uint)SSHString.GetSize( this.PublicKeyAlgorithmString, Encoding.ASCII );

      if( SignatureBlob == null )
      {
        size += (uint)ComputeBlobSize();
      }
      else
      {
        size += (uint)SSHString.GetSize( this.SignatureBlob );
      }

      return (int)size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string signatureIdentifier = SSHString.Read( stream, Encoding.ASCII, ref count );

      string expectedSignatureIdentifier = this.PublicKeyAlgorithmString;
      if( string.CompareOrdinal( signatureIdentifier, expectedSignatureIdentifier ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The signature identifier should be {0} but it's {1}", expectedSignatureIdentifier, signatureIdentifier );

      this.PopulateSignature( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      uint size = 0;

      size += (uint)SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream );

      if( SignatureBlob == null )
      {
        int keyEncodedLength = 0;
        using( Stream ssh2KeyStream = SSHString.Write( this.ComputeBlobSize(), stream, ref keyEncodedLength ) )
        {
          SSHMPInt.Write( r, ssh2KeyStream, false );
          SSHMPInt.Write( s, ssh2KeyStream, false );
        }
        size += (uint)keyEncodedLength;
      }
      else
      {
        size += (uint)SSHString.Write( this.SignatureBlob, stream );
      }

      return (int)size;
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
      DecodeBlob( signatureBlob, out r, out s, ref count );
    }

    public static void DecodeBlob( byte[] signatureBlob, out byte[] r, out byte[] s, ref int count )
    {
      using( MemoryStream blobStream = new MemoryStream( signatureBlob, false ) )
      {
        SSHMPInt.Read( blobStream, out r, false, ref count );
        SSHMPInt.Read( blobStream, out s, false, ref count );
      }
    }
  }
}
