/*
 * Shares a cryptographic RandomNumberGenerator and a byte array exposed as EmptyBuffer.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Core
{
  public interface ISSHUtilityManager
  {
    RandomNumberGenerator RandomNumberGenerator { get; }
    byte[] EmptyBuffer { get; }
  }
}
