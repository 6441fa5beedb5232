/*
 * Wraps a SHAKE128 sponge as a HashAlgorithm whose output length the caller chooses. Chunks are
 * absorbed as they arrive, HashFinal squeezes the requested size, and Initialize then resets the
 * sponge.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Shake128HashAlgorithm : HashAlgorithm
  {
    private KeccakHash m_keccak;

    public Shake128HashAlgorithm( int requestedHashSize )
    {
      this.HashSizeValue = requestedHashSize;
      this.m_keccak = KeccakHash.Shake128Fips202;
    }

    public override void Initialize()
    {
      this.m_keccak.Reset();
    }

    public override bool CanTransformMultipleBlocks
    {
      get { return true; }
    }

    public override bool CanReuseTransform
    {
      get { return true; }
    }

    protected override void HashCore( byte[] array, int offset, int count )
    {
      m_keccak.Absorb( array, offset, count );
    }

    protected override byte[] HashFinal()
    {
      // requestedHashSize is in bits and is truncated to whole bytes, e.g. 256 gives 32 bytes and
      // so does 260.
      int outputNumberOfBytes = this.HashSizeValue / 8;
      byte[] output = new byte[ outputNumberOfBytes ];
      this.m_keccak.Squeeze( output, 0, outputNumberOfBytes );
      return output;
    }
  }
}
