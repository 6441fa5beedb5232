/*
 * Runs the client side of a Diffie-Hellman group exchange. It asks the server for a prime group of
 * a given bit size, either as a min/preferred/max range or, in the older request form, only as a
 * preferred size. It checks the returned prime's bit length against the min and max, then builds a
 * private exponent and sends the public value e. It validates the server's f, derives the shared
 * secret, and hashes the transcript with the subclass's hash. Finally it verifies the server's
 * signature over that hash. The instance method feeds its size settings into a static core. A
 * separate group-14 SHA-1 class hands its built-in prime and generator to
 * DiffieHellmanFixedGroupKeyExchange.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
 public abstract class DiffieHellmanGroupKeyExchange : ISSHKeyExchangeAlgorithm
 {
  /// <summary>
  /// Subclasses pick the hash used for the exchange hash; the static core reaches it through the
  /// keyExchangeAlgorithm argument.
  /// </summary>
  public abstract HashAlgorithm CreateHashAlgorithm();

  public void PerformKeyExchange(
    ISSHTransportLayerProtocol transportLayerProtocol,
    SSHPacketIOManager packetIOManager,
    KeyExchangeInitializationPayload clientKeyExchangeInitialization,
    KeyExchangeInitializationPayload serverKeyExchangeInitialization,
    ISSHPublicKeyAlgorithm publicKeyAlgorithm,
    out byte[] sharedSecret,
    out byte[] exchangeHash,
    out byte[] exchangeHashSignature
    )
  {
   RandomNumberGenerator randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

   // Reads the size settings and request flag once, here, so the whole exchange uses one
   // consistent set of values.
   DiffieHellmanGroupKeyExchange.PerformKeyExchange( this, transportLayerProtocol, packetIOManager, clientKeyExchangeInitialization, serverKeyExchangeInitialization, publicKeyAlgorithm, randomNumberGenerator, this.UseOldRequestMethodInternal, this.MinGroupSizeInternal, this.PreferredGroupSizeInternal, this.MaxGroupSizeInternal, out sharedSecret, out exchangeHash, out exchangeHashSignature );
  }

  /// <summary>
  /// In the static core, keyExchangeAlgorithm supplies only the hash and the type name shown in
  /// trace lines. minGroupSize and maxGroupSize always bound the accepted prime, even with the old
  /// request form, which does not send them.
  /// </summary>
  protected static void PerformKeyExchange(
    ISSHKeyExchangeAlgorithm keyExchangeAlgorithm,
    ISSHTransportLayerProtocol transportLayerProtocol,
    SSHPacketIOManager packetIOManager,
    KeyExchangeInitializationPayload clientKeyExchangeInitialization,
    KeyExchangeInitializationPayload serverKeyExchangeInitialization,
    ISSHPublicKeyAlgorithm publicKeyAlgorithm,
    RandomNumberGenerator random,
    bool useOldRequestMethod,
    int minGroupSize,
    int preferredGroupSize,
    int maxGroupSize,
    out byte[] sharedSecret,
    out byte[] exchangeHash,
    out byte[] exchangeHashSignature
    )
  {
   // Both server reply types must be registered before the request goes out so ReceivePayload can
   // parse them. The finally block removes them together.
   packetIOManager.AddPacketPayloadType<DiffieHellmanGroupExchangePrimeAndGeneratorPayload>( (byte) SSHConstants.DiffieHellmanGroupKeyExchangePacketID.GroupExchangePrimeAndGeneratorPacketID );
   packetIOManager.AddPacketPayloadType<DiffieHellmanGroupExchangeReplyPayload>( (byte) SSHConstants.DiffieHellmanGroupKeyExchangePacketID.GroupExchangeReplyPacketID );

   ISSHTraceWriter traceWriter = transportLayerProtocol.ConnectionManager.TraceWriter;

   string keyExchangeName = keyExchangeAlgorithm.GetType( ).Name;

   try
   {
    SSHPacketPayload groupRequestPayload;

    // The same flag later decides whether min and max go into the exchange hash, so the hash
    // always matches the request form that was sent.
    if( useOldRequestMethod == false )
    {
     DiffieHellmanGroupExchangeRequestPayload requestPayload = new DiffieHellmanGroupExchangeRequestPayload( );
     requestPayload.MinGroupSize = minGroupSize;
     requestPayload.PreferredGroupSize = preferredGroupSize;
     requestPayload.MaxGroupSize = maxGroupSize;

     SSHConstants.DiffieHellmanGroupKeyExchangePacketID packetID = (SSHConstants.DiffieHellmanGroupKeyExchangePacketID)requestPayload.ID;
     traceWriter.WriteLine( "{0} sends {1}: {2}<{3}<{4}", keyExchangeName, packetID, requestPayload.MinGroupSize, requestPayload.PreferredGroupSize, requestPayload.MaxGroupSize );

     groupRequestPayload = requestPayload;
    }
    else
    {
     DiffieHellmanGroupExchangeRequestOldPayload requestPayload = new DiffieHellmanGroupExchangeRequestOldPayload( );
     requestPayload.PreferredGroupSize = preferredGroupSize;

     SSHConstants.DiffieHellmanGroupKeyExchangePacketID packetID = (SSHConstants.DiffieHellmanGroupKeyExchangePacketID)requestPayload.ID;
     traceWriter.WriteLine( "{0} sends {1}: {2}", keyExchangeName, packetID, requestPayload.PreferredGroupSize );

     groupRequestPayload = requestPayload;
    }

    packetIOManager.SendPayload( groupRequestPayload, false );

    DiffieHellmanGroupExchangePrimeAndGeneratorPayload primeAndGeneratorPayload = packetIOManager.ReceivePayload<DiffieHellmanGroupExchangePrimeAndGeneratorPayload>( );

    // The bit length starts from the first nonzero byte, so a leading zero byte, as an mpint may
    // carry, does not inflate the size.
    int primeBitLength = DiffieHellmanGroupKeyExchange.GetBitLength( primeAndGeneratorPayload.SafePrime );

    // For example, with the defaults of 1024 to 4096, a 2048-bit prime passes and a 768-bit prime
    // throws.
    if( ( primeBitLength < minGroupSize ) || ( primeBitLength > maxGroupSize ) )
    {
     throw new SSHKeyExchangeException( "KeyExchange: DiffieHellman received a group prime of " + primeBitLength + " bits, which is outside the requested range of " + minGroupSize + " to " + maxGroupSize + " bits." );
    }

    BigInteger one = new BigInteger( 1 );
    BigInteger safePrime = new BigInteger( primeAndGeneratorPayload.SafePrime );
    // p - 1 is the upper bound used below for the server's value f.
    BigInteger safePrimeMinusOne = safePrime - one;

    // Generate multiplier x (0 < x <= P - 1 / 2 )
    BigInteger x = safePrime - one;
    // The exponent is drawn between 1 and (p - 1) / 2; for p = 23 that is 1 to 11.
    x = x / (BigInteger)2;
    x = DiffieHellmanFixedGroupKeyExchange.GetRandomPositiveNumber( (BigInteger)1, x, random );

    // Calculate public key e
    BigInteger e = DiffieHellmanFixedGroupKeyExchange.CalculatePublicKey( new BigInteger( primeAndGeneratorPayload.Generator ), x, safePrime );

    DiffieHellmanGroupExchangeInitializationPayload initializationPayload = new DiffieHellmanGroupExchangeInitializationPayload( );
    // These bytes are sent and later hashed as an mpint, so both use the same array.
    initializationPayload.E = e.getBytes( );

    SSHConstants.DiffieHellmanGroupKeyExchangePacketID initializationPacketID = (SSHConstants.DiffieHellmanGroupKeyExchangePacketID)initializationPayload.ID;
    traceWriter.WriteLine( "{0} sends {1}", keyExchangeName, initializationPacketID );
    packetIOManager.SendPayload( initializationPayload, false );

    // Wait for the DiffieHellmanGroupExchangeReplyPayload from the server
    DiffieHellmanGroupExchangeReplyPayload replyPayload = packetIOManager.ReceivePayload<DiffieHellmanGroupExchangeReplyPayload>( );

    BigInteger f = new BigInteger( replyPayload.F );

    // f must lie in 1..p-1. For p = 23, values 1 to 22 pass, while 0 and anything from 23 up
    // throw.
    if( f < one )
    {
     throw new SSHKeyExchangeException( "KeyExchange: DiffieHellman received a public key {1} that is < 1. This is invalid.", f );
    }

    if( f > safePrimeMinusOne )
    {
     throw new SSHKeyExchangeException( "KeyExchange: DiffieHellman received a public key {1} that is > 'large safe prime - 1'. This is invalid.", f );
    }

    // Process Public host key
    transportLayerProtocol.HostKeyReceived( publicKeyAlgorithm, replyPayload.ServerPublicHostKey );

    // Calculate the shared secret k
    BigInteger k = DiffieHellmanFixedGroupKeyExchange.CalculateSharedSecret( replyPayload.F, x, safePrime );

    // Set shared secret
    sharedSecret = k.getBytes( );

    // Calculate the exchange hash H
    using( HashAlgorithm hashAlgorithm = keyExchangeAlgorithm.CreateHashAlgorithm( ) )
    {
     // The hash order is: identification strings, both init payloads, host key, min (new form
     // only), preferred, max (new form only), p, g, e, f, then the secret.
     using( CryptoStream cs = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) )
     {
      SSHString.Write( transportLayerProtocol.ClientSSHIdentificationString.GetRawIDString( false ), cs );
      SSHString.Write( transportLayerProtocol.ServerSSHIdentificationString.GetRawIDString( false ), cs );
      SSHString.Write( clientKeyExchangeInitialization.RawData, cs );
      SSHString.Write( serverKeyExchangeInitialization.RawData, cs );
      SSHString.Write( replyPayload.ServerPublicHostKey, cs );

      if( useOldRequestMethod == false )
      {
       SSHUInt32.Write( minGroupSize, cs );
      }

      SSHUInt32.Write( preferredGroupSize, cs );

      if( useOldRequestMethod == false )
      {
       SSHUInt32.Write( maxGroupSize, cs );
      }

      SSHMPInt.Write( primeAndGeneratorPayload.SafePrime, cs );
      SSHMPInt.Write( primeAndGeneratorPayload.Generator, cs );
      SSHMPInt.Write( initializationPayload.E, cs );
      SSHMPInt.Write( replyPayload.F, cs );
      SSHMPInt.Write( sharedSecret, cs );
     }
     // Hash is read only after the CryptoStream above is disposed, because the dispose step
     // finalizes the digest.
     exchangeHash = hashAlgorithm.Hash;
    }

    // Verify the server's signature
    SshPublicKeyPayload serverSSHPublicKey = publicKeyAlgorithm.CreatePublicKeyPayload( );
    // The host key blob is parsed into the public key algorithm's payload, and the verification
    // key is built from it.
    serverSSHPublicKey.ReadPayload( replyPayload.ServerPublicHostKey );

    using( AsymmetricAlgorithm publicKey = publicKeyAlgorithm.CreatePublicKey( serverSSHPublicKey ) )
    {
     AsymmetricSignatureDeformatter signatureDeformatter = publicKeyAlgorithm.CreateSignatureVerifier( publicKey );

     SshSignaturePayload signaturePayload = publicKeyAlgorithm.CreateSignaturePayload( );
     signaturePayload.ReadPayload( replyPayload.Signature );

     using( HashAlgorithm hash = publicKeyAlgorithm.CreateHashAlgorithm( ) )
     {
      // The exchange hash is hashed again with the public key algorithm's own hash, and that
      // digest is what gets verified. The signature bytes come from the parsed payload, while the
      // raw reply signature is what is returned.
      byte[] hashValue = hash.ComputeHash( exchangeHash );

      if( signatureDeformatter.VerifySignature( hashValue, signaturePayload.Signature ) == false )
      {
       throw new SSHInvalidSignatureException( "The signature of the exchange hash received does not match our own signature" );
      }
     }

     exchangeHashSignature = replyPayload.Signature;
    }
   }
   finally
   {
    // Runs on success and on every exception, so neither reply type stays registered after the
    // exchange.
    packetIOManager.RemovePacketPayloadTypes( new byte[] { (byte) SSHConstants.DiffieHellmanGroupKeyExchangePacketID.GroupExchangeReplyPacketID
                                                         , (byte) SSHConstants.DiffieHellmanGroupKeyExchangePacketID.GroupExchangePrimeAndGeneratorPacketID} );
   }
  }

  /// <summary>
  /// Returns the bit length of a big-endian value, with 0 for null or all-zero input. For example,
  /// {0x00, 0x01, 0x00} skips one zero byte, giving (3 - 1 - 1) * 8 = 8 bits, and the leading 0x01
  /// adds 1 for a total of 9.
  /// </summary>
  private static int GetBitLength( byte[] value )
  {
   if( value == null )
   {
    return 0;
   }

   int index = 0;

   while( ( index < value.Length ) && ( value[ index ] == 0 ) )
   {
    index++;
   }

   if( index == value.Length )
   {
    return 0;
   }

   int bits = ( value.Length - index - 1 ) * 8;
   int first = value[ index ];

   while( first != 0 )
   {
    bits++;
    first >>= 1;
   }

   return bits;
  }

  /// <summary>
  /// These defaults are sent in the request and also serve as the accepted prime range.
  /// </summary>
  public const int DefaultMinGroupSize = 1024;
  public const int DefaultPreferredGroupSize = 1024;
  public const int DefaultMaxGroupSize = 4096;

  /// <summary>
  /// Protected fields behind the public properties; they are read only when an exchange starts.
  /// </summary>
  protected bool UseOldRequestMethodInternal;
  protected int MinGroupSizeInternal;

  public bool UseOldRequestMethod
  {
   get
   {
    return this.UseOldRequestMethodInternal;
   }
   set
   {
    this.UseOldRequestMethodInternal = value;
   }
  }

  public int MinGroupSize
  {
   get
   {
    return this.MinGroupSizeInternal;
   }
   set
   {
    this.MinGroupSizeInternal = value;
   }
  }

  protected int PreferredGroupSizeInternal;

  public int PreferredGroupSize
  {
   get
   {
    return this.PreferredGroupSizeInternal;
   }
   set
   {
    this.PreferredGroupSizeInternal = value;
   }
  }

  protected int MaxGroupSizeInternal;

  public int MaxGroupSize
  {
   get
   {
    return this.MaxGroupSizeInternal;
   }
   set
   {
    this.MaxGroupSizeInternal = value;
   }
  }

  /// <summary>
  /// UseOldRequestMethodInternal keeps its default false, so the min/preferred/max request form is
  /// used unless the property is set.
  /// </summary>
  public DiffieHellmanGroupKeyExchange()
  {
   this.MinGroupSizeInternal = DiffieHellmanGroupKeyExchange.DefaultMinGroupSize;
   this.PreferredGroupSizeInternal = DiffieHellmanGroupKeyExchange.DefaultPreferredGroupSize;
   this.MaxGroupSizeInternal = DiffieHellmanGroupKeyExchange.DefaultMaxGroupSize;
  }

  ~DiffieHellmanGroupKeyExchange()
  {
   this.Dispose( false );
  }

  public void Dispose()
  {
   this.Dispose(true);
   GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool explicitDispose)
  {
  }

 }

 /// <summary>
 /// Uses a fixed prime and generator held in static arrays with SHA-1 as the exchange hash. The
 /// whole exchange is delegated to DiffieHellmanFixedGroupKeyExchange.
 /// </summary>
 public class DiffieHellmanGroup14SHA1KeyExchange : ISSHKeyExchangeAlgorithm
 {
  // large prime p (in hexidecimal) 2^2048 - 2^1984 -1 + 2^64 * { [2^1918 * pi] + 124476 }
  public static readonly int[] Group14PrimeNumber = new int[]
  {
   unchecked( (int)0xFFFFFFFF ) , unchecked( (int)0xFFFFFFFF ) , unchecked( (int)0xC90FDAA2 ) , 0x2168C234 , unchecked( (int)0xC4C6628B ) , unchecked( (int)0x80DC1CD1 ) , 0x29024E08 , unchecked( (int)0x8A67CC74 ) ,
   0x020BBEA6 , 0x3B139B22 , 0x514A0879 , unchecked( (int)0x8E3404DD ) , unchecked( (int)0xEF9519B3 ) , unchecked( (int)0xCD3A431B ) , 0x302B0A6D , unchecked( (int)0xF25F1437 ) ,
   0x4FE1356D , 0x6D51C245 , unchecked( (int)0xE485B576 ) , 0x625E7EC6 , unchecked( (int)0xF44C42E9 ) , unchecked( (int)0xA637ED6B ) , 0x0BFF5CB6 , unchecked( (int)0xF406B7ED ) ,
   unchecked( (int)0xEE386BFB ) , 0x5A899FA5 , unchecked( (int)0xAE9F2411 ) , 0x7C4B1FE6 , 0x49286651 , unchecked( (int)0xECE45B3D ) , unchecked( (int)0xC2007CB8 ) , unchecked( (int)0xA163BF05 ) ,
   unchecked( (int)0x98DA4836 ) , 0x1C55D39A , 0x69163FA8 , unchecked( (int)0xFD24CF5F ) , unchecked( (int)0x83655D23 ) , unchecked( (int)0xDCA3AD96 ) , 0x1C62F356 , 0x208552BB ,
   unchecked( (int)0x9ED52907 ) , 0x7096966D , unchecked( (int)0x670C354E ) , 0x4ABC9804 , unchecked( (int)0xF1746C08 ) , unchecked( (int)0xCA18217C ) ,  0x32905E46 , 0x2E36CE3B ,
   unchecked( (int)0xE39E772C ) , unchecked( (int)0x180E8603 ) , unchecked( (int)0x9B2783A2 ) , unchecked( (int)0xEC07A28F ) , unchecked( (int)0xB5C55DF0 ) , 0x6F4C52C9 , unchecked( (int)0xDE2BCBF6 ) , unchecked( (int)0x95581718 ) , 0x3995497C ,
   unchecked( (int)0xEA956AE5 ) , 0x15D22618 , unchecked( (int)0x98FA0510 ) , 0x15728E5A , unchecked( (int)0x8AACAA68 ) , unchecked( (int)0xFFFFFFFF ) , unchecked( (int)0xFFFFFFFF )
  };

  /// <summary>
  /// A one-word array holding the generator 2, in the same int-word form as the prime.
  /// </summary>
  public static readonly int[] SecondOakleyGroupGeneratorNumber = new int[]
  {
   0x02
  };

  #region ISSHKeyExchangeAlgorithm Members

  public HashAlgorithm CreateHashAlgorithm()
  {
   return new SHA1CryptoServiceProvider();
  }

  public void PerformKeyExchange(
    ISSHTransportLayerProtocol transportLayerProtocol,
    SSHPacketIOManager packetIOManager,
    KeyExchangeInitializationPayload clientKeyExchangeInitialization,
    KeyExchangeInitializationPayload serverKeyExchangeInitialization,
    ISSHPublicKeyAlgorithm publicKeyAlgorithm,
    out byte[] sharedSecret,
    out byte[] exchangeHash,
    out byte[] exchangeHashSignature
    )
  {
   RandomNumberGenerator randomNumberGenerator = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;

   // A new fixed-group helper is built for each exchange with the connection's random number
   // generator.
   DiffieHellmanFixedGroupKeyExchange diffieHellmanFixedGroupKeyExchange = new DiffieHellmanFixedGroupKeyExchange(
   DiffieHellmanGroup14SHA1KeyExchange.Group14PrimeNumber,
   DiffieHellmanGroup14SHA1KeyExchange.SecondOakleyGroupGeneratorNumber,
   null,
   randomNumberGenerator );

   // Passing this lets the helper use this class's CreateHashAlgorithm, so the exchange hash is
   // SHA-1.
   diffieHellmanFixedGroupKeyExchange.PerformKeyExchange( this, transportLayerProtocol, packetIOManager, clientKeyExchangeInitialization, serverKeyExchangeInitialization, publicKeyAlgorithm, out sharedSecret, out exchangeHash, out exchangeHashSignature );
  }
  #endregion

  public override string ToString()
  {
   // Returns a fixed algorithm name rather than the type name.
   return "diffie-hellman-group14-sha1";
  }

  #region IDisposable Members

  ~DiffieHellmanGroup14SHA1KeyExchange()
  {
   this.Dispose( false );
  }

  public void Dispose()
  {
   this.Dispose(true);
   GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool explicitDispose)
  {
  }
  #endregion
 }
}
