/*
 * Wraps an HMACSHA512 instance for hmac-sha2-512, with a 64-byte key and the full 64-byte digest
 * (512 bits / 8). The lengths are reported so the caller can size key material; this class does no
 * hashing itself. Disposal clears the HMAC once and nulls the field, so DataIntegrityAlgorithm
 * returns null afterwards.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacSha2512DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
    {
        protected HMACSHA512 HMACSHA512Internal;

        public HMacSha2512DataIntegrityAlgorithm()
        {
            HMACSHA512Internal = new HMACSHA512();
        }

        ~HMacSha2512DataIntegrityAlgorithm()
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
            if( HMACSHA512Internal != null )
            {
                HMACSHA512Internal.Clear();
            }

            HMACSHA512Internal = null;
        }

        public int KeyLength
        {
            get
            {
                return 64;
            }
        }

        public int DigestLength
        {
            get
            {
                return 64;
            }
        }

        /// <summary>
        /// Hands out the live field, not a copy, so keying and hashing through it change this
        /// wrapper's own HMAC.
        /// </summary>
        public KeyedHashAlgorithm DataIntegrityAlgorithm
        {
            get
            {
                return HMACSHA512Internal;
            }
        }

        public override string ToString()
        {
            return "hmac-sha2-512";
        }
    }
}
