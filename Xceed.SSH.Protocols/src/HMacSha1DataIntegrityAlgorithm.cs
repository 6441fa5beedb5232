/*
 * Wraps a framework HMACSHA1 as an SSH integrity algorithm: the constructor creates it,
 * DataIntegrityAlgorithm exposes it, and disposal or finalization clears it and nulls the field,
 * so the property then returns null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class HMacSha1DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
  {
    public HMacSha1DataIntegrityAlgorithm()
    {
      HMACSHA1Internal = new HMACSHA1();
    }

    ~HMacSha1DataIntegrityAlgorithm()
    {
      Dispose( false );
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Both paths clear the same way; a repeat call finds the field null and does nothing.
    /// </summary>
    protected virtual void Dispose( bool explicitDispose )
    {
      if( this.HMACSHA1Internal != null )
      {
        this.HMACSHA1Internal.Clear();
      }

      this.HMACSHA1Internal = null;
    }

    public int KeyLength
    {
      get
      {
        return 20;
      }
    }

    public int DigestLength
    {
      get
      {
        return 20;
      }
    }

    public KeyedHashAlgorithm DataIntegrityAlgorithm
    {
      get
      {
        return this.HMACSHA1Internal;
      }
    }

    protected HMACSHA1 HMACSHA1Internal;

    public override string ToString()
    {
      return "hmac-sha1";
    }
  }
}
