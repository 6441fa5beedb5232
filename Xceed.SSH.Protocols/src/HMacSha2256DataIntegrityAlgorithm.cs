/*
 * Wraps an HMACSHA256 instance for hmac-sha2-256, reporting a 32-byte key and the full 32-byte
 * digest (256 bits / 8). It differs from the -96 variant only in DigestLength, which is 32 rather
 * than 12. Dispose, called directly or from the finalizer, clears the HMAC and nulls the field,
 * after which DataIntegrityAlgorithm returns null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacSha2256DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
    {
        protected HMACSHA256 HMACSHA256Internal;

        public HMacSha2256DataIntegrityAlgorithm()
        {
            HMACSHA256Internal = new HMACSHA256();
        }

        ~HMacSha2256DataIntegrityAlgorithm()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Clear runs only when the field is set, so repeated disposal does nothing after the first
        /// call.
        /// </summary>
        protected virtual void Dispose( bool explicitDispose )
        {
            if( HMACSHA256Internal != null )
            {
                HMACSHA256Internal.Clear();
            }

            HMACSHA256Internal = null;
        }

        public int KeyLength
        {
            get
            {
                return 32;
            }
        }

        public int DigestLength
        {
            get
            {
                return 32;
            }
        }

        public KeyedHashAlgorithm DataIntegrityAlgorithm
        {
            get
            {
                return HMACSHA256Internal;
            }
        }

        public override string ToString()
        {
            return "hmac-sha2-256";
        }
    }
}
