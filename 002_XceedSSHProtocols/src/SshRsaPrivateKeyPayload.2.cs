/*
 * Reads, writes and sizes the secret RSA numbers of an SSH private key. PopulatePrivateKeyData,
 * reached through DoRead, reads four multiple-precision integers in a fixed order and then keeps
 * every remaining stream byte as padding. DoWrite writes the same fields in the same order,
 * followed by the padding. DoGetCurrentSize adds up those same encoded sizes. Dispose wipes only
 * the private exponent.
 */
using System;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPrivateKeyPayload : SshPrivateKeyPayload
  {
    #region Fields

    public byte[] PrivateExponent;
    public byte[] P;
    public byte[] Q;
    public byte[] InverseQModP;

    /// <summary>
    /// The private key format lacks the "e" parameter used in RSA operations.
    /// Any bytes remaining in the stream after the key parameters are kept here as padding.
    /// </summary>
    public byte[] Padding;

    #endregion

    #region Constructors and Destructor

    public SshRsaPrivateKeyPayload()
      : base()
    {
      // Starting with an empty array keeps Padding.Length usable in DoGetCurrentSize and DoWrite
      // before any read has happened.
      Padding = new byte[ 0 ];
    }

    ~SshRsaPrivateKeyPayload()
    {
      this.Dispose( false );
    }

    #endregion

    #region IDisposable Methods

    public override void Dispose()
    {
      this.Dispose( true );
      System.GC.SuppressFinalize( this );
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Called from both Dispose and the finalizer. Clearing the array before dropping the reference
    /// zeroes the secret bytes in place. P, Q and InverseQModP are left untouched.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.PrivateExponent != null )
        Array.Clear( this.PrivateExponent, 0, PrivateExponent.Length );
      this.PrivateExponent = null;
    }

    #endregion

    #region Public Properties

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ssh-rsa";
      }
    }

    #endregion

    #region Protected Methods

    protected override int DoGetCurrentSize()
    {
      int size = 0;
      size += Xceed.SSH.Core.SSHMPInt.GetSize( this.PrivateExponent );
      size += Xceed.SSH.Core.SSHMPInt.GetSize( this.P );
      size += Xceed.SSH.Core.SSHMPInt.GetSize( this.Q );
      size += Xceed.SSH.Core.SSHMPInt.GetSize( this.InverseQModP );
      size += this.Padding.Length;
      return size;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      this.PopulatePrivateKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int byteCount = 0;
      byteCount = byteCount
        + Core.SSHMPInt.Write( this.PrivateExponent, stream )
        + Core.SSHMPInt.Write( this.P, stream )
        + Core.SSHMPInt.Write( this.Q, stream )
        + Core.SSHMPInt.Write( this.InverseQModP, stream );

      stream.Write( this.Padding, 0, this.Padding.Length );

      // Adds the padding length to the integer bytes, giving the same total that DoGetCurrentSize
      // reports for unchanged fields.
      return ( byteCount + this.Padding.Length );
    }

    public override void PopulatePrivateKeyData( Stream stream, ref int count )
    {
      // This read order must match the write order in DoWrite, or a written key will not read back
      // correctly.
      Xceed.SSH.Core.SSHMPInt.Read( stream, out this.PrivateExponent, false, ref count );
      Xceed.SSH.Core.SSHMPInt.Read( stream, out this.P, false, ref count );
      Xceed.SSH.Core.SSHMPInt.Read( stream, out this.Q, false, ref count );
      Xceed.SSH.Core.SSHMPInt.Read( stream, out this.InverseQModP, false, ref count );

      using( var paddingStream = new MemoryStream() )
      {
        int nextByte;

        // The loop ends only when ReadByte returns -1 at end of stream, and these bytes are not
        // added to count.
        while( ( nextByte = stream.ReadByte() ) >= 0 )
        {
          paddingStream.WriteByte( ( byte )nextByte );
        }

        this.Padding = paddingStream.ToArray();
      }
    }

    #endregion
  }
}
