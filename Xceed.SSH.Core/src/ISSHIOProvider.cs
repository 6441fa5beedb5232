/*
 * Transport for a connection. It exposes input and output streams with a settable input buffer
 * size, and connects given an SSHConnectionManager. PrepareException takes the exception by ref,
 * so an implementation can replace it.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHIOProvider
  {
    Stream InputStream { get; }
    Stream OutputStream { get; }
    int InputStreamBufferSize { get; set; }

    void DoConnect( SSHConnectionManager connectionManager );
    void DoDisconnect();

    void PrepareException( ref Exception exception, string format, params object[] args );

    string ToString();
  }
}
