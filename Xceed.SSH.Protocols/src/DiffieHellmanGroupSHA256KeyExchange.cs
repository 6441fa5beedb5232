/*
 * Fixed-group Diffie-Hellman exchange whose exchange hash is computed with SHA-256.
 */
using System.Security.Cryptography;
namespace Xceed.SSH.Protocols {
    public class DiffieHellmanGroupSHA256KeyExchange : DiffieHellmanGroupKeyExchange {
        public DiffieHellmanGroupSHA256KeyExchange(){}
        public override HashAlgorithm CreateHashAlgorithm(){return new SHA256CryptoServiceProvider();}
    }
}
