/*
 * Group Diffie-Hellman key exchange that uses SHA-1 as its hash and creates a new
 * SHA1CryptoServiceProvider on every CreateHashAlgorithm call.
 */
namespace Xceed.SSH.Protocols
{
  using System.Diagnostics;
  using System.Security.Cryptography;
  using Xceed.SSH.Core;

  [DebuggerStepThrough()]
  public class DiffieHellmanGroupSHA1KeyExchange : DiffieHellmanGroupKeyExchange
  {
    // Constructors / Finalizer
    public DiffieHellmanGroupSHA1KeyExchange()
    {
    }

    // Public instance methods 
    public override HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA1CryptoServiceProvider();
    }
  }
}
