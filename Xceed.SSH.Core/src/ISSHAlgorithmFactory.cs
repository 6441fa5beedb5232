/*
 * Generic factory that builds an instance of T from an algorithm name string.
 */
namespace Xceed.SSH.Core
{
  public interface ISSHAlgorithmFactory<T>
  {
    T Create( string algorithmName );
  }
}
