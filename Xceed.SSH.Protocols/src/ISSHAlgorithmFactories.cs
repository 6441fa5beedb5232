using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  // The factories the transport layer asks for each negotiated algorithm by its SSH name.
  public interface ISSHKeyExchangeAlgorithmFactory : ISSHAlgorithmFactory<ISSHKeyExchangeAlgorithm>
  {
  }

  public interface ISSHPublicKeyAlgorithmFactory : ISSHAlgorithmFactory<ISSHPublicKeyAlgorithm>
  {
  }

  public interface ISSHEncryptionAlgorithmFactory : ISSHAlgorithmFactory<ISSHEncryptionAlgorithm>
  {
  }

  public interface ISSHDataIntegrityAlgorithmFactory : ISSHAlgorithmFactory<ISSHDataIntegrityAlgorithm>
  {
  }

  public interface ISSHCompressionAlgorithmFactory : ISSHAlgorithmFactory<ISSHCompressionAlgorithm>
  {
  }
}
