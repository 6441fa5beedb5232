/*
 * Exposes the SHA3-256 Keccak sponge through the .NET HashAlgorithm pattern: HashCore absorbs each
 * chunk, HashFinal pads and squeezes 32 bytes, and Initialize resets the sponge for the next
 * message.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Sha3256HashAlgorithm : HashAlgorithm
  {
    private KeccakHash m_keccak;

    public Sha3256HashAlgorithm()
    {
      this.m_keccak = KeccakHash.Sha3_256Fips202;
      this.HashSizeValue = this.m_keccak.HashSizeInBytes * 8;
    }

    public override void Initialize()
    {
      // Without this reset, HashCore after HashFinal would throw, because Absorb refuses data once
      // squeezing has begun.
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
      byte[] output = new byte[ this.m_keccak.HashSizeInBytes ];
      this.m_keccak.Squeeze( output );
      return output;
    }
  }
}
