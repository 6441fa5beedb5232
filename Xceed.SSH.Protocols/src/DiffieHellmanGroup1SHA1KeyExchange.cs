/*
 * Carries out an SSH key exchange by handing the work to a DiffieHellmanFixedGroupKeyExchange
 * built over a fixed prime and generator stored as Int32 word arrays. PerformKeyExchange gets the
 * connection's random number generator, builds the fixed-group helper and forwards every argument
 * plus itself to it. The helper's shared secret, exchange hash and hash signature reach the caller
 * through out parameters. CreateHashAlgorithm supplies SHA-1, and the instance holds no state of
 * its own.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
    // diffie-hellman-group1-sha1 algorithm

    public class DiffieHellmanGroup1SHA1KeyExchange : ISSHKeyExchangeAlgorithm
    {
        /// <summary>
        /// Runs only when Dispose() was not called, and passes false so an override knows it is on
        /// the finalizer path.
        /// </summary>
        ~DiffieHellmanGroup1SHA1KeyExchange()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            this.Dispose( true );
            // Once disposed explicitly, the finalizer is skipped, so Dispose(false) never runs for
            // this instance.
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Does nothing here; explicitDispose is true when called from Dispose() and false when
        /// called from the finalizer, for overrides to branch on.
        /// </summary>
        protected virtual void Dispose( bool explicitDispose )
        {

        }
        #region ISSHKeyExchangeAlgorithm Members

        public HashAlgorithm CreateHashAlgorithm()
        {
            // A new SHA-1 object is returned on each call, so the caller owns it.
            return new SHA1CryptoServiceProvider();
        }

        public void PerformKeyExchange(
          ISSHTransportLayerProtocol transportLayerProtocol,
          Xceed.SSH.Core.SSHPacketIOManager packetIOManager,
          KeyExchangeInitializationPayload clientKeyExchangeInitialization,
          KeyExchangeInitializationPayload serverKeyExchangeInitialization,
          ISSHPublicKeyAlgorithm publicKeyAlgorithm,
          out Byte[] sharedSecret,
          out Byte[] exchangeHash,
          out Byte[] exchangeHashSignature )
        {
            // Randomness comes from the connection's shared utility manager, so each property in
            // this chain must be non-null.
            RandomNumberGenerator rng = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

            // A fresh helper is built per exchange, so nothing carries over between exchanges.
            DiffieHellmanFixedGroupKeyExchange keyExchangeAlgorithm =
              new DiffieHellmanFixedGroupKeyExchange(
              DiffieHellmanGroup1SHA1KeyExchange.SecondOakleyGroupPrimeNumber,
              DiffieHellmanGroup1SHA1KeyExchange.SecondOakleyGroupGeneratorNumber,
              null, // use default HashAlgorithm
              rng );

            // The out values are assigned by the helper and pass straight back to this method's
            // caller.
            keyExchangeAlgorithm.PerformKeyExchange(
              this,
              transportLayerProtocol,
              packetIOManager,
              clientKeyExchangeInitialization,
              serverKeyExchangeInitialization,
              publicKeyAlgorithm,
              out sharedSecret,
              out exchangeHash,
              out exchangeHashSignature );
        }

        #endregion

        public override String ToString( )
        {
            // Gives the fixed algorithm name instead of the type name.
            return "diffie-hellman-group1-sha1";
        }

        // prime number (2^1024-2^960-1+2^64*floor(2^894*Pi+129093))
        public static readonly Int32[] SecondOakleyGroupPrimeNumber = new Int32[]
    {
      unchecked( ( Int32 )0xFFFFFFFF ), unchecked( ( Int32 )0XFFFFFFFF ),
      unchecked( ( Int32 )0xC90FDAA2 ), unchecked( ( Int32 )0x2168C234 ),
      unchecked( ( Int32 )0xC4C6628B ), unchecked( ( Int32 )0x80DC1CD1 ),
      unchecked( ( Int32 )0x29024E08 ), unchecked( ( Int32 )0x8A67CC74 ),
      unchecked( ( Int32 )0x020BBEA6 ), unchecked( ( Int32 )0x3B139B22 ),
      unchecked( ( Int32 )0x514A0879 ), unchecked( ( Int32 )0x8E3404DD ),
      unchecked( ( Int32 )0xEF9519B3 ), unchecked( ( Int32 )0xCD3A431B ),
      unchecked( ( Int32 )0x302B0A6D ), unchecked( ( Int32 )0xF25F1437 ),
      unchecked( ( Int32 )0x4FE1356D ), unchecked( ( Int32 )0x6D51C245 ),
      unchecked( ( Int32 )0xE485B576 ), unchecked( ( Int32 )0x625E7EC6 ),
      unchecked( ( Int32 )0xF44C42E9 ), unchecked( ( Int32 )0xA637ED6B ),
      unchecked( ( Int32 )0x0BFF5CB6 ), unchecked( ( Int32 )0xF406B7ED ),
      unchecked( ( Int32 )0xEE386BFB ), unchecked( ( Int32 )0x5A899FA5 ),
      unchecked( ( Int32 )0xAE9F2411 ), unchecked( ( Int32 )0x7C4B1FE6 ),
      unchecked( ( Int32 )0x49286651 ), unchecked( ( Int32 )0xECE65381 ),
      unchecked( ( Int32 )0xFFFFFFFF ), unchecked( ( Int32 )0xFFFFFFFF ),
    };

        // generator number : 2
        public static readonly Int32[] SecondOakleyGroupGeneratorNumber = new Int32[] { 2 };
    }

}
