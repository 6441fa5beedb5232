/*
 * Supplies a random number generator and a shared zero-length byte array through the
 * ISSHUtilityManager interface. Both are fixed at construction and are then only read through the
 * properties.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Core
{
  public class DefaultSSHUtilityManager : ISSHUtilityManager
  {
    #region Public Variables
    protected RandomNumberGenerator RandomNumberGeneratorInternal;
    protected byte[] EmptyBufferInternal;
    #endregion

    #region Public Constructors

    public DefaultSSHUtilityManager() : this(null)
    {
    }

    public DefaultSSHUtilityManager(RandomNumberGenerator randomNumberGenerator)
    {
      // A null generator falls back to a new RNGCryptoServiceProvider, so the
      // RandomNumberGenerator property never returns null.
      if (randomNumberGenerator == null)
      {
        randomNumberGenerator = new RNGCryptoServiceProvider();
      }

      RandomNumberGeneratorInternal = randomNumberGenerator;
      // One empty array is created per instance, and EmptyBuffer hands back that same array on
      // every call.
      EmptyBufferInternal = new byte[0];
    }

    #endregion

    #region Public Properties

    public RandomNumberGenerator RandomNumberGenerator
    {
      get
      {
        return RandomNumberGeneratorInternal;
      }
    }

    public byte[] EmptyBuffer
    {
      get
      {
        return EmptyBufferInternal;
      }
    }
    #endregion
  }
}
