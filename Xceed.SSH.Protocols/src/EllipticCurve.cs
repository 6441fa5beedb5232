/*
 * Declares the minimal contract an elliptic curve exposes: a name and a hashing size.
 */
namespace Xceed.SSH.Protocols
{
  public interface EllipticCurve
  {
    string Name { get; }

    int HashingSize { get; }
  }
}
