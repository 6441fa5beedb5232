/*
 * Computes a fixed 114-byte SHAKE256 digest with its own Keccak over 25 ulong lanes, separate from
 * KeccakHash. HashCore only appends input to a memory stream. HashFinal hands the whole message to
 * Sha3Raw, which absorbs full 136-byte blocks, pads and absorbs the remainder, then squeezes into
 * m_hashValue. Sha3Raw starts each call with a new state array, so earlier messages do not affect
 * the result, and Initialize only empties the stream.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Xceed.SSH.Protocols
{
  public class Shake256HashAlgorithm : HashAlgorithm
  {
    private MemoryStream m_stream;
    private int m_outputNumberOfBytes;
    private byte[] m_hashValue;

    public Shake256HashAlgorithm()
    {
      this.m_outputNumberOfBytes = 114;
      // Holds one 136-byte rate block, enough for the 114-byte output in a single squeeze pass;
      // Sha3Raw writes a whole block here before trimming.
      this.m_hashValue = new byte[136];
      this.m_stream = new MemoryStream();
    }

    public override void Initialize()
    {
      this.m_stream.SetLength( 0 );
    }

    public override bool CanTransformMultipleBlocks
    {
      get { return false; }
    }

    /// <summary>
    /// rateInWords is the rate in 64-bit words, suffix the domain suffix byte and outputLength the
    /// output length in bytes; HashFinal passes 17 (136 bytes), 0x1F and 114.
    /// </summary>
    private byte[] Sha3Raw( byte[] array, int rateInWords, int suffix, int outputLength )
    {
      int blockSizeInBytes = 8 * rateInWords;
      ulong[] stateArray = new ulong[ 25 ];
      int offset = 0;

      /* for each complete block (where the full r_b bits of r_b have been xored, go.. */
      int fullBlockCount = array.Length / blockSizeInBytes;

      // E.g. for a 300-byte message, two full blocks (272 bytes) are absorbed here and 28 bytes
      // remain for the padded block.
      for( int i = 0; i < fullBlockCount; i++ )
      {
        /* ..load its bits into the first words of a state array, and..*/
        ReinterpretToWordsAndXOr( stateArray, array, offset, Math.Min( blockSizeInBytes, array.Length - offset ) );
        offset += blockSizeInBytes;
        /* ..derive a new state by running KECCAK_p over it.*/
        Sha3Transform( stateArray );
      }

      // spill the rest here in an uncomplete block
      var paddedBlock = new byte[ blockSizeInBytes ];

      // The padded block is absorbed even when the message ends on a block boundary; it then holds
      // only padding, so an empty message gives a block that starts with the suffix.
      Array.Copy( array, offset, paddedBlock, 0, array.Length - offset );

      /* then add the appropriate suffix string ..*/
      int nb = array.Length - offset;
      // The suffix goes right after the last message byte (index 28 in the 300-byte example); if
      // it lands on byte 135, the 0x80 below merges into the same byte.
      paddedBlock[ nb ] = (byte)suffix;
      /* .. and run the padding..*/
      paddedBlock[ paddedBlock.Length - 1 ] |= 0x80;

      // padding here is only on the uncomplete block
      ReinterpretToWordsAndXOr( stateArray, paddedBlock, 0, paddedBlock.Length );
      Sha3Transform( stateArray );

      /* The first r_b bits of Z are available: add them to the stored hash to make it permenant */
      int j = 0; // To know until were we have hash the array of bytes

      // Each pass writes rateInWords words (136 bytes) and then permutes; for an outputLength of 114
      // the loop runs once, as j jumps from 0 to 136.
      while( j < outputLength )
      {
        j = ReinterpretToOctets( m_hashValue, j, stateArray, 0, rateInWords ); // It returns he index new location in the output array
        Sha3Transform( stateArray );
      }

      // Copied out so the caller does not share the reused m_hashValue buffer.
      var hashValue = new byte[ outputLength ];
      Array.Copy( m_hashValue, 0, hashValue, 0, outputLength );

      return hashValue;
    }

    protected override void HashCore( byte[] array, int offset, int count )
    {
      m_stream.Write( array, offset, count );
    }

    protected override byte[] HashFinal()
    {
      var message = m_stream.ToArray();
      return Sha3Raw( message, 17, 0x1F, m_outputNumberOfBytes );
    }

    private static ulong RotateLeft( ulong x, int b )
    {
      // rotationConstants[0] is 0: C# masks the shift count to 6 bits, so x >> 64 is x and the OR
      // returns x unchanged.
      return ( ( x << b ) | ( x >> ( 64 - b ) ) );
    }

    /// <summary>
    /// Runs the 24 Keccak-f[1600] rounds in place on lanes indexed x + 5y; the constant tables are
    /// read by round number or by lane index.
    /// </summary>
    private static void Sha3Transform( ulong[] state )
    {
      //round constants
      ulong[] KeccakRoundConstants = new ulong[] {   0x0000000000000001L, 0x0000000000008082L, 
                                 0x800000000000808AL, 0x8000000080008000L, 0x000000000000808BL, 
                                 0x0000000080000001L, 0x8000000080008081L, 0x8000000000008009L, 
                                 0x000000000000008AL, 0x0000000000000088L, 0x0000000080008009L, 
                                 0x000000008000000AL, 0x000000008000808BL, 0x800000000000008BL, 
                                 0x8000000000008089L, 0x8000000000008003L, 0x8000000000008002L, 
                                 0x8000000000000080L, 0x000000000000800AL, 0x800000008000000AL, 
                                 0x8000000080008081L, 0x8000000000008080L, 0x0000000080000001L, 
                                 0x8000000080008008L
                             };
      //rotation constants
      int[] rotationConstants = new int[] { 0, 1, 62, 28, 27, 36, 44, 6, 55, 20, 3, 10, 43, 25, 39, 41, 45, 15, 21, 8, 18, 2, 61, 56, 14 };
      //pi position
      int[] piLane = { 1, 6, 9, 22, 14, 20, 2, 12, 13, 19, 23, 15, 4, 24, 21, 8, 16, 5, 3, 18, 17, 11, 7, 10 };

      for( int round = 0; round < 24; round++ )
      {
        // getting theta value
        var u64temp = new ulong[ 5 ];  //temporary storage for the five sums
        var C = new ulong[ 5 ];
        ulong temp = 0;

        for( int i = 0; i < 25; i++ ) // Calculating columns
        {
          u64temp[ i % 5 ] ^= state[ i ]; // Compute the parity of the columns:
        }

        for( int i = 0; i < 5; i++ ) //Getting values for theta
        {
          // For column i, XORs the parity of column i - 1 (written (i + 4) % 5) with the parity of
          // column i + 1 rotated by 1.
          C[ i ] = u64temp[ ( i + 4 ) % 5 ] ^ RotateLeft( u64temp[ ( i + 1 ) % 5 ], 1 );
        }

        for( int i = 0; i < 25; i++ ) // Xoring theta to state to create theta
        {
          // i % 5 is the column x of lane i.
          state[ i ] ^= C[ i % 5 ];
        }

        // Rho
        for( int i = 0; i < 25; i++ ) // Shifting the state bit rolling the bits > 64 bits around to the beginning (a modolus of 64 / 64 bits in 64 bit C# long)
        {
          state[ i ] = RotateLeft( state[ i ], rotationConstants[ i ] );
        }

        // Pi
        temp = state[ piLane[ 0 ] ];

        // Moves each lane of the piLane chain one place back, and the first lane's saved value
        // wraps to the last slot; this permutes the 24 lanes other than 0.
        for( int i = 0; i < piLane.Length - 1; i++ )
        {
          state[ piLane[ i ] ] = state[ piLane[ i + 1 ] ];
        }

        state[ piLane[ piLane.Length - 1 ] ] = temp;

        // Chi
        for( int i = 0; i < 25; i += 5 )
        {
          // The first two lanes are repeated at the end so that x[j + 1] and x[j + 2] wrap around
          // the row without a modulo.
          var x = new ulong[] { state[ i ], state[ i + 1 ], state[ i + 2 ], state[ i + 3 ], state[ i + 4 ], state[ i ], state[ i + 1 ] };

          for( int j = 0; j < 5; j++ )
          {
            state[ i + j ] = x[ j ] ^ ( ~x[ j + 1 ] & x[ j + 2 ] );
          }
        }

        // Iota

        state[ 0 ] = state[ 0 ] ^ KeccakRoundConstants[ round ];
      }
    }

    /* XORs the little-endian 64-bit words read from the input into the first words of the state */
    static void ReinterpretToWordsAndXOr( ulong[] s, byte[] b, int offset, int count )
    {
      // Only whole 8-byte words are used; both callers pass 136 bytes, i.e. 17 words.
      int numberOfWordsInBlock = count / 8;

      for( int i = 0; i < numberOfWordsInBlock; i++ )
      {
        ulong x = BitConverter.ToUInt64( b, offset + 8 * i );

        s[ i ] ^= x;
      }
    }

    /* Writes the 64-bit words as octets in the output array starting at outputOffset,
     * and returns the position following the last octet written */
    static int ReinterpretToOctets( byte[] output, int outputOffset, ulong[] w, int offset, int count )
    {
      // Each word is written in BitConverter's machine byte order, 8 bytes at a time, so output
      // needs 8 × count bytes of room from outputOffset.
      int i = outputOffset;

      for( int j = 0; j < count; j++ )
      {
        byte[] arr_b = BitConverter.GetBytes( w[ offset + j ] );

        Array.Copy( arr_b, 0, output, i, arr_b.Length );
        i += arr_b.Length;
      }

      return i;
    }
  }
}
