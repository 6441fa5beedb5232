/*
 * HMAC-SHA1 unchanged, marked encrypt-then-MAC and given the OpenSSH extension name.
 */
namespace Xceed.SSH.Protocols
{
  public class HMacSha1EtmDataIntegrityAlgorithm : HMacSha1DataIntegrityAlgorithm, IEncryptThenMACAlgorithm
  {
    public override string ToString()
    {
      return "hmac-sha1-etm@openssh.com";
    }
  }
}
