/*
 * Holds an EdDSA private key as one byte array, sized, read and written as a single
 * multiple-precision integer, and zeroed when disposed or finalized. The algorithm given to the
 * constructor only supplies the name in PublicKeyAlgorithmString. DoRead and the base class
 * byte-array overloads all fill Key through PopulatePrivateKeyData.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEdDsaPrivateKeyPayload : SshPrivateKeyPayload
  {
    public SshEdDsaPrivateKeyPayload( EdDSAAlgorithm edDSAAlgorithm )
    {
      if( edDSAAlgorithm == null )
        throw new ArgumentNullException( "edDSAAlgorithm" );

      m_edDSAAlgorithm = edDSAAlgorithm;
    }

    ~SshEdDsaPrivateKeyPayload()
    {
      Dispose( false );
    }

    public override void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Dispose and the finalizer both do this same wipe. A repeat call finds Key null and does
    /// nothing.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.Key != null )
      {
        Array.Clear( this.Key, 0, this.Key.Length );
      }

      this.Key = null;
    }

    public EdDSAAlgorithm EdDSAAlgorithm
    {
      get
      {
        return m_edDSAAlgorithm;
      }
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ssh-" + m_edDSAAlgorithm.Name;
      }
    }

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHMPInt.GetSize( this.Key );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PopulatePrivateKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHMPInt.Write( this.Key, stream, false );

      return offset;
    }

    public override void PopulatePrivateKeyData( Stream stream, ref int count )
    {
      SSHMPInt.Read( stream, out this.Key, false, ref count );
    }

    private EdDSAAlgorithm m_edDSAAlgorithm;

    public byte[] Key = null;
  }
}
