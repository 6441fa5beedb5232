/*
 * Serves as a MAC that produces nothing. It accepts any key, ignores hashed data and always yields
 * a zero-length digest, and through the SSH interface it hands itself out as the
 * KeyedHashAlgorithm. Its name comes from the constructor and is "none" by default.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class NoDataIntegrityAlgorithm : KeyedHashAlgorithm, ISSHDataIntegrityAlgorithm
  {
    public NoDataIntegrityAlgorithm()
    : this( "none" )
    {
    }

    public NoDataIntegrityAlgorithm( string algorithmName )
    {
      m_algorithmName = algorithmName;
    }

    #region IDisposable Members
    void IDisposable.Dispose()
    {
      // Do nothing
    }
    #endregion

    #region ISSHDataIntegrityAlgorithm Members
    public int KeyLength
    {
      get
      {
        // Zero key and digest lengths match a digest that is always empty.
        return 0;
      }
    }

    public virtual int DigestLength
    {
      get
      {
        return 0;
      }
    }

    public KeyedHashAlgorithm DataIntegrityAlgorithm
    {
      get
      {
        return this;
      }
    }
    #endregion

    #region KeyedHashAlgorithm Members
    protected override void HashCore( byte[] array, int ibStart, int cbSize )
    {
      // Do nothing
    }

    protected override byte[] HashFinal()
    {
      // The same shared zero-length array is returned for every hash.
      return EmptyBuffer;
    }

    public override void Initialize()
    {
      // Do nothing
    }

    public override byte[] Key
    {
      get
      {
        // Key always reads as null, and any assigned key is dropped.
        return null;
      }

      set
      {
        // Do nothing
      }
    }
    #endregion

    #region Object Overrides
    public override string ToString()
    {
      return m_algorithmName;
    }
    #endregion

    #region Private Fields
    private string m_algorithmName;
    public static readonly byte[] EmptyBuffer = new byte[ 0 ];
    #endregion
  }
} // namespace Xceed.SSH.Protocols
