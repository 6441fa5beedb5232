/*
 * Reads and writes an RSA public key blob: the ssh-rsa name string, then E and N as
 * multiple-precision integers in that order. DoRead reads past the name string before calling
 * PopulatePublicKeyData. The base class byte-array overloads call PopulatePublicKeyData directly,
 * so they expect E and N alone.
 */
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPublicKeyPayload : SshPublicKeyPayload
  {
    public SshRsaPublicKeyPayload()
    {
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ssh-rsa";
      }
    }

    protected override int DoGetCurrentSize()
    {
      int offset = 0;

      offset += SSHString.GetSize( "ssh-rsa", Encoding.ASCII );
      offset += SSHMPInt.GetSize( this.E );
      offset += SSHMPInt.GetSize( this.N );

      return offset;
    }

    protected override void DoRead( Stream stream, ref int count )
    {
      string pkAlgorithmString = SSHString.Read( stream, Encoding.ASCII, ref count );

      this.PopulatePublicKeyData( stream, ref count );
    }

    protected override int DoWrite( Stream stream )
    {
      int offset = 0;

      offset += SSHString.Write( "ssh-rsa", Encoding.ASCII, stream );
      offset += SSHMPInt.Write( this.E, stream, false );
      offset += SSHMPInt.Write( this.N, stream, false );

      return offset;
    }

    public override void PopulatePublicKeyData( Stream stream, ref int count )
    {
      // E is read before N, matching the order in DoWrite and DoGetCurrentSize.
      SSHMPInt.Read( stream, out this.E, false, ref count );
      SSHMPInt.Read( stream, out this.N, false, ref count );
    }

    public byte[] E = null;
    public byte[] N = null;

  }
}
