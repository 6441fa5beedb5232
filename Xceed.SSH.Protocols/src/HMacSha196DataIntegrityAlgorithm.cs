/*
 * Describes the hmac-sha1-96 integrity algorithm: a .NET HMACSHA1 paired with a 20-byte key and a
 * 12-byte MAC length. It is created in the constructor and cleared on Dispose or finalization,
 * after which DataIntegrityAlgorithm returns null.
 */
using System;
using Xceed.SSH.Core;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class HMacSha196DataIntegrityAlgorithm :
    ISSHDataIntegrityAlgorithm
  {
    protected HMACSHA1 HMACSHA1Internal;

    public HMacSha196DataIntegrityAlgorithm()
    {
      HMACSHA1Internal = new HMACSHA1();
    }

    ~HMacSha196DataIntegrityAlgorithm()
    {
      Dispose( false );
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    #endregion

    protected virtual void Dispose( bool explicitDispose )
    {
      if( HMACSHA1Internal != null )
        HMACSHA1Internal.Clear();

      HMACSHA1Internal = null;
    }
    #region ISSHDataIntegrityAlgorithm Members

    public int KeyLength
    {
      get
      {
        // 20 bytes, the size of a SHA-1 output.
        return 20;
      }
    }

    public int DigestLength
    {
      get
      {
        // 12 of the 20 bytes HMAC-SHA1 produces, i.e. 96 bits, as the name says.
        return ( 12 );
      }
    }

    public System.Security.Cryptography.KeyedHashAlgorithm DataIntegrityAlgorithm
    {
      get
      {
        return ( HMACSHA1Internal );
      }
    }

    public override string ToString()
    {
      return "hmac-sha1-96";
    }

    #endregion
  }
}
