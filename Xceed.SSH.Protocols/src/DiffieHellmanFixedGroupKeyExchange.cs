/*
 * Runs the client side of an SSH Diffie-Hellman key exchange over a fixed group. The constructor
 * builds the prime, generator and subgroup order from int arrays and draws a private exponent.
 * PerformKeyExchange then sends the client's public value E and receives the server's value F,
 * which it range-checks. It derives the shared secret, hashes the exchange data into the exchange
 * hash, and verifies the server's signature over that hash. The reply message type is registered
 * with the packet manager only while the exchange runs. Static helpers expose the modular
 * arithmetic and the signature check on their own.
 */
using Xceed.Utils.Numerics;
using Xceed.SSH.Core;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Xceed.SSH.Protocols {
    internal class DiffieHellmanFixedGroupKeyExchange {
        /// <summary>
        /// Message number under which the server's reply is parsed as
        /// DiffieHellmanKeyExchangeReplyPayload; it is registered at the start of
        /// PerformKeyExchange and removed in its finally block.
        /// </summary>
        private const byte KeyExchangeReplyPacketID = 31;

        private BigInteger m_safePrimeNumber;
        private BigInteger m_subGroupGenerator;
        private BigInteger m_subGroupOrder;
        /// <summary>
        /// Private exponent, drawn once in the constructor; both the public value and the shared
        /// secret are computed from it, so every exchange run on one instance uses the same
        /// exponent.
        /// </summary>
        private BigInteger m_secretNumber;
        private RandomNumberGenerator m_random;

        public DiffieHellmanFixedGroupKeyExchange( int[] safePrimeNumber, int[] subGroupGenerator, int[] subGroupOrder, RandomNumberGenerator random ) {
            m_safePrimeNumber = new BigInteger( safePrimeNumber );
            m_subGroupGenerator = new BigInteger( subGroupGenerator );

            if( !ReferenceEquals( m_subGroupOrder, null ) )
                m_subGroupOrder = new BigInteger( subGroupOrder );
            else
                m_subGroupOrder = m_safePrimeNumber - 1;

            m_random = random;
            GetRandomPositiveNumber( m_subGroupOrder.getBytes(), random );
            m_subGroupOrder.bitCount();
            m_secretNumber = new BigInteger();

            // The secret is drawn with as many random bits as half the order has, and redrawn
            // until it lies in [2, order/2). Example: an order of 23 gives a half of 11, which is
            // 4 bits, so draws fall in 0..15 and the values 0, 1 and 11..15 are rejected.
            BigInteger halfOfOrder = m_subGroupOrder / 2;
            do {
                int requiredBits = halfOfOrder.bitCount();
                m_secretNumber.genRandomBits( requiredBits, random );
            } while( m_secretNumber < 2 || m_secretNumber >= halfOfOrder );
        }

        public byte[] Prime {
            get {
                return m_safePrimeNumber.getBytes();
            }
        }

        /// <summary>
        /// Same number as Prime; the flag is passed straight through to the BigInteger byte
        /// encoding.
        /// </summary>
        public byte[] GetPrime( bool insertLeadingZeroes ) {
            return m_safePrimeNumber.getBytes( insertLeadingZeroes );
        }

        public byte[] SubGroupOrder {
            get {
                return m_subGroupOrder.getBytes();
            }
        }

        public byte[] GetSubGroupOrder( bool insertLeadingZeroes ) {
            return m_subGroupOrder.getBytes( insertLeadingZeroes );
        }

        public byte[] Generator {
            get {
                return m_subGroupGenerator.getBytes();
            }
        }

        public byte[] GetGenerator( bool insertLeadingZeroes ) {
            return m_subGroupGenerator.getBytes( insertLeadingZeroes );
        }

        public void PerformKeyExchange( ISSHKeyExchangeAlgorithm keyExchangeAlgorithm, ISSHTransportLayerProtocol transportLayerProtocol, SSHPacketIOManager packetIOManager,
            KeyExchangeInitializationPayload clientKeyExchangeInitialization, KeyExchangeInitializationPayload serverKeyExchangeInitialization,
            ISSHPublicKeyAlgorithm publicKeyAlgorithm, out byte[] sharedSecret, out byte[] exchangeHash, out byte[] exchangeHashSignature ) {

            // Registration has to happen before ReceivePayload below, so the packet manager can
            // map the reply's message number to this payload type.
            packetIOManager.AddPacketPayloadType<DiffieHellmanKeyExchangeReplyPayload>( KeyExchangeReplyPacketID );
            ISSHTraceWriter traceWriter = transportLayerProtocol.ConnectionManager.TraceWriter;

            string keyExchangeAlgorithmName = keyExchangeAlgorithm.GetType().Name;
            try {
                //Client SendKeyExchangeInit (SSH_MSG_KEX_DH and send E)
                DiffieHellmanKeyExchangeInitializationPayload keyExchangeInit = new DiffieHellmanKeyExchangeInitializationPayload();
                // E = generator ^ secret mod prime, sent as the client's public value.
                keyExchangeInit.E = CalculatePublicKey();
                traceWriter.WriteLine( "{0} sends {1}", keyExchangeAlgorithmName, ( SSHConstants.DiffieHellmanFixedGroupKeyExchangePacketID )keyExchangeInit.ID );
                packetIOManager.SendPayload( keyExchangeInit, false );

                //ReceiveKeyExchangeReply ( F = public key sent from server, where F = G ^ b mod P )
                DiffieHellmanKeyExchangeReplyPayload keyExchangeReply = packetIOManager.ReceivePayload<DiffieHellmanKeyExchangeReplyPayload>();
                BigInteger remotePublicKeyNumber = new BigInteger( keyExchangeReply.F );

                // F must lie in [2, prime - 2]. F = 1 would make the shared secret 1, and F =
                // prime - 1 would make it 1 or prime - 1, whatever the secret is.
                if( remotePublicKeyNumber < 2 )
                    throw new SSHKeyExchangeException( "DiffieHellmanFixedGroupKeyExchange received a public key {0} that is <= 1. This is invalid.", remotePublicKeyNumber );

                //remotePublicKeyNumber < ( safePrimeNumber - 1 )
                if( remotePublicKeyNumber >= m_safePrimeNumber - 1 )
                    throw new SSHKeyExchangeException( "DiffieHellmanFixedGroupKeyExchange received a public key {0} that is >= 'large safe prime - 1'. This is invalid.", remotePublicKeyNumber );

                // The raw host key blob goes to the transport layer before the shared secret is
                // derived and before the signature is checked.
                transportLayerProtocol.HostKeyReceived( publicKeyAlgorithm, keyExchangeReply.ServerPublicHostKey );

                //Client CalculateSharedKey(Combining both its Public Key) ( K= F ^ a mod P )
                sharedSecret = CalculateSharedSecret( keyExchangeReply.F );

                // The exchange hash covers, in this fixed order, both identification strings, both
                // KEXINIT payloads, the host key blob, E, F and the shared secret. Stream.Null
                // throws the bytes away, so only the digest remains. Any change in order or
                // encoding yields a hash that the server's signature will not match.
                using( HashAlgorithm hashAlgorithm = keyExchangeAlgorithm.CreateHashAlgorithm() ) {
                    using( CryptoStream cryptoStream = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) ) {
                        SSHString.Write( transportLayerProtocol.ClientSSHIdentificationString.GetRawIDString( false ), cryptoStream );
                        SSHString.Write( transportLayerProtocol.ServerSSHIdentificationString.GetRawIDString( false ), cryptoStream );
                        SSHString.Write( clientKeyExchangeInitialization.RawData, cryptoStream );
                        SSHString.Write( serverKeyExchangeInitialization.RawData, cryptoStream );
                        SSHString.Write( keyExchangeReply.ServerPublicHostKey, cryptoStream );
                        SSHMPInt.Write( keyExchangeInit.E, cryptoStream );
                        SSHMPInt.Write( keyExchangeReply.F, cryptoStream );
                        SSHMPInt.Write( sharedSecret, cryptoStream );
                    }

                    // Hash is read only after the CryptoStream is disposed, because disposal
                    // pushes the final block into the hash algorithm.
                    exchangeHash = hashAlgorithm.Hash;
                }
                SshPublicKeyPayload hostKey = publicKeyAlgorithm.CreatePublicKeyPayload();
                hostKey.ReadPayload( keyExchangeReply.ServerPublicHostKey );

                // Decodes the host key and the signature blob. It then checks the signature
                // against the exchange hash, hashed again with the public key algorithm's own hash
                // function. A mismatch throws, so the out parameters are only set when
                // verification succeeds.
                using( AsymmetricAlgorithm hostKeyPublicKey = publicKeyAlgorithm.CreatePublicKey( hostKey ) ) {
                    AsymmetricSignatureDeformatter verifier = publicKeyAlgorithm.CreateSignatureVerifier( hostKeyPublicKey );
                    SshSignaturePayload signature = publicKeyAlgorithm.CreateSignaturePayload();
                    signature.ReadPayload( keyExchangeReply.Signature );

                    using( HashAlgorithm signatureHashAlgorithm = publicKeyAlgorithm.CreateHashAlgorithm() ) {
                        byte[] hashedExchangeHash = signatureHashAlgorithm.ComputeHash( exchangeHash );

                        if( !verifier.VerifySignature( hashedExchangeHash, signature.Signature ) )
                            throw new SSHInvalidSignatureException( "The signature of the exchange hash received does not match our own signature" );
                    }
                    // The raw signature blob is returned unchanged, not the decoded signature.
                    exchangeHashSignature = keyExchangeReply.Signature;
                }
            }
            finally {
                // Runs on success and on any exception, so the reply type never stays registered
                // after the exchange ends.
                packetIOManager.RemovePacketPayloadTypes( new byte[] { KeyExchangeReplyPacketID } );
            }
        }

        /// <summary>
        /// Fills 32 random bytes and caps each one at the maxValue byte at the same index. For
        /// example, a random 0xF0 against a max byte of 0x7F becomes 0x7F. maxValue needs at least
        /// 32 bytes or the indexing throws.
        /// </summary>
        public static byte[] GetRandomPositiveNumber( byte[] maxValue, RandomNumberGenerator random ) {
            byte[] aValue = new byte[32];
            random.GetBytes( aValue );
            for( int byteCount = aValue.Length, index = 0; index < byteCount; index++ ) {
                if( aValue[index] >= maxValue[index] )
                    aValue[index] = maxValue[index];
            }
            return aValue;
        }

        /// <summary>
        /// Rejection sampling: draws max.bitCount() random bits and repeats until the value lies in
        /// [min, max). Example: min 2 and max 10 give 4-bit draws of 0..15, and only 2..9 are kept.
        /// </summary>
        internal static BigInteger GetRandomPositiveNumber( BigInteger min, BigInteger max, RandomNumberGenerator random ) {
            BigInteger number = new BigInteger();
            do {
                int requiredBits = max.bitCount();
                number.genRandomBits( requiredBits, random );
            } while( number < min || number >= max );
            return number;
        }

        public byte[] CalculatePublicKey() {
            return CalculatePublicKey( m_subGroupGenerator, m_secretNumber, m_safePrimeNumber ).getBytes();
        }

        /// <summary>
        /// Modular exponentiation generator ^ secret mod safePrime, giving the public value sent to
        /// the peer.
        /// </summary>
        internal static BigInteger CalculatePublicKey( BigInteger generator, BigInteger secret, BigInteger safePrime ) {
            return generator.modPow( secret, safePrime );
        }

        public byte[] CalculateSharedSecret( byte[] remotePublicKey ) {
            return CalculateSharedSecret( remotePublicKey, m_secretNumber, m_safePrimeNumber ).getBytes();
        }

        internal static BigInteger CalculateSharedSecret( byte[] remotePublicKey, BigInteger secret, BigInteger safePrime ) {
            return CalculateSharedSecret( new BigInteger( remotePublicKey ), secret, safePrime );
        }

        /// <summary>
        /// K = remote ^ secret mod prime. This equals the value the server computes from E and its
        /// own exponent, because both sides reach generator ^ (a·b) mod prime.
        /// </summary>
        internal static BigInteger CalculateSharedSecret( BigInteger remotePublicKey, BigInteger secret, BigInteger safePrime ) {
            return remotePublicKey.modPow( secret, safePrime );
        }

        /// <summary>
        /// Runs the same decode-and-verify steps as PerformKeyExchange, but returns the result
        /// instead of throwing on a mismatch.
        /// </summary>
        internal static bool VerifySignature( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] serverPublicKey, byte[] serverSignature, byte[] exchangeHash ){
            SshPublicKeyPayload hostKey = publicKeyAlgorithm.CreatePublicKeyPayload();
            hostKey.ReadPayload( serverPublicKey );

            using( AsymmetricAlgorithm hostKeyPublicKey = publicKeyAlgorithm.CreatePublicKey( hostKey ) ) {
                AsymmetricSignatureDeformatter verifier = publicKeyAlgorithm.CreateSignatureVerifier( hostKeyPublicKey );
                SshSignaturePayload signature = publicKeyAlgorithm.CreateSignaturePayload();
                signature.ReadPayload( serverSignature );

                using( HashAlgorithm signatureHashAlgorithm = publicKeyAlgorithm.CreateHashAlgorithm() ) {
                    byte[] hashedExchangeHash = signatureHashAlgorithm.ComputeHash( exchangeHash );

                    return verifier.VerifySignature( hashedExchangeHash, signature.Signature );
                }
            }
        }
    }
}
