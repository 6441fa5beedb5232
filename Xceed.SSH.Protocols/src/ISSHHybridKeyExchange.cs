using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  // The per-exchange secret state an exchange keeps between GenerateKeyPair and ComputeSharedSecret.
  public interface ISSHKeyExchangeData
  {
  }

  // A classical exchange split into its two halves, so the halves can run inside another exchange.
  public interface ISSHHybridKeyExchange
  {
    void GenerateKeyPair( RandomNumberGenerator random, out byte[] publicKey, out ISSHKeyExchangeData keyExchangeData );

    void ComputeSharedSecret( byte[] publicKey, byte[] reply, int replyOffset, int replyLength, ISSHKeyExchangeData keyExchangeData, out byte[] sharedSecret );
  }
}
