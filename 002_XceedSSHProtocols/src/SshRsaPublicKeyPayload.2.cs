using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshRsaPublicKeyPayload : SshPublicKeyPayload
  {
    public byte[] E;
    public byte[] N;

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
      int total = 0;

      total += SSHString.GetSize("ssh-rsa", Encoding.ASCII);

      // exponent
      total += SSHMPInt.GetSize(this.E);

      // modulus
      total += SSHMPInt.GetSize(this.N);

      return total;
    }

    protected override void DoRead(System.IO.Stream stream, ref int count)
    {
      string algorithmName = SSHString.Read(stream, Encoding.ASCII, ref count);
    
      this.PopulatePublicKeyData(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      int total = 0;

      total += SSHString.Write( "ssh-rsa", Encoding.ASCII, stream );

      // exponent
      total += SSHMPInt.Write(this.E, stream, false);

      // modulus
      total += SSHMPInt.Write(this.N, stream, false);

      return total;
    }

    public override void PopulatePublicKeyData(Stream stream, ref int count)
    {
      SSHMPInt.Read( stream, out E, false, ref count );
      SSHMPInt.Read( stream, out N, false, ref count );
    }
  }
}
