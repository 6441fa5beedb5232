/*
 * HMAC-SHA2-512 unchanged, marked encrypt-then-MAC and given the OpenSSH extension name.
 */
namespace Xceed.SSH.Protocols
{
  public class HMacSha2512EtmDataIntegrityAlgorithm : HMacSha2512DataIntegrityAlgorithm, IEncryptThenMACAlgorithm
  {
    public override string ToString()
    {
      return "hmac-sha2-512-etm@openssh.com";
    }
  }
}
