/*
 * Implements the Keccak-f[1600] sponge behind SHA-3 and SHAKE over a 200-byte state read and
 * written as little-endian 64-bit lanes. Each factory property builds a new instance with the
 * rate, capacity, domain suffix and fixed output length of one variant. Callers absorb input in
 * any number of chunks and then squeeze. The first squeeze applies the padding and blocks further
 * absorbing until Reset. m_stateIndex and blockSize carry the position inside the current rate
 * block between calls, and ComputeHash runs absorb, squeeze and reset in one step.
 */
using System;

namespace Xceed.SSH.Protocols
{
  internal class KeccakHash
  {
    /// <summary>
    /// Rates are in bits, and each one plus the capacity its factory passes makes 1600, e.g.
    /// SHAKE128 1344 + 256.
    /// </summary>
    public const int Shake128Rate = 1344;
    public const int Shake256Rate = 1088;
    public const int Sha3224Rate = 1152;
    public const int Sha3256Rate = 1088;
    public const int Sha3384Rate = 832;
    public const int Sha3512Rate = 576;
    /// <summary>
    /// 1600 bits of state as 25 lanes of 8 bytes; lane (x, y) starts at byte 8 × (x + 5y).
    /// </summary>
    private const int StateLength = 200;

    private int m_hashSizeInBytes;
    private uint rateInBytes;
    private byte delimitedSuffix;
    private byte[] state;
    /// <summary>
    /// Next byte of the current rate block that input is XORed into; it returns to 0 after each
    /// permutation.
    /// </summary>
    private int m_stateIndex;
    /// <summary>
    /// When Absorb returns this equals m_stateIndex, so Squeeze knows where the padding starts;
    /// while squeezing it holds the size of the chunk last copied.
    /// </summary>
    private uint blockSize;
    /// <summary>
    /// True until the first Squeeze; once it is false, Absorb throws.
    /// </summary>
    private bool m_firstSqueeze;

    public static KeccakHash Shake128Fips202
    {
      // SHAKE has no fixed output, so the hash size is -1 and callers must give Squeeze an
      // explicit length.
      get { return new KeccakHash( Shake128Rate, 256, 0x1F, -1 ); }
    }

    public static KeccakHash Shake256Fips202
    {
      get { return new KeccakHash( Shake256Rate, 512, 0x1F, -1 ); }
    }

    public static KeccakHash Sha3_224Fips202
    {
      // 0x06 is the SHA-3 domain suffix and 0x1F the SHAKE one; the last argument is the digest
      // length in bytes (28, 32, 48 or 64 across these factories).
      get { return new KeccakHash( Sha3224Rate, 448, 0x06, 0x1C ); }
    }

    public static KeccakHash Sha3_256Fips202
    {
      get { return new KeccakHash( Sha3256Rate, 512, 0x06, 0x20 ); }
    }

    public static KeccakHash Sha3_384Fips202
    {
      get { return new KeccakHash( Sha3384Rate, 768, 0x06, 0x30 ); }
    }

    public static KeccakHash Sha3_512Fips202
    {
      get { return new KeccakHash( Sha3512Rate, 1024, 0x06, 0x40 ); }
    }

    protected KeccakHash( int rate, int capacity, byte delimitedSuffix, int hashSizeInBytes )
    {
      // Rejects any split that does not total 1600 bits and any rate that is not a whole number of
      // bytes.
      if( ( rate + capacity ) != 1600 || ( ( rate % 8 ) != 0 ) )
        throw new ArgumentOutOfRangeException();

      this.rateInBytes = (uint)( rate / 8 );
      this.delimitedSuffix = delimitedSuffix;
      this.m_hashSizeInBytes = hashSizeInBytes;
      this.state = new byte[ StateLength ];

      this.Reset();
    }

    public int RateBits
    {
      get { return (int)this.rateInBytes * 8; }
    }

    public int RateBytes
    {
      get { return (int)this.rateInBytes; }
    }

    public int HashSizeInBytes
    {
      get { return this.m_hashSizeInBytes; }
    }

    /// <summary>
    /// Zeroes the state and positions so a new message can be absorbed; ComputeHash and the
    /// HashAlgorithm wrappers rely on it between messages.
    /// </summary>
    public void Reset()
    {
      Array.Clear( this.state, 0, StateLength );
      this.m_stateIndex = 0;
      this.blockSize = 0;
      m_firstSqueeze = true;
    }

    /// <summary>
    /// Includes anything absorbed earlier, writes HashSizeInBytes bytes, and resets afterwards so
    /// the instance can be reused.
    /// </summary>
    public void ComputeHash( byte[] input, int inputOffset, int inputLength,
      byte[] output, int outputOffset )
    {
      this.Absorb( input, inputOffset, inputLength );
      this.Squeeze( output, outputOffset );
      this.Reset();
    }

    public void ComputeHash( byte[] input, int inputOffset, int inputLength,
      byte[] output, int outputOffset, int outputLength )
    {
      this.Absorb( input, inputOffset, inputLength );
      this.Squeeze( output, outputOffset, outputLength );
      this.Reset();
    }

    public void Absorb( byte[] input, int offset, int inputLength )
    {
      if( !m_firstSqueeze )
        throw new InvalidOperationException( "Trying to absorb data after the squeeze phase has started." );

      var inputRemainingLength = (uint)inputLength;

      while( inputRemainingLength > 0 )
      {
        uint startIndex = (uint)this.m_stateIndex;
        // Fills up to the end of the rate block or the end of the input, whichever comes first.
        // E.g. rate 136, m_stateIndex 100 and 50 input bytes: blockSize is 136, 36 bytes are XORed
        // and the state is permuted; a second pass XORs the last 14 bytes and leaves m_stateIndex
        // at 14.
        blockSize = Math.Min( inputRemainingLength + startIndex, this.rateInBytes );

        for( int i = 0; this.m_stateIndex < blockSize; this.m_stateIndex++, i++ )
          this.state[ this.m_stateIndex ] ^= input[ offset + i ];

        offset += (int)( blockSize - startIndex );
        inputRemainingLength -= blockSize - startIndex;

        // Only a full block is permuted; a partial block waits for more input or for the padding
        // in Squeeze.
        if( blockSize == this.rateInBytes )
        {
          KeccakF1600_StatePermute( this.state );
          this.blockSize = 0;
          this.m_stateIndex = 0;
        }
      }
    }

    public void Squeeze( byte[] output )
    {
      this.Squeeze( output, 0 );
    }

    public void Squeeze( byte[] output, int offset )
    {
      int length = this.m_hashSizeInBytes;
      this.Squeeze( output, offset, length );
    }

    public void Squeeze( byte[] output, int offset, int length )
    {
      uint outputRemainingLength = (uint)length;

      if( m_firstSqueeze )
      {
        m_firstSqueeze = false;

        // Apply the first parameter of the "pad10*1" function while adding the
        // delimited suffix
        this.state[ this.blockSize ] ^= this.delimitedSuffix;

        // A suffix with its top bit set on the last rate byte would overlap the final 0x80, so the
        // block is permuted first; the 0x06 and 0x1F passed by the factories never take this
        // branch.
        if( ( ( this.delimitedSuffix & 0x80 ) != 0 )
          && ( this.blockSize == ( this.rateInBytes - 1 ) ) )
        {
          KeccakF1600_StatePermute( this.state );
        }

        // See the second parameter of the "pad10*1" function
        this.state[ this.rateInBytes - 1 ] ^= 0x80;
        KeccakF1600_StatePermute( this.state );
      }

      uint outputIndex = 0;

      // Copies at most one rate block per pass from the start of the state and permutes between
      // blocks, but not after the last one. E.g. 200 bytes from SHAKE128 (rate 168) gives 168
      // bytes, a permutation, then 32 bytes. A later call starts reading at state byte 0 again.
      while( outputRemainingLength > 0 )
      {
        this.blockSize = Math.Min( outputRemainingLength, this.rateInBytes );

        Buffer.BlockCopy( this.state, 0, output, offset + (int)outputIndex, (int)this.blockSize );

        outputIndex += this.blockSize;
        outputRemainingLength -= this.blockSize;

        if( outputRemainingLength > 0 )
          KeccakF1600_StatePermute( this.state );
      }
    }

    /// <summary>
    /// Emits numBlocks whole rate blocks as one continuous stream: the first block gets the padding
    /// permutation inside Squeeze, and every later block is preceded by its own permutation. output
    /// must hold numBlocks × RateBytes bytes from offset.
    /// </summary>
    public void SqueezeBlocks( byte[] output, int offset, int numBlocks )
    {
      int length = this.RateBytes;

      for( ; numBlocks > 0; numBlocks-- )
      {
        if( !m_firstSqueeze )
        {
          KeccakF1600_StatePermute( this.state );
        }

        this.Squeeze( output, offset, length );

        offset += length;
      }
    }

    //Load 64 bits from the state array
    private static ulong load64( byte[] state, int offset )
    {
      // Builds the lane from byte 7 down to byte 0, so the byte at offset + 0 ends up in the low 8
      // bits.
      ulong ret = 0;

      for( int i = 7; i >= 0; --i )
      {
        ret <<= 8;
        ret |= state[ offset + i ];
      }

      return ret;
    }

    //Store the 64 bits in the state array
    private static void store64( byte[] state, int offset, ulong u )
    {
      // Writes the low byte first, the inverse of load64.
      for( uint i = 0; i < 8; ++i )
      {
        state[ offset + i ] = (byte)u;
        u >>= 8;
      }
    }

    //XOR the 64 bits in the state array with u
    private static void xor64( byte[] state, int offset, ulong u )
    {
      for( uint i = 0; i < 8; ++i )
      {
        state[ offset + i ] ^= (byte)u;
        u >>= 8;
      }
    }

    private static ulong ROL64( ulong a, byte offset )
    {
      // offset must be 1..63: C# masks a ulong shift count to 6 bits, so 0 would give a ^ a = 0.
      // The callers pass 1 (Theta) and Rho values that are never 0.
      return ( a << offset ) ^ ( a >> ( 64 - offset ) );
    }

    private static ulong i( uint x, byte y )
    {
      // Lane index x + 5y; e.g. lane (2, 3) is index 17, stored at bytes 136..143.
      return x + ( 5 * (uint)y );
    }

    private static ulong readLane( byte[] state, uint x, byte y )
    {
      return load64( state, (int)( 8 * i( x, y ) ) );
    }

    private static void writeLane( byte[] state, uint x, byte y, ulong lane )
    {
      store64( state, (int)( 8 * i( x, y ) ), lane );
    }

    private static void XORLane( byte[] state, uint x, byte y, ulong lane )
    {
      xor64( state, (int)( 8 * i( x, y ) ), lane );
    }

    private static bool LFSR86540( ref byte LFSR )
    {
      // Returns the current low bit, then steps the register: a left shift, plus an XOR with 0x71
      // when the top bit falls out.
      bool result = ( LFSR & 0x01 ) != 0;

      if( ( LFSR & 0x80 ) != 0 )
      {
        // Primitive polynomial over GF(2): x^8+x^6+x^5+x^4+1
        LFSR = (byte)( ( LFSR << 1 ) ^ 0x71 );
      }
      else
      {
        LFSR <<= 1;
      }

      return result;
    }

    private static void KeccakF1600_StatePermute( byte[] state )
    {
      uint round, x, j, t;
      byte y;
      // Seeded once per permutation and stepped 7 times per round, so the round constants come out
      // in order across all 24 rounds.
      byte LFSRstate = 0x01;

      for( round = 0; round < 24; ++round )
      {
        // Theta
        var C = new ulong[ 5 ]; // temporary storage for the five sums

        for( x = 0; x < 5; ++x )
        {
          //compute the parity of the columns
          C[ x ] = readLane( state, x, 0 ) ^ readLane( state, x, 1 ) ^ readLane( state, x, 2 ) ^ readLane( state, x, 3 ) ^ readLane( state, x, 4 );
        }

        for( x = 0; x < 5; ++x )
        {
          // Computes C[x-1] ^ rotl(C[x+1], 1), where (x + 4) % 5 stands for x - 1.
          ulong temp = C[ ( x + 4 ) % 5 ] ^ ROL64( C[ ( x + 1 ) % 5 ], 1 );
          //add the parity to the five lanes in the column
          for( y = 0; y < 5; ++y )
          {
            XORLane( state, x, (byte)y, temp );
          }
        }

        // Rho Pi 
        x = 1;
        y = 0;
        // The walk starts at lane (1, 0) and each step moves to (y, 2x + 3y mod 5). It writes the
        // rotated previous lane there and carries the lane it displaces. The 24 steps visit every
        // lane except (0, 0), which stays in place.
        ulong current = readLane( state, x, y );

        for( t = 0; t < 24; ++t )
        {
          //compute the rotation constant r = (t+1)(t+2)/2
          byte r = (byte)( ( ( t + 1 ) * ( t + 2 ) / 2 ) % 64 );
          // E.g. t = 0: r = 1 and (1, 0) moves to (0, 2), so lane (0, 2) becomes rotl(old lane (1,
          // 0), 1).
          byte Y = (byte)( ( ( 2 * x ) + ( 3 * y ) ) % 5 );
          x = y;
          y = Y;
          ulong temp = readLane( state, x, y );
          writeLane( state, x, y, ROL64( current, r ) );
          current = temp;
        }

        // Chi
        var tempArray = new ulong[ 5 ];

        // Each row is copied first so that every lane's update uses the row's values from before
        // Chi.
        for( y = 0; y < 5; y++ )
        {
          for( x = 0; x < 5; x++ )
            tempArray[ x ] = readLane( state, x, y );

          for( x = 0; x < 5; x++ )
            writeLane( state, x, y, tempArray[ x ] ^ ( ~tempArray[ ( x + 1 ) % 5 ] & tempArray[ ( x + 2 ) % 5 ] ) );
        }

        // Iota

        // The round constant bits are recomputed from the LFSR at each round
        for( j = 0; j < 7; j++ )
        {
          // Across the seven steps, only bits 0, 1, 3, 7, 15, 31 and 63 of lane (0, 0) can change.
          byte bitPosition = (byte)( ( 1 << (byte)j ) - 1 ); //2^j-1
          if( LFSR86540( ref LFSRstate ) )
            XORLane( state, 0, 0, ( (ulong)1 ) << bitPosition );
        }
      }
    }
  }
}
