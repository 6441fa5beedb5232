/*
 * Bundles an algorithm name string with the public and private key payloads used for public key
 * authentication.
 */
namespace Xceed.SSH.Protocols
{
  public interface ISSHPublicKeyAuthenticationData
  {
    string PublicKeyAlgorithmString { get; }

    SshPublicKeyPayload PublicKeyPayload { get; }
    SshPrivateKeyPayload PrivateKeyPayload { get; }
  }
}
