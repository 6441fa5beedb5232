/*
 * Describes the hmac-md5 integrity algorithm: a .NET HMACMD5 created in the constructor, with
 * 16-byte key and MAC lengths, cleared on Dispose or finalization, after which
 * DataIntegrityAlgorithm returns null.
 */
using System;
using Xceed.SSH.Core;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class HMacMD5DataIntegrityAlgorithm :
    ISSHDataIntegrityAlgorithm
  {
    protected HMACMD5 HMACMD5Internal;

    public HMacMD5DataIntegrityAlgorithm()
    {
      HMACMD5Internal = new HMACMD5();
    }

    ~HMacMD5DataIntegrityAlgorithm()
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
        // The full 16-byte MD5 output, unlike hmac-md5-96, which reports 12.
        return ( 16 );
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
      return "hmac-md5";
    }

    #endregion

  }
}
