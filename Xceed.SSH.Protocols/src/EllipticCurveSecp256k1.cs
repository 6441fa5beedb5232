namespace Xceed.SSH.Protocols
{
  public class EllipticCurveSecp256k1 : WeierstrassEllipticCurve
  {
    public string Name
    {
      get
      {
        return "1.3.132.0.10";
      }
    }

    // Hashing size
    public int HashingSize
    {
      get
      {
        return 256;
      }
    }

    // The prime field modulus (in RFC6090's section 3 terms, the equation's p).
    // 0xFFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFE FFFFFC2F
    public int[] Prime
    {
      get
      {
        return p;
      }
    }

    // The coefficients for the curve equation. These should have the correct
    // value of p subtracted, if appropriate (in RFC6090's section 3 terms, the
    // equation's a and b). If AMinus3 is true, there's a further requirement
    // that a + 3 = 0 (mod p).
    // 0x00000000 00000000 00000000 00000000 00000000 00000000 00000000 00000000.
    public int[] CoefficientA
    {
      get
      {
        return a;
      }
    }
    // 0x00000000 00000000 00000000 00000000 00000000 00000000 00000000 00000007
    public int[] CoefficientB
    {
      get
      {
        return b;
      }
    }

    // The x co-ordinate of the base point G.
    // 0x79BE667E F9DCBBAC 55A06295 CE870B07 029BFCDB 2DCE28D9 59F2815B 16F81798
    public int[] BasePointGX
    {
      get
      {
        return GX;
      }
    }

    // The y co-ordinate of the base point G.
    // 0x483ADA77 26A3C465 5DA4FBFC 0E1108A8 FD17B448 A6855419 9C47D08F FB10D4B8
    public int[] BasePointGY
    {
      get
      {
        return GY;
      }
    }

    // The order of the base point G.
    // 0xFFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFE BAAEDCE6 AF48A03B BFD25E8C D0364141
    public int[] OrderN
    {
      get
      {
        return n;
      }
    }

    // The cofactor of the curve.
    public int[] CofactorH
    {
      get
      {
        return h;
      }
    }

    // a + 3 = 0 (mod p)
    public bool AMinus3
    {
      get
      {
        return false;
      }
    }

    public static WeierstrassEllipticCurve Default
    {
      get
      {
        if( mg_default == null )
          mg_default = new EllipticCurveSecp256k1();

        return mg_default;
      }
    }

    public override string ToString()
    {
      return this.Name;
    }

    // The prime field modulus (in RFC6090's section 3 terms, the equation's p).
    // 0xFFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFE FFFFFC2F
    private static readonly int[] p = new int[] { -1, -1, -1, -1, -1, -1, -2, -977 };
    // The coefficients for the curve equation. These should have the correct
    // value of p subtracted, if appropriate (in RFC6090's section 3 terms, the
    // equation's a and b). If AMinus3 is true, there's a further requirement
    // that a + 3 = 0 (mod p).
    // 0x00000000 00000000 00000000 00000000 00000000 00000000 00000000 00000000
    private static readonly int[] a = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
    // 0x00000000 00000000 00000000 00000000 00000000 00000000 00000000 00000007
    private static readonly int[] b = new int[] { 0, 0, 0, 0, 0, 0, 0, 7 };

    // The x co-ordinate of the base point G.
    // 0x79BE667E F9DCBBAC 55A06295 CE870B07 029BFCDB 2DCE28D9 59F2815B 16F81798
    private static readonly int[] GX = new int[] {
            2042521214,
            -102974548,
            1436574357,
            -830010617,
            43777243,
            768485593,
            1509065051,
            385357720
        };
    // The y co-ordinate of the base point G.
    // 0x483ADA77 26A3C465 5DA4FBFC 0E1108A8 FD17B448 A6855419 9C47D08F FB10D4B8
    private static readonly int[] GY = new int[] {
            1211816567,
            648266853,
            1571093500,
            235997352,
            -48778168,
            -1501211623,
            -1673015153,
            -82783048
        };
    // The order of the base point G.
    // 0xFFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFE BAAEDCE6 AF48A03B BFD25E8C D0364141
    private static readonly int[] n = new int[] {
            -1,
            -1,
            -1,
            -2,
            -1162945306,
            -1354194885,
            -1076732276,
            -801750719
        };
    // The cofactor of the curve.
    private static readonly int[] h = new int[] { 1 };

    private static WeierstrassEllipticCurve mg_default = null;
  }
}
