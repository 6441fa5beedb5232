/*
 * Reads and writes an RSA signature: an algorithm name string, then the signature bytes as a
 * length-prefixed string kept in SignatureInternal. The name is whatever the constructor's public
 * key algorithm returns from ToString, so sizing, writing and the ordinal check in DoRead all
 * follow that object. The byte-array PopulateSignature overload stores the caller's array
 * directly, while the stream overload reads a length-prefixed string.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshRsaSignaturePayload : SshSignaturePayload
  {
    public const int ExpectedSignatureBlobSize = 40;

    public SshRsaSignaturePayload( ISSHPublicKeyAlgorithm publicKeyAlgorithm )
    {
      if( publicKeyAlgorithm == null )
        throw new ArgumentNullException( "publicKeyAlgorithm" );

      m_publicKeyAlgorithm = publicKeyAlgorithm;
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        // Calls ToString on each access, so the name the payload writes and accepts always
        // reflects the algorithm object's current text.
        return m_publicKeyAlgorithm.ToString();
      }
    }

    public override byte[] Signature
    {
      get
      {
        return this.SignatureInternal;
      }
    }

    #region SSHPayload overrides

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( m_publicKeyAlgorithm.ToString(), Encoding.ASCII );
      offset += SSHString.GetSize( this.SignatureInternal );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      // The expected name is taken before reading. A mismatch throws a key exchange exception, not
      // a public key algorithm exception.
      string expectedString = m_publicKeyAlgorithm.ToString();
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );      

      if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
        throw new SSHKeyExchangeException( "SshRsaSignaturePayload extected to find the string {0} but {1} was read.", expectedString, pkAlgorithmString );

      // Read the actual signature
      this.PopulateSignature( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( m_publicKeyAlgorithm.ToString(), Encoding.ASCII, stream );
      offset += SSHString.Write( this.SignatureInternal, stream );

      return offset;
    }

    #endregion SSHPayload overrides

    public override void PopulateSignature( byte[] signature )
    {
      this.SignatureInternal = signature;
    }

    public override void PopulateSignature( Stream stream, ref int count )
    {
      SSHString.Read( stream, out this.SignatureInternal, ref count );
    }

    public byte[] SignatureInternal = null;

    private ISSHPublicKeyAlgorithm m_publicKeyAlgorithm;
  }
}
