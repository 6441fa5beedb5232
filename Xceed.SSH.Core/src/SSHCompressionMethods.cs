/*
 * Names the compression methods as protocol strings. Both default lists offer only "none", so zlib
 * is defined here but absent from either default.
 */
namespace Xceed.SSH.Core
{
  public static class SSHCompressionMethods
  {
    #region Public Constants

    public const string NoCompression = "none";
    public const string ZLibCompression = "zlib";

    #endregion

    #region Public Fields

    public static readonly string[] DefaultCompressionMethodsClientToServer = new string[] { NoCompression };
    public static readonly string[] DefaultCompressionMethodsServerToClient = new string[] { NoCompression };
    #endregion
  }
}
