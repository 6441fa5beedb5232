using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaPublicKeyPayload : SshPublicKeyPayload
  {
    private WeierstrassEllipticCurve m_ellipticCurve;
    public byte[] Q;

    public SshEcDsaPublicKeyPayload( WeierstrassEllipticCurve ellipticCurve )
    {
      if( ellipticCurve == null )
        throw new System.ArgumentNullException( "ellipticCurve" );

      m_ellipticCurve = ellipticCurve;
    }

    public WeierstrassEllipticCurve EllipticCurve
    {
      get
      {
        return this.m_ellipticCurve;
      }
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ecdsa-sha2-" + this.m_ellipticCurve.Name;
      }
    }

    protected override int DoGetCurrentSize()
    {
      return 0 + SSHString.GetSize( this.PublicKeyAlgorithmString, Encoding.ASCII )
        + SSHString.GetSize( this.m_ellipticCurve.Name, Encoding.ASCII )
        + SSHString.GetSize( this.Q );
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string publicKeyIdentifier = SSHString.Read( stream, Encoding.ASCII, ref count );

      string expectedPublicKeyIdentifier = this.PublicKeyAlgorithmString;
      if( string.CompareOrdinal( publicKeyIdentifier, expectedPublicKeyIdentifier ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The public key identifier should be {0} but it's {1}", expectedPublicKeyIdentifier, publicKeyIdentifier );

      this.PopulatePublicKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      return 0 + SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream )
        + SSHString.Write( this.m_ellipticCurve.Name, Encoding.ASCII, stream )
        + SSHMPInt.Write( this.Q, stream, false );
    }

    public override void PopulatePublicKeyData( Stream stream, ref int count )
    {
      string publicKeyIdentifier = SSHString.Read( stream, Encoding.ASCII, ref count );

      if (string.CompareOrdinal(publicKeyIdentifier, m_ellipticCurve.Name) != 0)
        throw new SSHPublicKeyAlgorithmException("The public key blob identifier should be {0} but it's {1}", m_ellipticCurve, publicKeyIdentifier);


      SSHString.Read( stream, out this.Q, ref count );
    }

    public void PopulatePublicKeyData( int[] x, int[] y )
    {
      EllipticCurvePoint xy = new EllipticCurvePoint( x, y );
      this.Q = EllipticCurvePoint.ToOctetStringUncompressed( xy, this.m_ellipticCurve );
    }
  }
}
