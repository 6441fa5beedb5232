/*
 * Reads and writes a DSS signature, normally as the ssh-dss name string followed by the signature
 * as a length-prefixed string. Reading depends on the total payload length held in Length. When
 * that length is at most ExpectedSignatureBlobSize, the name is neither read nor checked, so a
 * payload made of the signature string alone is still accepted. Callers on a non-seekable stream
 * must set Length before each read, because DoRead clears it afterwards.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshDssSignaturePayload : SshSignaturePayload
  {
    public const int ExpectedSignatureBlobSize = 40;

    #region Constructors

    public SshDssSignaturePayload()
    {
    }

    #endregion Constructors

    #region SSHSignaturePayload Implementation

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return @"ssh-dss";
      }
    }

    public override Byte[] Signature
    {
      get
      {
        return SignatureInternal;
      }
    }

    #endregion SSHSignaturePayload Implementation

    /// <summary>
    /// Total payload length that DoRead uses to decide whether the name string is present; zero
    /// means unset.
    /// </summary>
    public int Length
    {
      get
      {
        return PayloadLengthInternal;
      }

      set
      {
        PayloadLengthInternal = value;
      }
    }

    #region SSHPayload Overrides

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( @"ssh-dss", Encoding.ASCII );
      offset += SSHString.GetSize( this.SignatureInternal );

      return offset;
    }

    /// <summary>
    /// Example: with Length 55, the name is read and compared before the signature. With Length 40,
    /// the stream goes straight to PopulateSignature.
    /// </summary>
    protected override void DoRead( Stream stream, ref int count )
    {
      // When Length is unset, a seekable stream's full length stands in for it. That figure counts
      // from the start of the stream, not from its current position.
      if( PayloadLengthInternal == 0 )
      {
        if( stream.CanSeek )
          PayloadLengthInternal = (int)stream.Length;
        else
          throw new SSHKeyExchangeException( "SshDssSignaturePayload.Length has to be set in order to check for the Commercial SSH (2.0.13) bug." );
      }

      // Check if this is a regular 40 byte signature, or the Commercial SSH (2.0.13) bug,
      // where there is not length field before the 40 bytes signature.
      if( PayloadLengthInternal > ExpectedSignatureBlobSize )
      {
        // this is a regular signature, extract the dsa identifier, and check it.
        string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );
        string expectedString = @"ssh-dss";

        if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
          throw new SSHKeyExchangeException( "SshDssSignaturePayload extected to find the string {0} but {1} was read.", expectedString, pkAlgorithmString );
      }

      // Read the actual signature
      this.PopulateSignature( stream, ref count );

      // We read the length in order to work with the Commercial SSHD Bug, now it must
      // be reset, in case this payload get read again. Since it would read an invalid value.
      PayloadLengthInternal = 0;
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( @"ssh-dss", Encoding.ASCII, stream );
      offset += SSHString.Write( this.SignatureInternal, stream );

      return offset;
    }

    #endregion SSHPayload Overrides

    public override void PopulateSignature( Byte[] signature )
    {
      SignatureInternal = signature;
    }

    public override void PopulateSignature( System.IO.Stream stream, ref int count )
    {
      SSHString.Read( stream, out SignatureInternal, ref count );
    }

    #region Fields declaration

    public Byte[] SignatureInternal = null;

    /// <summary>
    /// Set through Length and reset to zero at the end of every DoRead that completes.
    /// </summary>
    protected int PayloadLengthInternal = 0;

    #endregion Fields declaration
  }
}
