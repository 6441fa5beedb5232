/*
 * Describes the curve named "nistp256" to the Weierstrass curve code. Fixed int arrays for the
 * prime, coefficients a and b, base point coordinates, order and cofactor are exposed through
 * read-only properties. Default lazily creates one shared instance. The properties return the
 * static arrays themselves rather than copies, so every user of the curve sees the same arrays,
 * and callers must not modify their elements.
 */
namespace Xceed.SSH.Protocols
{
  using System.Diagnostics;

  [DebuggerStepThrough()]
  public class EllipticCurveNistP256 : WeierstrassEllipticCurve, EllipticCurve
  {
    // Static members

    private static readonly int[] p = new int[] { -1, 1, 0, 0, 0, -1, -1, -1 };
    private static readonly int[] a = new int[] { -1, 1, 0, 0, 0, -1, -1, -4 };
    private static readonly int[] b = new int[] { 1522939352, -1439001625,
      -1276396203, 1989707452, 1696401072, -866930442, 1003371582, 668098635 };
    private static readonly int[] GX = new int[] { 1796723186, -517193145,
      -121837851, 1671708914, 1996717441, 770388896, -190760635, -661077354 };
    private static readonly int[] GY = new int[] { 1340293858, -31817829,
      -1897403574, 2081398294, 734933847, 1798397646, -877248408, 935285237 };
    private static readonly int[] n = new int[] { -1, 0, -1, -1, -1125713235,
      -1491624316, -205927742, -60611247 };
    private static readonly int[] h = new int[] { 1 };

    /// <summary>
    /// Stays null until Default is first read; every later read returns that same instance.
    /// </summary>
    private static WeierstrassEllipticCurve mg_default = null;
    public static WeierstrassEllipticCurve Default
    {
      get
      {
        if (mg_default == null)
        {
          mg_default = new EllipticCurveNistP256();
        }

        return mg_default;
      }
    }

    // Public methods

    public override string ToString()
    {
      // Returns the curve name, so formatting the curve shows "nistp256".
      return Name;
    }

    // Properties

    public string Name
    {
      get { return "nistp256"; }
    }

    public int HashingSize
    {
      // Fixed at 256 for this curve.
      get { return 256; }
    }

    public int[] Prime
    {
      get { return p; }
    }

    public int[] CoefficientA
    {
      get { return a; }
    }

    public int[] CoefficientB
    {
      get { return b; }
    }

    public int[] BasePointGX
    {
      get { return GX; }
    }

    public int[] BasePointGY
    {
      get { return GY; }
    }

    public int[] OrderN
    {
      get { return n; }
    }

    public int[] CofactorH
    {
      get { return h; }
    }

    public bool AMinus3
    {
      // Always true for this curve.
      get { return true; }
    }
  }
}
