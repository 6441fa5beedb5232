/*
 * Reads and writes an EdDSA signature as the algorithm name string followed by the signature bytes
 * as a second string. Those bytes are kept in SignatureBlob, which Signature returns as is. DoRead
 * checks the name against the one derived from the constructor's algorithm before reading the
 * blob. The byte-array PopulateSignature overload stores the given array directly, while the
 * stream overload and the base class offset overload read a length-prefixed string.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshEdDsaSignaturePayload : SshSignaturePayload
  {
    public SshEdDsaSignaturePayload( EdDSAAlgorithm edDSAAlgorithm )
    {
      if( edDSAAlgorithm == null )
        throw new ArgumentNullException( "edDSAAlgorithm" );

      m_edDSAAlgorithm = edDSAAlgorithm;
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ssh-" + m_edDSAAlgorithm.Name;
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
    /// Gives the size of SignatureBlob as a length-prefixed string, the same figure
    /// DoGetCurrentSize adds after the name.
    /// </summary>
    public int ComputeBlobSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( this.SignatureBlob );

      return offset;
    }

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( PublicKeyAlgorithmString, Encoding.ASCII );
      offset += SSHString.GetSize( this.SignatureBlob );

      return offset;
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
      int offset = 0;

      offset += SSHString.Write( this.PublicKeyAlgorithmString, Encoding.ASCII, stream );
      offset += SSHString.Write( this.SignatureBlob, stream );

      return offset;
    }

    public override void PopulateSignature( byte[] signature )
    {
      // Keeps a reference to the caller's array rather than parsing it, so later changes to that
      // array show through Signature and are written by DoWrite.
      this.SignatureBlob = signature;
    }

    public override void PopulateSignature( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.SignatureBlob, ref count );
    }

    private EdDSAAlgorithm m_edDSAAlgorithm;

    public byte[] SignatureBlob = null;
  }
}
