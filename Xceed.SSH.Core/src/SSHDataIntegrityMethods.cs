/*
 * Defines the message-authentication algorithm names as protocol strings, along with three ordered
 * arrays of them. The two default lists, one per direction, are identical, and a shorter list
 * holds the high-security choices. Because the fields are static readonly, only the array
 * references are fixed. An element written by any code changes that list for every later reader.
 */
namespace Xceed.SSH.Core
{
  public static class SSHDataIntegrityMethods
  {
    #region Public Constants

    public const string HmacSHA1DataIntegrity = "hmac-sha1";
    public const string HmacSHA196DataIntegrity = "hmac-sha1-96";
    public const string HmacSHA2256DataIntegrity = "hmac-sha2-256";
    public const string HmacSHA225696DataIntegrity = "hmac-sha2-256-96";
    public const string HmacSHA2512DataIntegrity = "hmac-sha2-512";
    public const string HmacMD5DataIntegrity = "hmac-md5";
    public const string HmacMD596DataIntegrity = "hmac-md5-96";
    public const string NoDataIntegrity = "none";
    public const string HmacSHA2256EtmDataIntegrity = "hmac-sha2-256-etm@openssh.com";
    public const string HmacSHA2512EtmDataIntegrity = "hmac-sha2-512-etm@openssh.com";
    public const string HmacSHA1EtmDataIntegrity = "hmac-sha1-etm@openssh.com";

    #endregion

    #region Public Fields

    /// <summary>
    /// The order runs from hmac-sha1 through the SHA-2 and etm forms to the MD5 pair, with "none"
    /// as the last entry. The server-to-client list below repeats this order exactly.
    /// </summary>
    public static readonly string[] DefaultDataIntegrityMethodsClientToServer = new string[]
        {
            HmacSHA1DataIntegrity,
            HmacSHA196DataIntegrity,
            HmacSHA2256DataIntegrity,
            HmacSHA2256EtmDataIntegrity,
            HmacSHA2512EtmDataIntegrity,
            HmacSHA1EtmDataIntegrity,
            HmacSHA225696DataIntegrity,
            HmacSHA2512DataIntegrity,
            HmacMD5DataIntegrity,
            HmacMD596DataIntegrity,
            NoDataIntegrity
        };

    public static readonly string[] DefaultDataIntegrityMethodsServerToClient = new string[]
        {
            HmacSHA1DataIntegrity,
            HmacSHA196DataIntegrity,
            HmacSHA2256DataIntegrity,
            HmacSHA2256EtmDataIntegrity,
            HmacSHA2512EtmDataIntegrity,
            HmacSHA1EtmDataIntegrity,
            HmacSHA225696DataIntegrity,
            HmacSHA2512DataIntegrity,
            HmacMD5DataIntegrity,
            HmacMD596DataIntegrity,
            NoDataIntegrity
        };

    #endregion

    /// <summary>
    /// Keeps only the full-length SHA-1 and SHA-2 names, with the etm forms first. The -96
    /// truncated forms, both MD5 names and none are left out.
    /// </summary>
    public static readonly string[] HighSecurityDataIntegrityMethods = new string[]
    {
            HmacSHA2256EtmDataIntegrity,
            HmacSHA2512EtmDataIntegrity,
            HmacSHA1EtmDataIntegrity,
            HmacSHA2256DataIntegrity,
            HmacSHA2512DataIntegrity,
            HmacSHA1DataIntegrity,
    };
  }
}
