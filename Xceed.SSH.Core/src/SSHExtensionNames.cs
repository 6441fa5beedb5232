/*
 * Shared string constants for SSH extension names, so every comparison uses one spelling. For
 * example, server-sig-algs names the server's public key signature algorithms.
 */
namespace Xceed.SSH.Core
{
  public static class SSHExtensionNames
  {
    public const string ServerPublicKeySignatureAlgorithms = "server-sig-algs";
    public const string DelayCompression = "delay-compression";
    public const string NoFlowControl = "no-flow-control";
    public const string Elevation = "elevation";
    public const string GlobalRequestsOk = "global-requests-ok";
  }
}
