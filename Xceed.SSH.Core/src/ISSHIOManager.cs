/*
 * Supplies an input and an output stream, and lets the caller shut down reading.
 */
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHIOManager
  {
    Stream InputStream { get; }
    Stream OutputStream { get; }

    void ShutdownRead();
  }
}
