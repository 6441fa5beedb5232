using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    // Elliptic Curve DSA Private Key
    // mpint e , 0 < e < n , n = order of the curve, is the ephemeral private key private key

    public class SshEcDsaPrivateKeyPayload : SshPrivateKeyPayload
    {
        public SshEcDsaPrivateKeyPayload(EllipticCurve ellipticCurve)
        {
            if (ellipticCurve == null)
                throw new System.ArgumentNullException("ellipticCurve");

            m_ellipticCurve = ellipticCurve;
        }

        ~SshEcDsaPrivateKeyPayload()
        {
            this.Dispose(false);
        }

        override public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool explicitDispose)
        {
            if (EcDsaPrivateKey != null)
            {
                Array.Clear(EcDsaPrivateKey, 0, EcDsaPrivateKey.Length);
            }

            EcDsaPrivateKey = null;
        }

        public EllipticCurve EllipticCurve
        {
            get
            {
                return m_ellipticCurve;
            }
        }

        public override string PublicKeyAlgorithmString
        {
            get
            {
                return "ecdsa-sha2-" + m_ellipticCurve.Name;
            }
        }

        override protected int DoGetCurrentSize()
        {
            int currentSize = 0;

            currentSize += SSHMPInt.GetSize(EcDsaPrivateKey);

            return currentSize;
        }

        override protected void DoRead(System.IO.Stream stream, ref int count)
        {
            this.PopulatePrivateKeyData(stream, ref count);
        }

        override protected int DoWrite(System.IO.Stream stream)
        {
            int count = 0;

            count += SSHMPInt.Write(EcDsaPrivateKey, stream);

            return count;
        }

        public override void PopulatePrivateKeyData(System.IO.Stream stream, ref int count)
        {
            SSHMPInt.Read(stream, out EcDsaPrivateKey, false, ref count);
        }

        private EllipticCurve m_ellipticCurve;
        public Byte[] EcDsaPrivateKey;

    }
}
