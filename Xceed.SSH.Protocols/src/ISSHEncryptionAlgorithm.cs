/*
 * Describes an SSH cipher as a .NET SymmetricAlgorithm with its block and IV sizes, plus a
 * settable CurrentTransform through which callers can replace the active crypto transform.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHEncryptionAlgorithm : ISSHAlgorithm, IDisposable
  {
    int CipherBlockSize { get; }
    int IVSize { get; }

    SymmetricAlgorithm EncryptionAlgorithm { get; }
    ICryptoTransform CurrentTransform { get; set; }
  }
}
