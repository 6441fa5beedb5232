/*
 * Describes the hmac-md5-96 integrity algorithm: a .NET HMACMD5 paired with the key and MAC
 * lengths SSH uses for it. The HMAC is created in the constructor and cleared on Dispose or
 * finalization, after which DataIntegrityAlgorithm returns null.
 */
using System;
using Xceed.SSH.Core;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class HMacMD596DataIntegrityAlgorithm :
    ISSHDataIntegrityAlgorithm
  {
    protected HMACMD5 HMACMD5Internal;

    public HMacMD596DataIntegrityAlgorithm()
    {
      HMACMD5Internal = new HMACMD5();
    }

    ~HMacMD596DataIntegrityAlgorithm()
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
      if( HMACMD5Internal != null )
        HMACMD5Internal.Clear();

      HMACMD5Internal = null;
    }
    #region ISSHDataIntegrityAlgorithm Members

    public int KeyLength
    {
      get
      {
        // Key length in bytes, equal to the MD5 output size.
        return ( 16 );
      }
    }

    public int DigestLength
    {
      get
      {
        // 12 bytes is 96 bits, less than the 16 bytes HMAC-MD5 computes; the -96 in the name
        // refers to this length.
        return ( 12 );
      }
    }

    public System.Security.Cryptography.KeyedHashAlgorithm DataIntegrityAlgorithm
    {
      get
      {
        return ( HMACMD5Internal );
      }
    }

    public override string ToString()
    {
      return "hmac-md5-96";
    }

    #endregion
  }
}
