/*
 * Holds RSA private key material: PrivateExponent, P, Q and InverseQModP, plus any trailing
 * Padding bytes. The four integers are sized, read and written as multiple-precision integers in
 * that order, followed by the raw padding. Disposal or finalization zeroes and drops only
 * PrivateExponent; the other fields keep their bytes.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPrivateKeyPayload : SshPrivateKeyPayload
  {
    #region Constructors/Destructor

    public SshRsaPrivateKeyPayload()
    {
      // Padding starts empty rather than null because sizing and writing use its Length directly.
      this.Padding = new byte[ 0 ];
    }

    ~SshRsaPrivateKeyPayload()
    {
      this.Dispose( false );
    }

    #endregion Constructors/Destructor

    #region Public Methods

    public override void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Dispose and the finalizer share this work. A repeat call finds the exponent null and does
    /// nothing.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.PrivateExponent != null )
      {
        Array.Clear( this.PrivateExponent, 0, this.PrivateExponent.Length );
      }

      this.PrivateExponent = null;
    }

    #endregion Public Methods

    #region SSHPrivateKeyPayload OverrideS

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return @"ssh-rsa";
      }
    }

    #endregion SSHPrivateKeyPayload OverrideS

    #region SSHPayload OverrideS

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHMPInt.GetSize( this.PrivateExponent );
      offset += SSHMPInt.GetSize( this.P );
      offset += SSHMPInt.GetSize( this.Q );
      offset += SSHMPInt.GetSize( this.InverseQModP );
      // Padding bytes add one for one, with no length prefix; for example, 3 trailing bytes add 3.
      offset += this.Padding.Length;

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PopulatePrivateKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHMPInt.Write( this.PrivateExponent, stream );
      offset += SSHMPInt.Write( this.P, stream );
      offset += SSHMPInt.Write( this.Q, stream );
      offset += SSHMPInt.Write( this.InverseQModP, stream );
      stream.Write( this.Padding, 0, this.Padding.Length );
      offset += this.Padding.Length;

      return offset;
    }

    #endregion SSHPayload OverrideS

    #region SSHPrivateKeyPayload OverrideS

    public override void PopulatePrivateKeyData( Stream stream, ref int count )
    {
      // The read order must match DoWrite and DoGetCurrentSize: PrivateExponent, P, Q, then
      // InverseQModP.
      SSHMPInt.Read( stream, out this.PrivateExponent, false, ref count );
      SSHMPInt.Read( stream, out this.P, false, ref count );
      SSHMPInt.Read( stream, out this.Q, false, ref count );
      SSHMPInt.Read( stream, out this.InverseQModP, false, ref count );
      // Everything left in the stream after the four integers becomes Padding, so this read
      // consumes the stream to its end. These bytes are not added to count.
      using( MemoryStream paddingStream = new MemoryStream() )
      {
        int currentByte = 0;
        while( ( currentByte = stream.ReadByte() ) >= 0 )
        {
          paddingStream.WriteByte( (byte)currentByte );
        }
        this.Padding = paddingStream.ToArray();
      }
    }

    #endregion SSHPrivateKeyPayload OverrideS

    #region Fields declaration

    public byte[] PrivateExponent = null;
    public byte[] P = null;
    public byte[] Q = null;
    public byte[] InverseQModP = null;
    public byte[] Padding;

    #endregion Fields declaration
  }
}
