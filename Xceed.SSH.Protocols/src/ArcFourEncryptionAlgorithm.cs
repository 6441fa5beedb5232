using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Xceed.SSH.Protocols
{
  // arcfour (RFC 4253): the RC4 keystream with a 128-bit key. ArcFour128 and ArcFour256 (RFC 4345)
  // take their own key size and discard the first 1536 keystream bytes.
  public class ArcFourEncryptionAlgorithm : PadSymetricEncryptionAlgorithmBase
  {
    protected Int32 DiscardInternal;

    public ArcFourEncryptionAlgorithm()
    : this( 128, 0 )
    {
    }

    protected ArcFourEncryptionAlgorithm( Int32 keySize, Int32 discard )
    : base( keySize, 64 ) // BlockSize = 64 bits, the SSH packet alignment for a stream cipher
    {
      this.DiscardInternal = discard;
    }

    protected override PadKeystream GenerateKeystream( Byte[] key, Byte[] iv )
    {
      ArcFourKeystream keystream = new ArcFourKeystream( key );
      for( Int32 i = 0; i < this.DiscardInternal; i++ )
        keystream.NextByte();
      return keystream;
    }

    #region Object Overrides
    public override string ToString()
    {
      return "arcfour";
    }
    #endregion

    protected class ArcFourKeystream : PadKeystream
    {
      protected RC4Engine m_engine = new RC4Engine();

      public ArcFourKeystream( Byte[] key )
      {
        m_engine.Init( true, new KeyParameter( key ) );
      }

      public override Byte NextByte()
      {
        return m_engine.ReturnByte( 0 );
      }

      public override void Dispose()
      {
        m_engine.Reset();
      }
    }
  }
} // namespace Xceed.SSH.Protocols
