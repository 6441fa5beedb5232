/*
 * Wraps an HMACSHA1 instance for hmac-sha1-96. It reports a 20-byte key, matching SHA-1's 160-bit
 * output, and a 12-byte digest of 96 bits. Callers get the sizes, the protocol name and the keyed
 * algorithm. Dispose, direct or from the finalizer, clears the HMAC once and nulls the field,
 * after which DataIntegrityAlgorithm returns null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacSha196DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
    {
        protected HMACSHA1 HMACSHA1Internal;

        /// <summary>
        /// The parameterless HMACSHA1 constructor gives the instance a random key until another key
        /// is assigned.
        /// </summary>
        public HMacSha196DataIntegrityAlgorithm()
        {
            HMACSHA1Internal = new HMACSHA1();
        }

        ~HMacSha196DataIntegrityAlgorithm()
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
            if( HMACSHA1Internal != null )
            {
                HMACSHA1Internal.Clear();
            }

            HMACSHA1Internal = null;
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
                return 12;
            }
        }

        public KeyedHashAlgorithm DataIntegrityAlgorithm
        {
            get
            {
                return HMACSHA1Internal;
            }
        }

        public override string ToString()
        {
            return "hmac-sha1-96";
        }
    }
}
