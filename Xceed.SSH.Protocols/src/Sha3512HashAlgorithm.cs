/*
 * Exposes the SHA3-512 Keccak sponge as a .NET HashAlgorithm: chunks are absorbed as they arrive,
 * HashFinal pads and squeezes 64 bytes, and Initialize resets the sponge so another message can be
 * hashed.
 */
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols
{
  public class Sha3512HashAlgorithm : HashAlgorithm
  {
    private KeccakHash m_keccak;

    public Sha3512HashAlgorithm()
    {
      this.m_keccak = KeccakHash.Sha3_512Fips202;
      // HashSizeValue is in bits: 64 bytes × 8 = 512.
      this.HashSizeValue = this.m_keccak.HashSizeInBytes * 8;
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
      this.m_keccak.Absorb( array, offset, count );
    }

    protected override byte[] HashFinal()
    {
      byte[] output = new byte[ this.m_keccak.HashSizeInBytes ];
      this.m_keccak.Squeeze( output );
      return output;
    }
  }
}
