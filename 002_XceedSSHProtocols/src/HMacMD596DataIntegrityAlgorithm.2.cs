/*
 * Wraps an HMACMD5 instance for hmac-md5-96. It reports a 16-byte key, since MD5 outputs 128 bits,
 * and a 12-byte digest, since 96 bits is 12 bytes. The class only reports sizes, the protocol name
 * from ToString and the keyed algorithm. Disposing clears the HMAC and nulls the field, so
 * DataIntegrityAlgorithm then returns null.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class HMacMD596DataIntegrityAlgorithm : ISSHDataIntegrityAlgorithm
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

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Shared by Dispose() and the finalizer; calls after the first do nothing.
        /// </summary>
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
                return 12;
            }
        }

        public KeyedHashAlgorithm DataIntegrityAlgorithm
        {
            get
            {
                return HMACMD5Internal;
            }
        }

        public override string ToString()
        {
            return "hmac-md5-96";
        }
    }
}
