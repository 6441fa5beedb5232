/*
 * HMAC-SHA2-256 unchanged, marked encrypt-then-MAC and given the OpenSSH extension name.
 */
namespace Xceed.SSH.Protocols
{
  public class HMacSha2256EtmDataIntegrityAlgorithm : HMacSha2256DataIntegrityAlgorithm, IEncryptThenMACAlgorithm
  {
    public override string ToString()
    {
      return "hmac-sha2-256-etm@openssh.com";
    }
  }
}
