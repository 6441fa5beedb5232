/*
 * Adds Weierstrass domain parameters, each held as an int array, plus the AMinus3 flag.
 */
namespace Xceed.SSH.Protocols
{
  public interface WeierstrassEllipticCurve : EllipticCurve
  {
    int[] Prime { get; }
    int[] CoefficientA { get; }
    int[] CoefficientB { get; }
    int[] BasePointGX { get; }
    int[] BasePointGY { get; }
    int[] OrderN { get; }
    int[] CofactorH { get; }
    bool AMinus3 { get; }
  }
}
