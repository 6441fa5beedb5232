/*
 * The arbitrary-precision integer the key exchanges and public-key algorithms compute with. It
 * holds a non-negative or negative value in a System.Numerics.BigInteger; int[] values are
 * big-endian 32-bit words and byte[] values big-endian unsigned bytes, as the curve and key
 * constants are written.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.Utils.Numerics
{
  public class BigInteger
  {
    /// <summary>
    /// The whole state; operators build new instances, and only Clear and genRandomBits change an
    /// existing one.
    /// </summary>
    private System.Numerics.BigInteger m_value;

    /// <summary>
    /// The default value is zero.
    /// </summary>
    public BigInteger()
    {
    }

    public BigInteger( long value )
    {
      m_value = value;
    }

    /// <summary>
    /// Copies the struct value, so clearing either instance later leaves the other unchanged.
    /// </summary>
    public BigInteger( BigInteger value )
    {
      m_value = value.m_value;
    }

    /// <summary>
    /// Each word is split into four bytes, most significant first, and the result is never
    /// negative: { 1, 0 } gives 2^32, and { -1 } gives 4294967295, not -1.
    /// </summary>
    public BigInteger( int[] words )
    {
      byte[] data = new byte[ words.Length * 4 ];
      for( int i = 0; i < words.Length; i++ )
      {
        data[ i * 4 ] = ( byte )( words[ i ] >> 24 );
        data[ i * 4 + 1 ] = ( byte )( words[ i ] >> 16 );
        data[ i * 4 + 2 ] = ( byte )( words[ i ] >> 8 );
        data[ i * 4 + 3 ] = ( byte )words[ i ];
      }
      m_value = FromBytes( data, 0, data.Length );
    }

    public BigInteger( byte[] data )
      : this( data, 0, data.Length )
    {
    }

    public BigInteger( byte[] data, int offset, int count )
    {
      m_value = FromBytes( data, offset, count );
    }

    private BigInteger( System.Numerics.BigInteger value )
    {
      m_value = value;
    }

    /// <summary>
    /// Reverses the big-endian bytes into little-endian order, with an extra zero top byte so
    /// System.Numerics reads them as positive: { 0xFF } becomes { 0xFF, 0x00 }, which is 255, not
    /// -1. A count of zero gives zero.
    /// </summary>
    private static System.Numerics.BigInteger FromBytes( byte[] data, int offset, int count )
    {
      byte[] littleEndian = new byte[ count + 1 ];
      for( int i = 0; i < count; i++ )
        littleEndian[ i ] = data[ offset + count - 1 - i ];
      return new System.Numerics.BigInteger( littleEndian );
    }

    /// <summary>
    /// C# % keeps the sign of the dividend, so a negative remainder gets the modulus added once,
    /// giving a value in [0, modulus) for a positive modulus: -3 mod 7 is -3 % 7 = -3, then 4.
    /// </summary>
    private static System.Numerics.BigInteger Mod( System.Numerics.BigInteger value, BigInteger modulus )
    {
      System.Numerics.BigInteger result = value % modulus.m_value;
      return result.Sign < 0 ? result + modulus.m_value : result;
    }

    /// <summary>
    /// Lets callers mix longs into expressions, as in x + 1.
    /// </summary>
    public static implicit operator BigInteger( long value ) { return new BigInteger( value ); }

    public static BigInteger operator +( BigInteger a, BigInteger b ) { return new BigInteger( a.m_value + b.m_value ); }
    public static BigInteger operator -( BigInteger a, BigInteger b ) { return new BigInteger( a.m_value - b.m_value ); }
    public static BigInteger operator *( BigInteger a, BigInteger b ) { return new BigInteger( a.m_value * b.m_value ); }
    public static BigInteger operator /( BigInteger a, BigInteger b ) { return new BigInteger( a.m_value / b.m_value ); }
    /// <summary>
    /// Unlike the mod methods, this keeps the dividend's sign: -3 % 7 is -3.
    /// </summary>
    public static BigInteger operator %( BigInteger a, BigInteger b ) { return new BigInteger( a.m_value % b.m_value ); }
    public static BigInteger operator <<( BigInteger a, int shift ) { return new BigInteger( a.m_value << shift ); }
    public static BigInteger operator >>( BigInteger a, int shift ) { return new BigInteger( a.m_value >> shift ); }

    // Raises to a power: the curve code writes x cubed as ( x ^ 3 ).
    public static BigInteger operator ^( BigInteger a, int exponent ) { return new BigInteger( System.Numerics.BigInteger.Pow( a.m_value, exponent ) ); }

    /// <summary>
    /// The object casts stop these checks from calling this operator again; two nulls are equal and
    /// one null is unequal, whereas the relational operators below dereference both sides and throw
    /// on null.
    /// </summary>
    public static bool operator ==( BigInteger a, BigInteger b )
    {
      if( ( object )a == null || ( object )b == null )
        return ( object )a == ( object )b;
      return a.m_value == b.m_value;
    }

    public static bool operator !=( BigInteger a, BigInteger b ) { return !( a == b ); }
    public static bool operator <( BigInteger a, BigInteger b ) { return a.m_value < b.m_value; }
    public static bool operator >( BigInteger a, BigInteger b ) { return a.m_value > b.m_value; }
    public static bool operator <=( BigInteger a, BigInteger b ) { return a.m_value <= b.m_value; }
    public static bool operator >=( BigInteger a, BigInteger b ) { return a.m_value >= b.m_value; }

    /// <summary>
    /// Only another BigInteger with the same value is equal; a boxed long of the same number is
    /// not, because the as cast yields null.
    /// </summary>
    public override bool Equals( object obj )
    {
      BigInteger other = obj as BigInteger;
      return ( object )other != null && other.m_value == m_value;
    }

    public override int GetHashCode()
    {
      return m_value.GetHashCode();
    }

    public override string ToString()
    {
      return m_value.ToString();
    }

    // Sets the value to zero, so a secret does not outlive its use.
    public void Clear()
    {
      m_value = System.Numerics.BigInteger.Zero;
    }

    /// <summary>
    /// Counts the bit length of the magnitude by shifting right until zero: 5 (binary 101) gives 3,
    /// -5 also 3, and 0 gives 0.
    /// </summary>
    public int bitCount()
    {
      int bits = 0;
      for( System.Numerics.BigInteger v = System.Numerics.BigInteger.Abs( m_value ); !v.IsZero; v >>= 1 )
        bits++;
      return bits;
    }

    /// <summary>
    /// Keeps the low 64 bits and casts; if bit 63 of them is set, the cast throws
    /// OverflowException. Negative values hit this too, since -1 masks to 2^64 - 1.
    /// </summary>
    public long LongValue()
    {
      return ( long )( m_value & ulong.MaxValue );
    }

    /// <summary>
    /// Reducing the base with Mod first keeps the result in [0, modulus) even for a negative base;
    /// a zero modulus throws DivideByZeroException.
    /// </summary>
    public BigInteger modPow( BigInteger exponent, BigInteger modulus )
    {
      return new BigInteger( System.Numerics.BigInteger.ModPow( Mod( m_value, modulus ), exponent.m_value, modulus.m_value ) );
    }

    /// <summary>
    /// Index 0 is the least significant bit: for 6 (binary 110), getBit( 1 ) is 1 and getBit( 0 )
    /// is 0.
    /// </summary>
    public int getBit( int index )
    {
      return ( m_value >> index ).IsEven ? 0 : 1;
    }

    /// <summary>
    /// The exact sum is reduced afterwards, so neither operand has to be reduced first; modSub and
    /// modMul work the same way, so 2 modSub 5 mod 7 is -3, then 4.
    /// </summary>
    public BigInteger modAdd( BigInteger other, BigInteger modulus )
    {
      return new BigInteger( Mod( m_value + other.m_value, modulus ) );
    }

    public BigInteger modMul( BigInteger other, BigInteger modulus )
    {
      return new BigInteger( Mod( m_value * other.m_value, modulus ) );
    }

    public BigInteger modSub( BigInteger other, BigInteger modulus )
    {
      return new BigInteger( Mod( m_value - other.m_value, modulus ) );
    }

    /// <summary>
    /// Extended Euclid, tracking only this value's coefficient; at the end r0 is the gcd, and
    /// anything but 1 throws. For 3 mod 7, the (r, t) pairs run (7, 0), (3, 1), (1, -2), (0, 7), so
    /// r0 is 1 and Mod( -2, 7 ) gives 5, since 3 * 5 = 15 = 1 mod 7.
    /// </summary>
    public BigInteger modInverse( BigInteger modulus )
    {
      System.Numerics.BigInteger r0 = modulus.m_value, r1 = Mod( m_value, modulus );
      System.Numerics.BigInteger t0 = 0, t1 = 1;
      while( !r1.IsZero )
      {
        System.Numerics.BigInteger q = r0 / r1;
        System.Numerics.BigInteger r = r0 - q * r1; r0 = r1; r1 = r;
        System.Numerics.BigInteger t = t0 - q * t1; t0 = t1; t1 = t;
      }
      if( !r0.IsOne )
        throw new ArithmeticException( "No inverse exists for this modulus." );
      return new BigInteger( Mod( t0, modulus ) );
    }

    // The integer square root, rounded down.
    public BigInteger sqrt()
    {
      // Zero and negative values both yield zero.
      if( m_value.Sign <= 0 )
        return new BigInteger();
      // The start 2^ceil(bits/2) is at least the root, so Newton steps only decrease and stop at
      // the first that does not. For 10: bits 4, x = 4, y = ( 4 + 2 ) / 2 = 3, then y = ( 3 + 3 )
      // / 2 = 3, which is not below 3, so the result is 3.
      System.Numerics.BigInteger x = System.Numerics.BigInteger.One << ( ( bitCount() + 1 ) / 2 );
      while( true )
      {
        System.Numerics.BigInteger y = ( x + m_value / x ) >> 1;
        if( y >= x )
          return new BigInteger( x );
        x = y;
      }
    }

    // Replaces the value with a random one of at most the given number of bits.
    public void genRandomBits( int bits, RandomNumberGenerator random )
    {
      // Rounds up to whole bytes, then masks the top byte to the leftover bits: for 12 bits, 2
      // bytes and mask 0x0F, so the value is below 4096. For 0 bits the value is zero, and it is
      // never negative.
      byte[] data = new byte[ ( bits + 7 ) / 8 ];
      random.GetBytes( data );
      if( ( bits & 7 ) != 0 )
        data[ 0 ] &= ( byte )( ( 1 << ( bits & 7 ) ) - 1 );
      m_value = FromBytes( data, 0, data.Length );
    }

    // Big-endian bytes, with a leading zero when the top bit is set, as an SSH mpint needs.
    public byte[] getBytes()
    {
      return getBytes( true );
    }

    /// <summary>
    /// ToByteArray gives minimal little-endian two's complement, including a 0x00 byte when the top
    /// bit is set; false drops that byte. So 128 gives { 00, 80 } or { 80 }, and zero stays { 00 }
    /// either way because of the length check.
    /// </summary>
    public byte[] getBytes( bool keepSignByte )
    {
      byte[] littleEndian = m_value.ToByteArray();
      int length = littleEndian.Length;
      if( !keepSignByte && length > 1 && littleEndian[ length - 1 ] == 0 )
        length--;
      byte[] result = new byte[ length ];
      for( int i = 0; i < length; i++ )
        result[ i ] = littleEndian[ length - 1 - i ];
      return result;
    }

    // Writes the value right-aligned into a field of count bytes, zero-padded on the left.
    public void getBytes( bool keepSignByte, byte[] buffer, int offset, int count )
    {
      // The value must fit in count bytes; 255 into four bytes gives 00 00 00 FF.
      byte[] data = getBytes( false );
      Array.Clear( buffer, offset, count );
      Buffer.BlockCopy( data, 0, buffer, offset + count - data.Length, data.Length );
    }
  }
}
