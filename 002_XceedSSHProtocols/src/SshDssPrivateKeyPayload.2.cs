/*
 * Wraps one multi-precision integer as the DSS private-key payload. Reading, writing and sizing
 * all pass the same field to SSHMPInt. Dispose, whether called directly or from the finalizer,
 * zeroes that array before dropping it.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class SshDssPrivateKeyPayload : SshPrivateKeyPayload
    {
        /// <summary>
        /// Null until a read fills it.
        /// </summary>
        public byte[] DssPrivateKey = null;
        ~SshDssPrivateKeyPayload()
        {
            this.Dispose(false);
        }
        public override void Dispose()
        {
            this.Dispose(true);
            // The explicit path has already cleared the key, so the finalizer need not run again.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool explicitDispose)
        {
            // Because this class contains an private key, we need to clear it.
            if (this.DssPrivateKey != null)
            {
                // Nulling alone would leave the key bytes in the abandoned array; zeroing removes
                // them.
                System.Array.Clear(this.DssPrivateKey, 0, this.DssPrivateKey.Length);
            }

            this.DssPrivateKey = null;
        }
        #region PublicKeyAlgorithmString Property
        public override string PublicKeyAlgorithmString
        {
            get
            {
                return "ssh-dss";
            }
        }
        #endregion PublicKeyAlgorithmString Property

        protected override int DoGetCurrentSize()
        {
            // The payload is this single integer, so its encoded size is the whole payload's size.
            return 0
                + SSHMPInt.GetSize(this.DssPrivateKey);
        }

        protected override void DoRead(System.IO.Stream stream, ref int count)
        {
            this.PopulatePrivateKeyData(stream, ref count);
        }

        protected override int DoWrite(System.IO.Stream stream)
        {
            return 0
                + SSHMPInt.Write(this.DssPrivateKey, stream);
        }

        public override void PopulatePrivateKeyData(Stream stream, ref int count)
        {
            SSHMPInt.Read(stream, out this.DssPrivateKey, false, ref count);
        }
    }
}
