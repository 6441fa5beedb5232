/*
 * Wraps an HMACSHA256 instance for the hmac-sha2-256-96 MAC. It reports a 32-byte key and a
 * 12-byte digest, since 96 bits is 12 bytes. Callers read both lengths and take the keyed
 * algorithm from DataIntegrityAlgorithm. The wrapper must be disposed, which clears the HMAC and
 * leaves DataIntegrityAlgorithm null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacSha225696DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
    {
        protected HMACSHA256 HMACSHA256Internal;

        public HMacSha225696DataIntegrityAlgorithm()
        {
            HMACSHA256Internal = new HMACSHA256();
        }

        ~HMacSha225696DataIntegrityAlgorithm()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Both Dispose() and the finalizer land here. The null check makes a second call do
        /// nothing.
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
                return 12;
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
            return "hmac-sha2-256-96";
        }
    }
}
