/*
 * Describes a public key algorithm as a factory: it turns SSH key payloads into .NET asymmetric
 * keys, builds signature formatters and verifiers for such keys, and creates payload objects and a
 * hash algorithm for its format.
 */
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHPublicKeyAlgorithm : ISSHAlgorithm
  {
    /// <summary>
    /// Redeclaring ToString makes the text form part of this contract.
    /// </summary>
    string ToString();
    HashAlgorithm CreateHashAlgorithm();

    AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload );
    /// <summary>
    /// Unlike CreatePublicKey, building a private key takes both the public and the private
    /// payload.
    /// </summary>
    AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload );

    AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key );
    AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key );

    SshPublicKeyPayload CreatePublicKeyPayload();
    SshPrivateKeyPayload CreatePrivateKeyPayload();
    SshSignaturePayload CreateSignaturePayload();
  }
}
