/*
 * Implements elliptic-curve Diffie-Hellman over short Weierstrass prime curves, with a point
 * struct holding the arithmetic and a class running the exchange. GenerateKeyPair picks a random
 * scalar d, multiplies the curve's base point by it and encodes the result as the client public
 * key. It keeps d and the curve constants in a KeyExchangeData object. ComputeSharedSecret decodes
 * the server point, multiplies it by the same d and returns the product's X coordinate.
 * PerformKeyExchange runs these steps in order over the packet manager, hashes the handshake
 * transcript and verifies the server's signature over that hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Xceed.Utils.Numerics;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  /// <summary>
  /// A curve point whose arithmetic treats a zero X, built here as (0,0), as the point at infinity.
  /// A non-null Z marks Jacobian coordinates, in which the affine point is (X/Z^2, Y/Z^3).
  /// </summary>
  internal struct EllipticCurvePoint
  {
    public BigInteger X;
    public BigInteger Y;
    public BigInteger Z; //null when the point is in affine co-ordinates

    public EllipticCurvePoint( BigInteger x, BigInteger y )
    {
      this.X = x;
      this.Y = y;
      this.Z = null;
    }

    public EllipticCurvePoint( BigInteger x, BigInteger y, BigInteger z )
    {
      this.X = x;
      this.Y = y;
      this.Z = z;
    }

    public EllipticCurvePoint( int[] x, int[] y )
    {
      this.X = new BigInteger( x );
      this.Y = new BigInteger( y );
      this.Z = null;
    }

    /// <summary>
    /// Calls Clear on each coordinate that is set and then drops the reference, leaving all three
    /// null.
    /// </summary>
    public void Clear()
    {
      if( this.X != null )
      {
        this.X.Clear();
        this.X = null;
      }

      if( this.Y != null )
      {
        this.Y.Clear();
        this.Y = null;
      }

      if( this.Z != null )
      {
        this.Z.Clear();
        this.Z = null;
      }
    }

    public static EllipticCurvePoint FromOctetString(
      byte[] octetString,
      int[] coefficientA,
      int[] coefficientB,
      int[] prime )
    {
      return FromOctetString( octetString, 0, octetString.Length, coefficientA, coefficientB, prime );
    }

    /// <summary>
    /// Parses an encoded point from a slice of a buffer. The first byte selects the form: 4 means X
    /// then Y follow, and 2 or 3 means a compressed X whose Y is recovered modulo the curve's prime,
    /// with the parity the header gives. Any other header throws InvalidDataException.
    /// </summary>
    public static EllipticCurvePoint FromOctetString(
      byte[] octetString,
      int octetStringOffset,
      int octetStringLength,
      int[] coefficientA,
      int[] coefficientB,
      int[] prime )
    {
      EllipticCurvePoint p = new EllipticCurvePoint( ( BigInteger )null, null );

      if( octetString == null || octetStringLength == 0
        || ( octetStringLength == 1 && octetString[ octetStringOffset ] == 0 ) )
      {
        //the point at infinity is sometimes represented as a null octet string or 0
        p.X = new BigInteger();
        p.Y = new BigInteger();
        return p;
      }

      // Subtracting 2 maps header bytes 2, 3 and 4 to h = 0, 1 and 2.
      int h = octetString[octetStringOffset] - 2;
      if( h == 2 )
      {
        /**
         * Uncompressed: the x and y co-ordinates follow the header byte
         */
        int xylen = ( octetStringLength - 1 ) / 2;
        // The bytes after the header are split evenly, so a 65-byte encoding gives 32 bytes of X
        // at offset 1 and 32 bytes of Y at offset 33.
        var x = new BigInteger( octetString, octetStringOffset + 1, xylen );
        var y = new BigInteger( octetString, octetStringOffset + 1 + xylen, xylen );
        p.X = x;
        p.Y = y;
      }
      else if( h == 0 || h == 1 )
      {
        var x = new BigInteger( octetString, octetStringOffset + 1, octetStringLength - 1 );
        var a = new BigInteger( coefficientA );
        var b = new BigInteger( coefficientB );
        var n = new BigInteger( prime );

        /**
         * Deduce the y co-ordinate from h and x: the square root of x^3 + a*x + b modulo a prime
         * p with p % 4 == 3 (as every curve here has) is that value to the power (p + 1) / 4, and
         * h is the parity of y.
         */
        var yy = ( x ^ 3 ) + a * x + b;
        yy = yy % n;
        var y = yy.modPow( ( n + 1 ) >> 2, n );

        BigInteger y2;
        if( y.getBit( 0 ) == h )
          y2 = y;
        else
          y2 = n - y;

        p.X = x;
        p.Y = y2;
      }
      else
      {
        throw new System.IO.InvalidDataException( string.Format( "Elliptic curve point header byte is {0} when it should be 2, 3 or 4", h + 2 ) );
      }

      return p;
    }

    /// <summary>
    /// Shared front end of both encoders. It returns a single zero byte when the point is at
    /// infinity (both coordinates null, or either one zero) and null otherwise, which tells the
    /// caller to encode the coordinates itself.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
    static byte[] ToOctetStringCommon( EllipticCurvePoint point, WeierstrassEllipticCurve curve )
    {
      byte[] data = null;
      if( ( point.X == null && point.Y == null ) ||
        ( point.X == 0 || point.Y == 0 ) )
      {
        data = new byte[1]; // single zero byte == point at infinity
      }
      return data;
    }

    /// <summary>
    /// Expects an affine point, since Z is never read.
    /// </summary>
    public static byte[] ToOctetStringUncompressed( EllipticCurvePoint point, WeierstrassEllipticCurve curve )
    {
      var result = ToOctetStringCommon( point, curve );
      if( result != null )
        return result;

      // Each coordinate gets a fixed field as wide as the prime's bit count rounded up to whole
      // bytes. For example, a 521-bit prime gives 65 + 1 = 66 bytes, so the output is 1 + 2*66 =
      // 133 bytes.
      var prime = new BigInteger( curve.Prime );
      var biBits = prime.bitCount();
      var biBytes = biBits >> 3;
      if( ( biBits & 7 ) != 0 )
        biBytes++;

      result = new byte[ 1 /*constant*/ + biBytes * 2 /*x len + y len*/ ];

      result[ 0 ] = 0x04;
      point.X.getBytes( false, result, 1, biBytes );
      point.Y.getBytes( false, result, 1 + biBytes, biBytes );

      return result;
    }

    public static byte[] ToOctetStringCompressed( EllipticCurvePoint point, WeierstrassEllipticCurve curve )
    {
      var result = ToOctetStringCommon( point, curve );
      if( result != null )
        return result;

      var prime = new BigInteger( curve.Prime );
      var biBits = prime.bitCount();
      var biBytes = biBits >> 3;
      if( ( biBits & 7 ) != 0 )
        biBytes++;

      result = new byte[ 1 /*constant*/ + biBytes /*x len */ ];

      // Only X is kept; the header 2 or 3 records whether Y is even or odd so a decoder can pick
      // between the two candidate roots.
      if( point.Y % 2 == 0 )
        result[ 0 ] = 0x02;
      else
        result[ 0 ] = 0x03;

      point.X.getBytes( true, result, 1, biBytes );

      return result;
    }

    public static EllipticCurvePoint ScalarMultiplication(
      int[] x,
      int[] y,
      BigInteger multiplicator,
      int[] prime,
      int[] coefficientA,
      bool aminus3 )
    {
      var basePointX = new BigInteger( x );
      var basePointY = new BigInteger( y );
      var p = new BigInteger( prime );
      var a = new BigInteger( coefficientA );
      var one = new BigInteger( 1L );
      var eight = new BigInteger( 8L );

      return ScalarMultiplication( basePointX, basePointY, multiplicator, p, a, one, eight, aminus3 );
    }

    /// <summary>
    /// Converts the Jacobian result back to affine and throws SSHKeyExchangeException when Z has no
    /// inverse modulo the prime.
    /// </summary>
    public static EllipticCurvePoint ScalarMultiplication(
      BigInteger x,
      BigInteger y,
      BigInteger multiplicator,
      BigInteger prime,
      BigInteger coefficientA,
      BigInteger one,
      BigInteger eight,
      bool aminus3 )
    {
      var result = ScalarMultiplicationRaw( x, y, multiplicator, prime, coefficientA, one, eight, aminus3 );

      if( !EllipticCurvePoint.NormalizePoint( ref result, prime ) )
        throw new SSHKeyExchangeException( "Cannot normalize point after scalar multiplication" );

      return result;
    }

    /// <summary>
    /// Right-to-left double-and-add: at step i, basePoint holds 2^i times the input, and it is
    /// added into the accumulator (which starts at infinity) when bit i is set. For a multiplier of
    /// 5 (binary 101): i=0 adds P and doubles to 2P, i=1 only doubles to 4P, and i=2 adds 4P to
    /// give 5P and skips the doubling. The result may be in Jacobian form.
    /// </summary>
    public static EllipticCurvePoint ScalarMultiplicationRaw(
      BigInteger x,
      BigInteger y,
      BigInteger multiplicator,
      BigInteger prime,
      BigInteger coefficientA,
      BigInteger one,
      BigInteger eight,
      bool aminus3 )
    {
      EllipticCurvePoint basePoint = new EllipticCurvePoint( new BigInteger( x ), new BigInteger( y ) );
      EllipticCurvePoint addedPoint = new EllipticCurvePoint( new BigInteger(), new BigInteger() ); //0
      BigInteger p = prime;
      BigInteger a = coefficientA;
      var m = multiplicator;

      var bitCount = m.bitCount();

      for( int i = 0; i < bitCount; i++ )
      {
        if( m.getBit( i ) == 1 )
          addedPoint = AddPoint3( addedPoint, basePoint, p, a, one, eight, aminus3 );

        if( i + 1 != bitCount ) //no need to perform double on last iteration (no-op)
          basePoint = DoublePoint3( basePoint, p, a, one, eight, aminus3 );
      }

      return addedPoint;
    }

    /// <summary>
    /// Returns false and leaves the point untouched when a coordinate is null or Z^2 or Z^3 has no
    /// inverse modulo p. Otherwise it rewrites the point in affine form with Z cleared.
    /// </summary>
    internal static bool NormalizePoint( ref EllipticCurvePoint a, BigInteger p )
    {
      if( a.Y == 0 ) //return true if the point is at 0
        return true;

      if( a.X == null || a.Y == null )
        return false;

      //x = a.X * (a.Z^-2)
      //y = a.Y * (a.Z^-3)

      if( a.Z == null ) //no need to normalize
        return true; //already normalized

      var z2 = a.Z.modPow( 2, p );
      var z2invmod = z2.modInverse( p );
      if( z2invmod == null )
        return false;

      var x2 = a.X.modMul( z2invmod, p );

      // Z^-3 is taken as the inverse of Z^2 * Z, computed separately from z2invmod.
      var z3invmod = z2.modMul( a.Z, p ).modInverse( p );
      if( z3invmod == null )
        return false;

      var y2 = a.Y.modMul( z3invmod, p );

      a.X = x2;
      a.Y = y2;
      a.Z = null;

      return true;
    }

    public bool IsOnCurve( WeierstrassEllipticCurve curve )
    {
      return IsOnCurve( this.X, this.Y, curve );
    }

    public static bool IsOnCurve( int[] x, int[] y, WeierstrassEllipticCurve curve )
    {
      var p = new BigInteger( x );
      var q = new BigInteger( y );

      return IsOnCurve( p, q, curve );
    }

    internal static bool IsOnCurve( BigInteger x, BigInteger y, WeierstrassEllipticCurve curve )
    {
      var a = new BigInteger( curve.CoefficientA );
      var b = new BigInteger( curve.CoefficientB );
      var p = new BigInteger( curve.Prime );

      return IsOnCurve( x, y, a, b, p );
    }

    /// <summary>
    /// Tests whether y^2 - x^3 - a*x - b is 0 mod p, subtracting each term with modSub so every
    /// intermediate value stays reduced.
    /// </summary>
    internal static bool IsOnCurve( BigInteger x, BigInteger y, BigInteger a, BigInteger b, BigInteger p )
    {
      if( x == 0 )
        return false; //the point at infinity (x == 0 here) is not a valid public key or shared point

      return ( ( ( y.modPow( 2, p ) ).modSub( x.modPow( 3, p ), p ).modSub( a.modMul( x, p ), p ).modSub( b, p ) == 0 ) );
    }

    /// <summary>
    /// Adds two points, each Jacobian or affine. Each point's X and Y are scaled by the other's Z^2
    /// and Z^3 so both share a denominator before comparing. Equal X with equal Y means the same
    /// point, which is doubled instead; equal X with different Y means opposite points, which sum
    /// to infinity.
    /// </summary>
    public static EllipticCurvePoint AddPoint3( EllipticCurvePoint a, EllipticCurvePoint b, BigInteger p, BigInteger curve_a, BigInteger one, BigInteger eight, bool aminus3 )
    {
      if( a.X == 0 ) //a is the point at infinity => 0+B = B
        return b;

      if( b.X == 0 ) //b is the point at infinity => A+0 = A
        return a;

      BigInteger xa, xb;
      BigInteger ya, yb;
      BigInteger za, zb;

      if( b.Z != null )
      {
        za = b.Z.modPow( 2, p );
        xa = a.X.modMul( za, p );
        zb = za.modMul( b.Z, p );
        ya = a.Y.modMul( zb, p );
      }
      else
      {
        xa = new BigInteger( a.X );
        ya = new BigInteger( a.Y );
      }

      if( a.Z != null )
      {
        zb = a.Z.modPow( 2, p );
        xb = b.X.modMul( zb, p );
        za = zb.modMul( a.Z, p );
        yb = b.Y.modMul( za, p );
      }
      else
      {
        xb = new BigInteger( b.X );
        yb = new BigInteger( b.Y );
      }

      if( xa == xb )
      {
        if( ya == yb )
          return DoublePoint3( a, p, curve_a, one, eight, aminus3 ); //performs point double
        else
          return new EllipticCurvePoint( new BigInteger( 0 ), new BigInteger( 0 ) ); //point at infinity
      }

      // With H = xb - xa and r = yb - ya: X3 = r^2 - H^3 - 2*xa*H^2 and Y3 = r*(xa*H^2 - X3) -
      // ya*H^3. Z3 is H times whichever input Z values are present.
      var xd = xb.modSub( xa, p );
      var yd = yb.modSub( ya, p );

      var xd2 = xd.modPow( 2, p );
      var xd3 = xa.modMul( xd2, p );
      var xs2 = xd2.modMul( xd, p );
      var us2 = yd.modPow( 2, p );
      var xc3b = DoubleField( xd3, p );

      //calculate x coordinate
      var xt = us2.modSub( xs2, p );

      var xc = xt.modSub( xc3b, p );

      //calculate y coordinate
      var yac3b = yd.modMul( xd3.modSub( xc, p ), p );
      var yt = ya.modMul( xs2, p );
      var yc = yac3b.modSub( yt, p );

      // calculate z coordinate
      BigInteger zc;
      if( a.Z != null && b.Z != null )
      {
        var zz = a.Z.modMul( b.Z, p );
        zc = xd.modMul( zz, p );
      }
      else if( a.Z != null )
      {
        zc = xd.modMul( a.Z, p );
      }
      else if( b.Z != null )
      {
        zc = xd.modMul( b.Z, p );
      }
      else
      {
        zc = xd;
      }

      return new EllipticCurvePoint( xc, yc, zc );
    }

    /// <summary>
    /// Doubles in Jacobian coordinates with S = 4*X*Y^2 (yd) and slope numerator M (xc): X' = M^2 -
    /// 2S, Y' = M*(S - X') - 8*Y^4 and Z' = 2*Y*Z. A point with Y zero, including the (0,0)
    /// infinity marker, is returned unchanged.
    /// </summary>
    internal static EllipticCurvePoint DoublePoint3( EllipticCurvePoint a, BigInteger p, BigInteger curve_a, BigInteger one, BigInteger eight, bool aminus3 )
    {
      if( a.Y == 0 )
        return a;

      var xx2 = a.Y.modPow( 2, p );
      var yd = DoubleField( DoubleField( a.X.modMul( xx2, p ), p ), p );

      //xc = 3 * x^2 + curve_a * z^4
      BigInteger tmp5, tmp6, xc, tmp1, tmp2;

      // An affine point has Z = 1, so the constant one stands in for Z^2; factoring for a = -3
      // saves a squaring over the general branch.
      if( aminus3 )
      {
        //with curve_a == -3, xc = 3 * (x + z^2) * (x - z^2)
        if( a.Z == null )
          tmp1 = one;
        else
          tmp1 = a.Z.modPow( 2, p );

        var tmp3 = a.X.modAdd( tmp1, p );
        tmp2 = a.X.modSub( tmp1, p );
        tmp5 = tmp3.modMul( tmp2, p );
        tmp6 = TripleField( tmp5, p );
        xc = tmp6;
      }
      else
      {
        // For an affine point Z^4 is 1, so the a*Z^4 term is just the coefficient itself.
        if( a.Z == null )
          tmp5 = new BigInteger( curve_a );
        else
        {
          tmp1 = a.Z.modPow( 2, p );
          tmp2 = tmp1.modPow( 2, p );
          tmp5 = curve_a.modMul( tmp2, p );
        }

        var tmp3 = a.X.modMul( a.X, p );
        tmp6 = TripleField( tmp3, p );
        xc = tmp6.modAdd( tmp5, p );
      }

      //calculate x coordinate
      var dbl2 = DoubleField( yd, p );
      var xs2 = xc.modPow( 2, p );

      var xc2 = xs2.modSub( dbl2, p );

      //calculate yc
      var tmp3_1 = yd.modSub( xc2, p );
      var tmp3_2 = xc.modMul( tmp3_1, p );
      var tmp4_1 = a.Y.modPow( 2, p ).modPow( 2, p );
      var tmp4_2 = tmp4_1.modMul( eight, p );
      var yc2 = tmp3_2.modSub( tmp4_2, p );

      //calculate zc
      BigInteger tmp2_2;
      if( a.Z == null )
        tmp2_2 = new BigInteger( a.Y );
      else
        tmp2_2 = a.Y.modMul( a.Z, p );

      var zc = DoubleField( tmp2_2, p );

      return new EllipticCurvePoint( xc2, yc2, zc );
    }

    /// <summary>
    /// Returns 3a mod p, assuming 0 &lt;= a &lt; p. Since 3a is below 3p, the loop subtracts p at
    /// most twice; for p = 7 and a = 5, 15 becomes 8 and then 1.
    /// </summary>
    internal static BigInteger TripleField( BigInteger a, BigInteger p )
    {
      var d = ( a << 1 ) + a;
      for( ; d >= p; d -= p )
        ;
      return d;
    }

    /// <summary>
    /// Returns 2a mod p with a single subtraction, which is enough only while 0 &lt;= a &lt; p. For
    /// p = 7 and a = 5, 10 - 7 gives 3.
    /// </summary>
    internal static BigInteger DoubleField( BigInteger a, BigInteger p )
    {
      var d = ( a << 1 );
      return d < p ? d : d - p;
    }
  }

  /// <summary>
  /// Holds only the curve, with per-exchange secrets kept in the KeyExchangeData returned by
  /// GenerateKeyPair, so one instance can serve several exchanges.
  /// </summary>
  public class EllipticCurveDiffieHellmanKeyExchange : ISSHKeyExchangeAlgorithm, ISSHHybridKeyExchange
  {
    WeierstrassEllipticCurve m_ellipticCurve;

    public EllipticCurveDiffieHellmanKeyExchange( WeierstrassEllipticCurve ellipticCurve )
    {
      if( ellipticCurve == null )
        throw new ArgumentNullException( "ellipticCurve" );

      m_ellipticCurve = ellipticCurve;
    }

    ~EllipticCurveDiffieHellmanKeyExchange()
    {
      this.Dispose( false );
    }

    public void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool explicitDispose )
    {
    }

    public override string ToString()
    {
      return base.ToString() + "/" + m_ellipticCurve.ToString();
    }

    /// <summary>
    /// Picks the hash from the curve's HashingSize in bits: up to 256 gives SHA-256, up to 384
    /// gives SHA-384, and anything larger gives SHA-512 (521 selects SHA-512). The caller owns and
    /// disposes the returned object.
    /// </summary>
    public HashAlgorithm CreateHashAlgorithm()
    {
      HashAlgorithm hashAlgorithm = null;

      int hashingSize = m_ellipticCurve.HashingSize;

      if( hashingSize <= 256 )
        hashAlgorithm = new SHA256CryptoServiceProvider();
      else if( hashingSize > 256 && hashingSize <= 384 )
        hashAlgorithm = new SHA384CryptoServiceProvider();
      else if( hashingSize > 384 )
        hashAlgorithm = new SHA512CryptoServiceProvider();

      return hashAlgorithm;
    }

    /// <summary>
    /// Draws the private scalar d between 1 and n - 1, where n is the curve order, then computes Q
    /// = d*G. The returned KeyExchangeData carries d and the curve constants and must be passed to
    /// ComputeSharedSecret for the same exchange.
    /// </summary>
    public void GenerateKeyPair( RandomNumberGenerator random, out byte[] publicKey, out ISSHKeyExchangeData keyExchangeData )
    {
      KeyExchangeData data = new KeyExchangeData();
      keyExchangeData = data;

      data.one = new BigInteger( 1L );
      var maxNumberGenerated = new BigInteger( m_ellipticCurve.OrderN ) - data.one;

      //make sure the number is not 0
      data.d = DiffieHellmanFixedGroupKeyExchange.GetRandomPositiveNumber( 1, maxNumberGenerated, random );

      //RFC restriction
      if( data.d > maxNumberGenerated )
        throw new SSHKeyExchangeException( "The local public key is invalid (multiplier > group order - 1)" );

      data.p = new BigInteger( m_ellipticCurve.Prime );
      data.a = new BigInteger( m_ellipticCurve.CoefficientA );

      data.aminus3 = m_ellipticCurve.AMinus3;

      data.eight = new BigInteger( 8 );

      var basePointX = new BigInteger( m_ellipticCurve.BasePointGX );
      var basePointY = new BigInteger( m_ellipticCurve.BasePointGY );

      // ScalarMultiplication returns affine coordinates, which both the curve check and the
      // encoder rely on.
      var result = EllipticCurvePoint.ScalarMultiplication( basePointX, basePointY, data.d, data.p, data.a, data.one, data.eight, data.aminus3 );

      if( !result.IsOnCurve( m_ellipticCurve ) )
        throw new SSHKeyExchangeException( "The local public key is invalid (not on the elliptic curve)" );

      //uncompressed encoding, see section 2.3.3 of http://www.secg.org/sec1-v2.pdf
      publicKey = EllipticCurvePoint.ToOctetStringUncompressed( result, m_ellipticCurve );
    }

    public int ReplyExpectedLength
    {
      get
      {
        //dynamic size depending on curve
        return -1;
      }
    }

    /// <summary>
    /// Byte length derived from the curve's hash size in bits, so 256 gives 32.
    /// </summary>
    public int SharedSecretFixedLength
    {
      get
      {
        return m_ellipticCurve.HashingSize / 8;
      }
    }

    /// <summary>
    /// Rejects the server point if it is off the curve, multiplies it by the local d and returns
    /// the X coordinate of the product. keyExchangeData must come from GenerateKeyPair on this
    /// class, because any other type fails the cast.
    /// </summary>
    public void ComputeSharedSecret( byte[] publicKey, byte[] reply, int replyOffset, int replyLength, ISSHKeyExchangeData keyExchangeData, out byte[] sharedSecret )
    {
      KeyExchangeData data = (KeyExchangeData)keyExchangeData;
      EllipticCurvePoint replyPoint = EllipticCurvePoint.FromOctetString( reply, replyOffset, replyLength, m_ellipticCurve.CoefficientA, m_ellipticCurve.CoefficientB, m_ellipticCurve.Prime );

      if( !replyPoint.IsOnCurve( m_ellipticCurve ) )
        throw new SSHKeyExchangeException( "The server public key is invalid (not on the elliptic curve)" );

      EllipticCurvePoint point = EllipticCurvePoint.ScalarMultiplication( replyPoint.X, replyPoint.Y,
        data.d, data.p, data.a, data.one, data.eight, data.aminus3 );
      if( !point.IsOnCurve( m_ellipticCurve ) )
        throw new SSHKeyExchangeException( "The shared secret is invalid (not on the elliptic curve)" );

      sharedSecret = point.X.getBytes();
    }

    /// <summary>
    /// Runs one client-side exchange: generate and send Q_C, then receive the reply carrying host
    /// key K_S, Q_S and a signature. It then derives the secret, hashes the transcript and verifies
    /// the signature against K_S.
    /// </summary>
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
      var rng = transportLayerProtocol.ConnectionManager.UtilityManager.RandomNumberGenerator;
      // Message number 31 is registered so the reply parses into its payload type, and the finally
      // block unregisters it even when a step throws.
      packetIOManager.AddPacketPayloadType<EllipticCurveDiffieHellmanKeyExchangeReplyPayload>( 31 );
      var tw = transportLayerProtocol.ConnectionManager.TraceWriter;
      var name = GetType().Name;

      try
      {
        byte[] publicKey;
        ISSHKeyExchangeData keyExchangeData;
        this.GenerateKeyPair( rng, out publicKey, out keyExchangeData );

        EllipticCurveDiffieHellmanKeyExchangeInitializationPayload keyExchangeInitialization = new EllipticCurveDiffieHellmanKeyExchangeInitializationPayload();
        keyExchangeInitialization.Q_C = publicKey;
        packetIOManager.SendPayload( keyExchangeInitialization );

        EllipticCurveDiffieHellmanKeyExchangeReplyPayload reply = packetIOManager.ReceivePayload<EllipticCurveDiffieHellmanKeyExchangeReplyPayload>();

        transportLayerProtocol.HostKeyReceived( publicKeyAlgorithm, reply.K_S );
        var replyBuf = reply.Q_S;

        this.ComputeSharedSecret( publicKey, replyBuf, 0, replyBuf.Length, keyExchangeData, out sharedSecret );

        using( var hashAlgorithm = ( (ISSHKeyExchangeAlgorithm)this ).CreateHashAlgorithm() )
        {
          // The transcript is hashed by writing through a CryptoStream into Stream.Null. Fields go
          // in a fixed order: both identification strings, both KEXINIT payloads, the host key,
          // Q_C, Q_S, then the secret as an mpint. Reordering any field changes the hash.
          using( var stream = new CryptoStream( Stream.Null, hashAlgorithm, CryptoStreamMode.Write ) )
          {
            SSHString.Write( transportLayerProtocol.ClientSSHIdentificationString.GetRawIDString( false ), stream );
            SSHString.Write( transportLayerProtocol.ServerSSHIdentificationString.GetRawIDString( false ), stream );
            SSHString.Write( clientKeyExchangeInitialization.RawData, stream );
            SSHString.Write( serverKeyExchangeInitialization.RawData, stream );
            SSHString.Write( reply.K_S, stream );

            SSHString.Write( keyExchangeInitialization.Q_C, stream );
            SSHString.Write( reply.Q_S, stream );

            SSHMPInt.Write( sharedSecret, stream );
          }

          // Read only after the CryptoStream is disposed, because disposing flushes the final
          // block and completes the hash.
          exchangeHash = hashAlgorithm.Hash;
        }

        // The server's signature over the exchange hash must verify with its host key before it is
        // handed back to the caller.
        if( !DiffieHellmanFixedGroupKeyExchange.VerifySignature( publicKeyAlgorithm, reply.K_S, reply.Signature, exchangeHash ) )
          throw new SSHInvalidSignatureException( "The signature of the exchange hash received does not match our own signature" );

        exchangeHashSignature = reply.Signature;
      }
      finally
      {
        packetIOManager.RemovePacketPayloadTypes( 31 );
      }
    }

    /// <summary>
    /// Per-exchange state: d is the private scalar, p and a are the curve's prime and coefficient,
    /// and one and eight are constants reused by the point arithmetic. aminus3 selects the a = -3
    /// doubling path.
    /// </summary>
    private class KeyExchangeData : ISSHKeyExchangeData
    {
      public BigInteger d;
      public BigInteger p;
      public BigInteger a;
      public BigInteger one;
      public BigInteger eight;
      public bool aminus3;
    }
  }
}
