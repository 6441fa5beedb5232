using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshDssSignaturePayload : SshSignaturePayload
  {
    public const int ExpectedSignatureBlobSize = 40;
    public byte[] SignatureInternal;
    protected int PayloadLengthInternal;

    public SshDssSignaturePayload()
    {
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
        return "ssh-dss";
      }
    }

    public override byte[] Signature
    {
      get
      {
        return this.SignatureInternal;
      }
    }

    public int Length
    {
      get
      {
        return this.PayloadLengthInternal;
      }
      set
      {
        this.PayloadLengthInternal = value;
      }
    }

    protected override int DoGetCurrentSize()
    {
      int total = 0;

      total += SSHString.GetSize("ssh-dss", Encoding.ASCII);
      total += SSHString.GetSize(this.SignatureInternal);

      return total;
    }

    protected override void DoRead(Stream stream, ref int count)
    {
      if (this.PayloadLengthInternal == 0)
      {
        if (stream.CanSeek)
        {
          // This needs to happen to deal with the Commercial SSH (2.0.13) bug
          // where they do not prefix the signature with the string "ssh-dss".
          this.PayloadLengthInternal = (int) stream.Length;
        }
        else
        {
          throw new SSHKeyExchangeException("SshDssSignaturePayload.Length has to be set in order to check for the Commercial SSH (2.0.13) bug.");
        }
      }

      // This needs to happen to deal with the Commercial SSH (2.0.13) bug
      // where they do not prefix the signature with the string "ssh-dss".
      if (this.PayloadLengthInternal > SshDssSignaturePayload.ExpectedSignatureBlobSize)
      {
        string signatureAlgorithm = SSHString.Read(stream, Encoding.ASCII, ref count);

        if (String.CompareOrdinal(signatureAlgorithm, "ssh-dss") != 0)
        {
          throw new SSHKeyExchangeException(@"SshDssSignaturePayload extected to find the string {0} but {1} was read.", "ssh-dss", signatureAlgorithm);
        }
      }

      this.PopulateSignature(stream, ref count);

      this.PayloadLengthInternal = 0;
    }

    protected override int DoWrite(Stream stream)
    {
      int total = 0;

      total += SSHString.Write("ssh-dss", Encoding.ASCII, stream);
      total += SSHString.Write(this.SignatureInternal, stream);

      return total;
    }

    public override void PopulateSignature(byte[] signature)
    {
      this.SignatureInternal = signature;
    }

    public override void PopulateSignature(Stream stream, ref int count)
    {
      SSHString.Read(stream, out this.SignatureInternal, ref count);
    }
  }
}
