/*
 * Abstract base that holds a .NET symmetric cipher, its current transform and a cipher block size
 * for SSH encryption algorithms. Subclasses must assign SymmetricAlgorithmInternal and
 * CipherBlockSizeInternal, because the protected constructor sets neither. The transform is
 * supplied from outside through CurrentTransform. Dispose disposes the transform, clears the
 * cipher and nulls both fields.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public abstract class SymmetricEncryptionAlgorithm : ISSHEncryptionAlgorithm
    {
        protected SymmetricAlgorithm SymmetricAlgorithmInternal;
        protected ICryptoTransform TransformInternal;
        protected int CipherBlockSizeInternal;

        ~SymmetricEncryptionAlgorithm()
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
            if( SymmetricAlgorithmInternal != null )
            {
                if( TransformInternal != null )
                {
                    TransformInternal.Dispose();
                }

                SymmetricAlgorithmInternal.Clear();
            }

            TransformInternal = null;
            SymmetricAlgorithmInternal = null;
        }

        public SymmetricAlgorithm EncryptionAlgorithm
        {
            get
            {
                return SymmetricAlgorithmInternal;
            }
        }

        /// <summary>
        /// Assigning a new transform does not dispose the one it replaces. Only the transform held
        /// when Dispose runs gets disposed.
        /// </summary>
        public ICryptoTransform CurrentTransform
        {
            get
            {
                return TransformInternal;
            }

            set
            {
                TransformInternal = value;
            }
        }

        public int CipherBlockSize
        {
            get
            {
                return CipherBlockSizeInternal;
            }
        }

        /// <summary>
        /// Reads BlockSize straight from the cipher. It throws NullReferenceException before a
        /// subclass assigns the cipher, or after Dispose.
        /// </summary>
        public int IVSize
        {
            get
            {
                return SymmetricAlgorithmInternal.BlockSize;
            }
        }

        protected SymmetricEncryptionAlgorithm()
        {
        }
    }
}
