/*
 * Runs one diffie-hellman-group16-sha512 key exchange by handing a fixed prime and generator, both
 * stored as int arrays, to DiffieHellmanFixedGroupKeyExchange along with the connection's random
 * number generator. The class keeps no per-connection state: each PerformKeyExchange call builds a
 * fresh helper and passes its three results straight back through out parameters.
 * CreateHashAlgorithm supplies SHA-512 and ToString supplies the algorithm name, while the Dispose
 * members follow the usual finalizer pattern without releasing anything.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	/// <summary>
	/// Specifies the diffie-hellman-group16-sha512 key exchange algorithm.
	/// </summary>
	public class DiffieHellmanGroup16SHA512KeyExchange : ISSHKeyExchangeAlgorithm
	{
		#region Group16PrimeNumber Property

		// Group16PrimeNumber is a 4096 bits prime number, as specified in RFC 3526.
		public static readonly int[] Group16PrimeNumber = new int[]
		{
			-1, -1,     -921707870,   560513588,   -993631605,   -2133058351,   688016904,  -1972908940,
			 34324134,   991140642,  1363806329,  -1909193507,   -275441229,   -851819749,   808127085,   -228649929,
			1340159341,  1834074693,   -460999306,   1650360006,  -196328727,  -1506284181,   201284790,   -200886291,
			 -298292229, 1518968741,  -1365302255,  2085298150,  1227384401,   -320578755, -1040155464, -1587298555,
		   -1730525130,   475386778,  1763065768,   -47919265, -2090509021,   -593252970,   476246870,   545608379,
		   -1630197497, 1888917101,  1728853326,  1253873668,   -244028408,   -904388228,   848322118,   775343675,
			-476154068,   403604995, -1691909214,   -335043953, -1245356560,  1867272905,  -567555082, -1789389032,
			 966084988,  -359306523,   366093848, -1728445168,   359829082, -1968520147, -1389160691,    72383027,
		   -1470815829,  -551765404,  -319060732,  1490808586, -1964347049,  1560677501, -1281945723, -1495145273,
		   -1409962356,  -620153897,   512529632,  1243963805,  -823930330,   450031211,  -248514042,  -645265308,
			-663354765,  1053321828,  1377774360,   393945100, -1142876329,  2053201260,  1997113536, -1160165662,
				149049248,  1961208625,  1138449404,  -520286066, 1266864416,  -1457453055,   443694098, -1484265769,
		   -2005820912, -1111860442, -1715263720,  1794433596,   445933620, -1240134694,   629402058,   718556392,
			 -608451877,    81694457,   781122580,   532597414,   679237959,  1315684445, -1716349361, -1601125470,
			  591110534,  1364977645,   526461296,  -823994449, -1206133386,   561006620,  -804875993,  -709862743,
		   -1816860008, -1919951423, -2030061604, -1868119921,  1307850185,   872821145,          -1,          -1
		};

		#endregion

		#region SecondOakleyGroupGeneratorNumber Property

		// SecondOakleyGroupGeneratorNumber is 2, as specified in RFC 3526.
		public static readonly int[] SecondOakleyGroupGeneratorNumber = new int[]
		{
			2
		};

		#endregion

		~DiffieHellmanGroup16SHA512KeyExchange( )
		{
			// The object holds nothing to release, but it calls the Dispose(bool) method anyway, because
			// it is required if any classes that inherit from this one hold resources.
			this.Dispose( false );
		}

		/// <summary>
		/// GC.SuppressFinalize runs after Dispose(true), so the finalizer will not later call
		/// Dispose(false) for the same object.
		/// </summary>
		public void Dispose( )
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// explicitDispose is true from Dispose() and false from the finalizer; an override should
		/// touch other managed objects only when it is true, and must tolerate repeated calls since
		/// nothing stops Dispose() being called twice.
		/// </summary>
		protected virtual void Dispose( bool explicitDispose )
		{
		}

		#region ISSHKeyExchangeAlgorithm Members

		public HashAlgorithm CreateHashAlgorithm( )
		{
			// A new SHA-512 object is returned on every call, so callers never share hash state
			// and each owns the instance it receives.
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
			// The generator comes from the connection's utility manager, so every exchange on one
			// connection draws from the same source.
			RandomNumberGenerator randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

			// The prime array holds 128 ints, and 128 × 32 = 4096 bits; the generator array holds
			// the single value 2. A new helper is built on each call, so nothing carries over
			// between exchanges.
			DiffieHellmanFixedGroupKeyExchange keyExchange = new DiffieHellmanFixedGroupKeyExchange(
				DiffieHellmanGroup16SHA512KeyExchange.Group16PrimeNumber,
				DiffieHellmanGroup16SHA512KeyExchange.SecondOakleyGroupGeneratorNumber,
				null,
				randomNumberGenerator );

			// Results go straight to the caller's out parameters; if the helper throws, the caller
			// receives none of them.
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
			return "diffie-hellman-group16-sha512";
		}
	}
}
