/*
 * Holds an ECDSA private value as one byte array, sized, read and written as a single
 * multiple-precision integer, and zeroed when disposed or finalized. The curve given to the
 * constructor only shapes PublicKeyAlgorithmString. DoRead and the base class byte-array overloads
 * all fill the array through PopulatePrivateKeyData.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaPrivateKeyPayload : SshPrivateKeyPayload
  {
    public SshEcDsaPrivateKeyPayload( EllipticCurve ellipticCurve )
    {
      if( ellipticCurve == null )
        throw new ArgumentNullException( "ellipticCurve" );

      m_ellipticCurve = ellipticCurve;
    }

    ~SshEcDsaPrivateKeyPayload()
    {
      this.Dispose( false );
    }

    public override void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Dispose and the finalizer share this wipe. A repeat call finds the array null and does
    /// nothing.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.EcDsaPrivateKey != null )
      {
        Array.Clear( this.EcDsaPrivateKey, 0, this.EcDsaPrivateKey.Length );
      }

      this.EcDsaPrivateKey = null;
    }

    public EllipticCurve EllipticCurve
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
        // A curve named nistp256 yields ecdsa-sha2-nistp256.
        return "ecdsa-sha2-" + m_ellipticCurve.Name;
      }
    }

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHMPInt.GetSize( this.EcDsaPrivateKey );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PopulatePrivateKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHMPInt.Write( this.EcDsaPrivateKey, stream );

      return offset;
    }

    public override void PopulatePrivateKeyData( Stream stream, ref int count )
    {
      SSHMPInt.Read( stream, out this.EcDsaPrivateKey, false, ref count );
    }

    private EllipticCurve m_ellipticCurve;

    public byte[] EcDsaPrivateKey = null;
  }
}
