/*
 * Exposes a single string naming a replacement data integrity algorithm.
 */
namespace Xceed.SSH.Protocols
{
  public interface IDataIntegrityAlgorithmOverride
  {
    string DataIntegrityAlgorithmOverride { get; }
  }
}
