/*
 * Implements the ssh-dss public key algorithm on top of its own DSA class. Wire payloads are cast
 * to their DSS types, and their P, Q, G and Y or X values are re-encoded through BigInteger into
 * DSAParameters. Those are imported into a new XceedDSACryptoServiceProvider, which does the
 * modular arithmetic for signing and verifying itself. The signature formatter and deformatter
 * wrap that provider with SHA-1, matching CreateHashAlgorithm.
 */
using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
	public class SshDssPublicKeyAlgorithm : ISSHPublicKeyAlgorithm
	{
    /// <summary>
    /// SHA-1 here must stay in step with the "SHA1" names given to the formatter and deformatter
    /// below.
    /// </summary>
    public HashAlgorithm CreateHashAlgorithm()
    {
      return new SHA1CryptoServiceProvider();
    }

    // Conversion
    public AsymmetricAlgorithm CreatePublicKey( SshPublicKeyPayload publicKeyPayload )
    {
      // A payload of another type throws InvalidCastException; nothing here wraps that exception.
      SshDssPublicKeyPayload sshDssPublicKeyPayload = (SshDssPublicKeyPayload)publicKeyPayload;

      byte[] prime = sshDssPublicKeyPayload.P;
      byte[] subGroupOrder = sshDssPublicKeyPayload.Q;
      byte[] generator = sshDssPublicKeyPayload.G;
      byte[] publicKey = sshDssPublicKeyPayload.Y;
      
      return this.CreatePublicKey( prime, subGroupOrder, generator, publicKey );
    }
    
    public AsymmetricAlgorithm CreatePublicKey( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] publicKey )
    {
      // Each call builds a new provider, so keys from separate calls share no state.
      XceedDSACryptoServiceProvider dsaCryptoServiceProvider = new XceedDSACryptoServiceProvider( this );
      DSAParameters dsaParameters = this.CreatePublicKeyParameters( prime, subGroupOrder, generator, publicKey );

      dsaCryptoServiceProvider.ImportParameters( dsaParameters );

      return dsaCryptoServiceProvider;
    }

    /// <summary>
    /// P, Q and G come from the public payload and only X comes from the private payload, so Y is
    /// left unset.
    /// </summary>
    public AsymmetricAlgorithm CreatePrivateKey( SshPublicKeyPayload publicKeyPayload, SshPrivateKeyPayload privateKeyPayload )
    {
      SshDssPublicKeyPayload sshDssPublicKeyPayload = (SshDssPublicKeyPayload)publicKeyPayload;
      SshDssPrivateKeyPayload sshDssPrivateKeyPayload = (SshDssPrivateKeyPayload)privateKeyPayload;

      byte[] prime = sshDssPublicKeyPayload.P;
      byte[] subGroupOrder = sshDssPublicKeyPayload.Q;
      byte[] generator = sshDssPublicKeyPayload.G;
      byte[] privateKey = sshDssPrivateKeyPayload.DssPrivateKey;

      return this.CreatePrivateKey( prime, subGroupOrder, generator, privateKey );
    }

    public AsymmetricAlgorithm CreatePrivateKey( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] privateKey )
    {
      XceedDSACryptoServiceProvider dsaCryptoServiceProvider = new XceedDSACryptoServiceProvider( this );
      DSAParameters dsaParameters = this.CreatePrivateKeyParameters( prime, subGroupOrder, generator, privateKey );

      dsaCryptoServiceProvider.ImportParameters( dsaParameters );

      return dsaCryptoServiceProvider;
    }

    // Signature transforms
    public AsymmetricSignatureFormatter CreateSignatureFormatter( AsymmetricAlgorithm key )
    {
      // DSASignatureFormatter hands the hash to the key's CreateSignature, so for keys made here,
      // signing runs through XceedDSACryptoServiceProvider below.
      DSASignatureFormatter dsaSignatureFormatter = new DSASignatureFormatter( key );
      dsaSignatureFormatter.SetHashAlgorithm( "SHA1" );
      return dsaSignatureFormatter;
    }

    public AsymmetricSignatureDeformatter CreateSignatureVerifier( AsymmetricAlgorithm key )
    {
      // In the same way, verification ends in VerifySignature below.
      DSASignatureDeformatter dsaSignatureDeformatter = new DSASignatureDeformatter( key );
      dsaSignatureDeformatter.SetHashAlgorithm( "SHA1" );
      return dsaSignatureDeformatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshDssPublicKeyPayload();
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      return new SshDssPrivateKeyPayload();
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      return new SshDssSignaturePayload();
    }

    public override string ToString()
    {
      return "ssh-dss";
    }
		/// <summary>
		/// Each byte array is parsed into a BigInteger and written back with getBytes( false ).
		/// Only P is size-checked, and a P above 4096 bits throws NotSupportedException.
		/// </summary>
		protected DSAParameters CreatePublicKeyParameters( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] publicKey )
		{
			DSAParameters dsaParameters = new DSAParameters();

			BigInteger bigInteger = new BigInteger( prime );
			int bitCount = bigInteger.bitCount();
			if( bitCount > 4096 )
			{
        throw new NotSupportedException( String.Format(
          "The server's DSS public host key's 'prime' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.",
          bitCount,
          4096 ) );
			}
			dsaParameters.P = bigInteger.getBytes( false );

			bigInteger = new BigInteger( subGroupOrder );
			bitCount = bigInteger.bitCount();
			dsaParameters.Q = bigInteger.getBytes( false );

			bigInteger = new BigInteger( generator );
			bitCount = bigInteger.bitCount();
			dsaParameters.G = bigInteger.getBytes( false );

			bigInteger = new BigInteger( publicKey );
			bitCount = bigInteger.bitCount();
			dsaParameters.Y = bigInteger.getBytes( false );

			return dsaParameters;
		}

		/// <summary>
		/// This is the same conversion as the public version, but it fills X in place of Y.
		/// </summary>
		protected DSAParameters CreatePrivateKeyParameters( byte[] prime, byte[] subGroupOrder, byte[] generator, byte[] privateKey )
		{
			DSAParameters dsaParameters = new DSAParameters();

			BigInteger bigInteger = new BigInteger( prime );
			int bitCount = bigInteger.bitCount();
			if( bitCount > 4096 )
			{
				throw new NotSupportedException( String.Format(
				  "The server's DSS public host key's 'prime' parameter is {0} bits. The .NET class System.Security.Cryptography.DSACryptoServiceProvider cannot support a value larger than {1} bits.",
				  bitCount,
				  4096 ) );
			}
			dsaParameters.P = bigInteger.getBytes( false );

			bigInteger = new BigInteger( subGroupOrder );
			bitCount = bigInteger.bitCount();
			dsaParameters.Q = bigInteger.getBytes( false );

			bigInteger = new BigInteger( generator );
			dsaParameters.G = bigInteger.getBytes( false );

			bigInteger = new BigInteger( privateKey );
			dsaParameters.X = bigInteger.getBytes( false );

			return dsaParameters;
		}

		/// <summary>
		/// DSA implementation that does its own BigInteger arithmetic. It holds the domain values
		/// and keys set by ImportParameters, plus a random generator created on first signing.
		/// </summary>
		public class XceedDSACryptoServiceProvider : DSA
 	  {
      protected SshDssPublicKeyAlgorithm SshDssPublicKeyAlgorithmInternal;
      protected RandomNumberGenerator RandomInternal = null;

			/// <summary>
			/// Declares 512 to 3072 bits in steps of 64. ImportParameters sets KeySizeValue
			/// directly, and the base class does not check that field against this list.
			/// </summary>
			static private readonly KeySizes[] m_legalKeySizes = new KeySizes[] 
			{
				new KeySizes( 512, 3072, 64 )  
			};

      /// <summary>
      /// Each stays null until ImportParameters supplies the matching value; J is only passed
      /// through.
      /// </summary>
      private BigInteger m_G;
      private BigInteger m_J;
      private BigInteger m_P;
      private BigInteger m_Q;
      private BigInteger m_X;
      private BigInteger m_Y;

      public XceedDSACryptoServiceProvider( SshDssPublicKeyAlgorithm sshDssPublicKeyAlgorithm )
      {
        this.SshDssPublicKeyAlgorithmInternal = sshDssPublicKeyAlgorithm;

        this.LegalKeySizesValue = m_legalKeySizes;
      }

      /// <summary>
      /// The random generator is disposed and Clear() is called on each non-null BigInteger before
      /// base.Dispose.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
        if( this.RandomInternal != null )
        {
          this.RandomInternal.Dispose();
          this.RandomInternal = null;
        }

				if( m_G != null )
					m_G.Clear();

        if( m_J != null )
          m_J.Clear();

        if( m_P != null )
          m_P.Clear();

        if( m_Q != null )
          m_Q.Clear();

        if( m_X != null )
          m_X.Clear();

        if( m_Y != null )
          m_Y.Clear();

        base.Dispose( disposing );
      }

      public override string KeyExchangeAlgorithm
      {
        get
        {
          // Null, since this class offers signing and verification but no key exchange.
          return null;
        }
      }

      public override string SignatureAlgorithm
      {
        get
        {
          return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
        }
      }

      // Signature creation
      public override byte[] CreateSignature( byte[] hash )
      {
        // The roles differ from the names: random holds the per-signature nonce, and k holds the
        // hash as a number.
        BigInteger k;
        BigInteger random = new BigInteger();
        BigInteger r;
        BigInteger s;

        while( true )
        {
          // The generator is created on first use and kept until Dispose.
          if( this.RandomInternal == null )
          {
            this.RandomInternal = new RNGCryptoServiceProvider();
          }

          int bitCount = m_Q.bitCount();

          // Draws bitCount(q) random bits and redraws until the value lies in 1..q-1; for example,
          // with a 160-bit q, any draw of 0 or of at least q is redrawn.
          do
          {
            random.genRandomBits( bitCount, this.RandomInternal );
          }
          while( ( random <= 0 ) || ( random >= m_Q ) );

          // r = (g^nonce mod p) mod q; a zero r restarts the loop with a new nonce.
          r = ( m_G.modPow( random, m_P ) % m_Q );

          if( r != 0 )
          {
            k = new BigInteger( hash );

            // s = nonce^-1 * (hash + x*r) mod q. The inverse exists because the nonce lies in
            // 1..q-1 and q is prime in DSA. A zero s also restarts the loop.
            random = ( random.modInverse( m_Q ) * ( k + ( m_X * r ) ) );
            s = ( random % m_Q );

            if( s != 0 )
              break;
          }
        }

        // r and s each take the full width of q (20 bytes for a 160-bit q), zero-padded on the left.
        int size = ( m_Q.bitCount() + 7 ) / 8;

        // r fills bytes 0..size-1 and s fills bytes size..2*size-1.
        byte[] signature = new byte[ 2 * size ];
        r.getBytes( false, signature, 0, size );
        s.getBytes( false, signature, size, size );

        return signature;
      }

      public override DSAParameters ExportParameters( bool includePrivateParameters )
      {
        // Only values that were imported are exported, and X is included only when
        // includePrivateParameters is true.
        DSAParameters dsaParameters = new DSAParameters();

				if( m_G != null )
					dsaParameters.G = m_G.getBytes( false );
        if( m_J != null )
          dsaParameters.J = m_J.getBytes( false );
        if( m_P != null )
          dsaParameters.P = m_P.getBytes( false );
        if( m_Q != null )
          dsaParameters.Q = m_Q.getBytes( false );
        if( includePrivateParameters && m_X != null )
          dsaParameters.X = m_X.getBytes( false );
        if( m_Y != null )
          dsaParameters.Y = m_Y.getBytes( false );

        return dsaParameters;
      }

      public override void ImportParameters( DSAParameters parameters )
      {
        // A null field leaves the current value unchanged, so an import merges with earlier values
        // rather than replacing them.
        if( parameters.G != null )
          m_G = new BigInteger( parameters.G );
        if( parameters.J != null )
          m_J = new BigInteger( parameters.J );
        if( parameters.P != null )
        {
          m_P = new BigInteger( parameters.P );
          // KeySize follows the bit count of P; for example, a 1024-bit P gives a KeySize of 1024.
          this.KeySizeValue = m_P.bitCount();
        }
        if( parameters.Q != null )
          m_Q = new BigInteger( parameters.Q );
        if( parameters.X != null )
          m_X = new BigInteger( parameters.X );
        if( parameters.Y != null )
          m_Y = new BigInteger( parameters.Y );
      }

      public override bool VerifySignature( byte[] hash, byte[] signature )
      {
        // An odd length cannot be split into equal r and s halves, so it throws
        // SSHInvalidSignatureException instead of returning false.
        int length = signature.Length;
        if( ( length & 1 ) != 0 )
        {
          throw new SSHInvalidSignatureException( "The DSS signature's length is an odd number: '{0}'. It should be an even number.", length );
        }

        length = ( length / 2 );

        // Each half is copied after one leading zero byte. A 40-byte signature gives two 21-byte
        // arrays, holding r from bytes 0..19 and s from bytes 20..39.
        byte[] rs = new byte[length + 1];
        byte[] ss = new byte[length + 1];

        for( int index = 0; index < length; index++ )
        {
          rs[index + 1] = signature[index];
          ss[index + 1] = signature[index + length];
        }

        BigInteger r = new BigInteger( rs );
        BigInteger s = new BigInteger( ss );

        // Values outside 1..q-1 fail verification outright.
        if( ( r <= 0 ) || ( r >= m_Q ) )
        {
          return false;
        }

        if( ( s <= 0 ) || ( s >= m_Q ) )
        {
          return false;
        }

        // c = s^-1 mod q. The next two lines form hash*c mod q and r*c mod q, the two exponents
        // that DSA verification uses.
        BigInteger c = new BigInteger( s.modInverse( m_Q ) );
        BigInteger H_m_c_p__m_q_c = new BigInteger( new BigInteger( hash ) * c % m_Q );
        BigInteger r_c = new BigInteger( r * c % m_Q );

        // The same variables are reused for g^(hash*c) mod p and y^(r*c) mod p.
        H_m_c_p__m_q_c = m_G.modPow( H_m_c_p__m_q_c, m_P );
        r_c = m_Y.modPow( r_c, m_P );

        // The signature is valid when (product mod p) mod q equals r.
        return( new BigInteger( H_m_c_p__m_q_c * r_c % m_P % m_Q ) == r );
      }
    }
	}
} // namespace Xceed.SSH.Protocols
