/*
 * Runs one diffie-hellman-group15-sha512 key exchange, built the same way as the group16 variant
 * but with a 3072-bit prime. PerformKeyExchange pairs the static prime and generator arrays with
 * the connection's random number generator, hands them to a new
 * DiffieHellmanFixedGroupKeyExchange, and returns the shared secret, exchange hash and signature
 * unchanged. SHA-512 comes from CreateHashAlgorithm, and the Dispose members release nothing.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	/// <summary>
	/// Specifies the diffie-hellman-group15-sha512 key exchange algorithm.
	/// </summary>
	public class DiffieHellmanGroup15SHA512KeyExchange : ISSHKeyExchangeAlgorithm
	{
		#region Group15PrimeNumber Property

		// Group15PrimeNumber is a 3072 bits prime number, as specified in RFC 3526.
		public static readonly int[] Group15PrimeNumber = new int[]
		{
			-1, -1,    -921707870,   560513588,   -993631605,   -2133058351,   688016904,  -1972908940,
			 34324134,  991140642,  1363806329,  -1909193507,   -275441229,   -851819749,   808127085,   -228649929,
			1340159341, 1834074693,   -460999306,   1650360006,  -196328727,  -1506284181,   201284790,   -200886291,
			 -298292229, 1518968741,  -1365302255,  2085298150,  1227384401,   -320578755, -1040155464, -1587298555,
		   -1730525130,  475386778,  1763065768,   -47919265, -2090509021,   -593252970,   476246870,   545608379,
		   -1630197497, 1888917101,  1728853326,  1253873668,   -244028408,   -904388228,   848322118,   775343675,
			-476154068,  403604995, -1691909214,   -335043953, -1245356560,  1867272905,  -567555082, -1789389032,
			 966084988, -359306523,   366093848, -1728445168,   359829082, -1968520147, -1389160691,    72383027,
		   -1470815829, -551765404,  -319060732,  1490808586, -1964347049,  1560677501, -1281945723, -1495145273,
		   -1409962356, -620153897,   512529632,  1243963805,  -823930330,   450031211,  -248514042,  -645265308,
			-663354765, 1053321828,  1377774360,   393945100, -1142876329,  2053201260,  1997113536, -1160165662,
				149049248, 1961208625,  1138449404,  -520286066, 1266864416, -1455762742,          -1,          -1
		};

		#endregion

		#region SecondOakleyGroupGeneratorNumber Property

		// SecondOakleyGroupGeneratorNumber is 2, as specified in RFC 3526.
		public static readonly int[] SecondOakleyGroupGeneratorNumber = new int[]
		{
			2
		};

		#endregion

		~DiffieHellmanGroup15SHA512KeyExchange( )
		{
			// The object holds nothing to release, but it calls the Dispose(bool) method anyway, because
			// it is required if any classes that inherit from this one hold resources.
			this.Dispose( false );
		}

		public void Dispose( )
		{
			// Suppressing finalization after Dispose(true) means Dispose(false) is not run again
			// by the finalizer.
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// True means an explicit Dispose() call and false means the finalizer; subclasses that
		/// hold resources put their cleanup here.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
		}

		#region ISSHKeyExchangeAlgorithm Members

		public HashAlgorithm CreateHashAlgorithm( )
		{
			// Each call creates a separate SHA-512 instance, owned by the caller.
			return new SHA512CryptoServiceProvider( );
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

			// The prime array holds 96 ints, and 96 × 32 = 3072 bits, with the same one-element
			// generator 2; a fresh helper per call keeps exchanges independent.
			DiffieHellmanFixedGroupKeyExchange keyExchange = new DiffieHellmanFixedGroupKeyExchange(
				DiffieHellmanGroup15SHA512KeyExchange.Group15PrimeNumber,
				DiffieHellmanGroup15SHA512KeyExchange.SecondOakleyGroupGeneratorNumber,
				null,
				randomNumberGenerator );

			// The out values are passed through untouched, so a failure inside the helper leaves
			// the caller with no results.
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
			return "diffie-hellman-group15-sha512";
		}
	}
}
