/*
 * Wraps an HMACMD5 instance for hmac-md5, reporting a 16-byte key and the full 16-byte digest (128
 * bits / 8). It matches the md5-96 class except that DigestLength is 16 rather than 12. Disposal,
 * direct or via the finalizer, clears the HMAC once and then nulls the field, leaving
 * DataIntegrityAlgorithm null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacMD5DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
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

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool explicitDispose )
        {
            if( HMACMD5Internal != null )
            {
                HMACMD5Internal.Clear();
            }

            HMACMD5Internal = null;
        }

        public int KeyLength
        {
            get
            {
                return 16;
            }
        }

        public int DigestLength
        {
            get
            {
                return 16;
            }
        }

        public KeyedHashAlgorithm DataIntegrityAlgorithm
        {
            get
            {
                return HMACMD5Internal;
            }
        }

        /// <summary>
        /// The returned text is the algorithm's protocol name, not a debug description.
        /// </summary>
        public override string ToString()
        {
            return "hmac-md5";
        }
    }
}
