/*
 * Runs one diffie-hellman-group14-sha256 key exchange by borrowing the prime and generator fields
 * of DiffieHellmanGroup14SHA1KeyExchange and pairing them with SHA-256. PerformKeyExchange gives
 * those arrays and the connection's random number generator to a new
 * DiffieHellmanFixedGroupKeyExchange and returns its three results unchanged.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	/// <summary>
	/// Specifies the diffie-hellman-group14-sha256 key exchange algorithm.
	/// </summary>
	public class DiffieHellmanGroup14SHA256KeyExchange : ISSHKeyExchangeAlgorithm
	{
		~DiffieHellmanGroup14SHA256KeyExchange( )
		{
			// The object holds nothing to release, but it calls the Dispose(bool) method anyway, because
			// it is required if any classes that inherit from this one hold resources.
			this.Dispose( false );
		}

		public void Dispose( )
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool explicitDispose )
		{
		}

		#region ISSHKeyExchangeAlgorithm Members

		public HashAlgorithm CreateHashAlgorithm( )
		{
			// Only the hash differs from the SHA-1 group14 exchange; a new SHA-256 instance is
			// returned on every call.
			return new SHA256CryptoServiceProvider( );
		}

		public void PerformKeyExchange(
			ISSHTransportLayerProtocol transportLayerProtocol,
			SSHPacketIOManager packetIOManager,
			KeyExchangeInitializationPayload clientKeyExchangeInitialization,
			KeyExchangeInitializationPayload serverKeyExchangeInitialization,
			ISSHPublicKeyAlgorithm publicKeyAlgorithm,
			out byte[] sharedSecret,
			out byte[] exchangeHash,
			out byte[] exchangeHashSignature )
		{
			RandomNumberGenerator randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

			// The group values are read from another class's static fields, so editing them there
			// changes this exchange as well.
			DiffieHellmanFixedGroupKeyExchange keyExchange = new DiffieHellmanFixedGroupKeyExchange(
				DiffieHellmanGroup14SHA1KeyExchange.Group14PrimeNumber,
				DiffieHellmanGroup14SHA1KeyExchange.SecondOakleyGroupGeneratorNumber,
				null,
				randomNumberGenerator );

			keyExchange.PerformKeyExchange(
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

		public override string ToString( )
		{
			return "diffie-hellman-group14-sha256";
		}
	}
}
