namespace Xceed.SSH.Core
{
  // Marks the algorithms an SSH algorithm factory creates by name.
  public interface ISSHAlgorithm
  {
  }
}
