/*
 * Reads and writes an ECDSA public key blob: the algorithm name, the curve name, then the public
 * point Q. Both names come from the curve passed to the constructor, and reading rejects either
 * one if it differs by ordinal comparison. The stream overload of PopulatePublicKeyData, also used
 * by the base class byte-array overloads, expects the curve name and point without the algorithm
 * name. The integer-array overload builds Q from point coordinates instead of reading it.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaPublicKeyPayload : SshPublicKeyPayload
  {
    public SshEcDsaPublicKeyPayload( WeierstrassEllipticCurve ellipticCurve )
    {
      if( ellipticCurve == null )
        throw new ArgumentNullException( "ellipticCurve" );

      m_ellipticCurve = ellipticCurve;
    }

    public WeierstrassEllipticCurve EllipticCurve
    {
      get
      {
        return m_ellipticCurve;
      }
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        // For a curve named nistp256, the result is ecdsa-sha2-nistp256, and the blob's second
        // string must then be nistp256.
        return "ecdsa-sha2-" + m_ellipticCurve.Name;
      }
    }

    #region SSHPayload OverrideS

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( PublicKeyAlgorithmString, Encoding.ASCII );
      offset += SSHString.GetSize( m_ellipticCurve.Name, Encoding.ASCII );
      offset += SSHString.GetSize( this.Q );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );
      string expectedString = this.PublicKeyAlgorithmString;

      if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The public key identifier should be {0} but it's {1}", expectedString, pkAlgorithmString );

      this.PopulatePublicKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream );
      offset += SSHString.Write( m_ellipticCurve.Name, Encoding.ASCII, stream );
      offset += SSHMPInt.Write( this.Q, stream, false );

      return offset;
    }

    #endregion SSHPayload OverrideS

    #region SSHPublicKeyPayload OverrideS
    public override void PopulatePublicKeyData( Stream stream, ref int count )
    {
      string ecIdentifier = SSHString.Read( stream, Encoding.ASCII, ref count );
      if( StringComparer.Ordinal.Compare( ecIdentifier, m_ellipticCurve.Name ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The public key blob identifier should be {0} but it's {1}", m_ellipticCurve, ecIdentifier );

      // Q keeps the point bytes exactly as read, with no decoding or check against the curve.
      SSHString.Read( stream, out this.Q, ref count );
    }

    /// <summary>
    /// Encodes the point given by x and y in uncompressed octet form for this curve, replacing any
    /// earlier Q.
    /// </summary>
    public void PopulatePublicKeyData( int[] x, int[] y )
    {
      EllipticCurvePoint q = new EllipticCurvePoint( x, y );
      this.Q = EllipticCurvePoint.ToOctetStringUncompressed( q, m_ellipticCurve );
    }
    #endregion SSHPublicKeyPayload OverrideS

    public byte[] Q = null; // Public curve point

    private WeierstrassEllipticCurve m_ellipticCurve;
  }
}
