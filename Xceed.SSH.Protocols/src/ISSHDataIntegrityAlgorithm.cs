/*
 * Describes an SSH data integrity algorithm as a .NET KeyedHashAlgorithm together with its key
 * length and digest length; implementers are also disposable.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public interface ISSHDataIntegrityAlgorithm : ISSHAlgorithm, IDisposable
  {
    int KeyLength { get; }
    int DigestLength { get; }

    KeyedHashAlgorithm DataIntegrityAlgorithm { get; }
  }
}
