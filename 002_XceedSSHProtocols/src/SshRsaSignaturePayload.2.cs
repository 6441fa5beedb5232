using System;
using System.IO;
using System.Text;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SshRsaSignaturePayload : SshSignaturePayload
  {
    public const int ExpectedSignatureBlobSize = 40;
    public byte[] SignatureInternal;
    private ISSHPublicKeyAlgorithm m_publicKeyAlgorithm;

    public SshRsaSignaturePayload(ISSHPublicKeyAlgorithm publicKeyAlgorithm)
    {
      if (publicKeyAlgorithm == null)
      {
        throw new ArgumentNullException("publicKeyAlgorithm");
      }

      m_publicKeyAlgorithm = publicKeyAlgorithm;
    }

    public override string PublicKeyAlgorithmString
    {
      get
      {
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

    protected override int DoGetCurrentSize()
    {
      int total = 0;

      total += SSHString.GetSize(m_publicKeyAlgorithm.ToString(), Encoding.ASCII);
      total += SSHString.GetSize(this.SignatureInternal);

      return total;
    }

    protected override void DoRead(System.IO.Stream stream, ref int count)
    {
      string algorithm = m_publicKeyAlgorithm.ToString();

      string signatureAlgorithm = SSHString.Read(stream, Encoding.ASCII, ref count);

      if (String.CompareOrdinal(signatureAlgorithm, algorithm) != 0)
      {
        throw new SSHKeyExchangeException(@"SshRsaSignaturePayload extected to find the string {0} but {1} was read.", algorithm, signatureAlgorithm);
      }

      this.PopulateSignature(stream, ref count);
    }

    protected override int DoWrite(Stream stream)
    {
      int total = 0;

      total += SSHString.Write(m_publicKeyAlgorithm.ToString(), Encoding.ASCII, stream);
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
