/*
 * Reads and writes a DSS public key blob: the ssh-dss name string, then P, Q, G and Y as
 * multiple-precision integers in that order. DoRead checks the name by ordinal comparison and
 * hands the rest to PopulatePublicKeyData. The base class byte-array overloads also call
 * PopulatePublicKeyData, so they expect the four integers without the name. Sizing and writing use
 * the literal name rather than PublicKeyAlgorithmString, so all three places must change together.
 */
using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshDssPublicKeyPayload : SshPublicKeyPayload
  {
    public SshDssPublicKeyPayload()
    {
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return @"ssh-dss";
      }
    }

    #region SSHPayload OverrideS

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( @"ssh-dss", Encoding.ASCII );
      offset += SSHMPInt.GetSize( P );
      offset += SSHMPInt.GetSize( Q );
      offset += SSHMPInt.GetSize( G );
      offset += SSHMPInt.GetSize( Y );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );
      string expectedString = this.PublicKeyAlgorithmString;

      if( StringComparer.Ordinal.Compare( pkAlgorithmString, expectedString ) != 0 )
        throw new SSHPublicKeyAlgorithmException( "The signature identifier should be {0} but it's {1}", expectedString, pkAlgorithmString );

      this.PopulatePublicKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( @"ssh-dss", Encoding.ASCII, stream );
      offset += SSHMPInt.Write( this.P, stream, false );
      offset += SSHMPInt.Write( this.Q, stream, false );
      offset += SSHMPInt.Write( this.G, stream, false );
      offset += SSHMPInt.Write( this.Y, stream, false );

      return offset;
    }

    #endregion SSHPayload OverrideS

    #region SSHPublicKeyPayload OverrideS
    /// <summary>
    /// The read order must match DoWrite and DoGetCurrentSize. All four values share one format, so
    /// swapping any two reads would load the wrong value without raising an error.
    /// </summary>
    public override void PopulatePublicKeyData( Stream stream, ref int count )
    {
      SSHMPInt.Read( stream, out this.P, false, ref count );
      SSHMPInt.Read( stream, out this.Q, false, ref count );
      SSHMPInt.Read( stream, out this.G, false, ref count );
      SSHMPInt.Read( stream, out this.Y, false, ref count );
    }
    #endregion SSHPublicKeyPayload OverrideS

    public byte[] P = null;
    public byte[] Q = null;
    public byte[] G = null;
    public byte[] Y = null;
  }
}
