/*
 * Reads and writes an EdDSA public key blob as two length-prefixed strings: first the algorithm
 * name built from the constructor's algorithm, then the raw key bytes. DoRead rejects a blob whose
 * name differs by ordinal comparison, then PopulatePublicKeyData fills Key. The base class
 * byte-array overloads call PopulatePublicKeyData directly, so they expect the key string alone,
 * without the name.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEdDsaPublicKeyPayload : SshPublicKeyPayload
  {
    public SshEdDsaPublicKeyPayload( EdDSAAlgorithm edDSAAlgorithm )
    {
      if( edDSAAlgorithm == null )
        throw new ArgumentNullException( "edDSAAlgorithm" );

      m_edDSAAlgorithm = edDSAAlgorithm;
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
        // For an algorithm whose Name is ed25519 this yields ssh-ed25519, the exact text that
        // DoRead requires and DoWrite emits.
        return "ssh-" + m_edDSAAlgorithm.Name;
      }
    }

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( PublicKeyAlgorithmString, Encoding.ASCII );
      offset += SSHString.GetSize( this.Key );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );
      string expectedString = this.PublicKeyAlgorithmString;

      // The comparison is ordinal, so case counts: SSH-ED25519 fails against ssh-ed25519.
      if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The public key identifier should be {0} but it's {1}", expectedString, pkAlgorithmString );

      this.PopulatePublicKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream );
      offset += SSHString.Write( this.Key, stream );

      return offset;
    }

    public override void PopulatePublicKeyData( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.Key, ref count );
    }

    public byte[] Key = null;

    private EdDSAAlgorithm m_edDSAAlgorithm;
  }
}
