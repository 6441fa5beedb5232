/*
 * Lists cipher names as protocol strings together with three ordered arrays. The default lists,
 * one per direction, match in content and order and hold every name defined here, ending with
 * none. The high-security list drops the arcfour names and none.
 */
namespace Xceed.SSH.Core
{
  public static class SSHEncryptionMethods
  {
    #region Public Constants

    public const string TripleDesCbcEncryption = "3des-cbc";
    public const string TripleDesCtrEncryption = "3des-ctr";

    public const string AES256CbcEncryption = "aes256-cbc";
    public const string AES192CbcEncryption = "aes192-cbc";
    public const string AES128CbcEncryption = "aes128-cbc";

    public const string AES256CtrEncryption = "aes256-ctr";
    public const string AES192CtrEncryption = "aes192-ctr";
    public const string AES128CtrEncryption = "aes128-ctr";

    public const string ArcFourEncryption = "arcfour";
    public const string ArcFour128Encryption = "arcfour128";
    public const string ArcFour256Encryption = "arcfour256";

    public const string AES128GcmEncryption = "aes128-gcm";
    public const string AES256GcmEncryption = "aes256-gcm";

    public const string AES128GcmEncryptionOpenSsh = "aes128-gcm@openssh.com";
    public const string AES256GcmEncryptionOpenSsh = "aes256-gcm@openssh.com";

    public const string NoEncryption = "none";

    #endregion

    #region Public Fields

    /// <summary>
    /// AES CBC names come first, then CTR, then the four GCM names with the suffixed pair ahead.
    /// The 3DES, arcfour and none groups follow in that order.
    /// </summary>
    public static readonly string[] DefaultEncryptionMethodsClientToServer = new string[]
		{
			AES128CbcEncryption,
			AES256CbcEncryption,
			AES192CbcEncryption,
			AES128CtrEncryption,
			AES256CtrEncryption,
			AES192CtrEncryption,
            AES128GcmEncryptionOpenSsh,
            AES256GcmEncryptionOpenSsh,
            AES128GcmEncryption,
            AES256GcmEncryption,

            // TripleDES pair
            TripleDesCbcEncryption,
			TripleDesCtrEncryption,

			// ArcFour pair
			ArcFour256Encryption,
			ArcFour128Encryption,
			ArcFourEncryption,

			// no encryption
			NoEncryption
		};

    public static readonly string[] DefaultEncryptionMethodsServerToClient = new string[]
		{
			AES128CbcEncryption,
			AES256CbcEncryption,
			AES192CbcEncryption,
			AES128CtrEncryption,
			AES256CtrEncryption,
			AES192CtrEncryption,
            AES128GcmEncryptionOpenSsh,
            AES256GcmEncryptionOpenSsh,
            AES128GcmEncryption,
            AES256GcmEncryption,

            // TripleDES pair
            TripleDesCbcEncryption,
			TripleDesCtrEncryption,

			// ArcFour pair
			ArcFour256Encryption,
			ArcFour128Encryption,
			ArcFourEncryption,

			// no encryption
			NoEncryption
		};

    #endregion

    /// <summary>
    /// The order here differs from the defaults. GCM comes first with the 256-bit key ahead of 128,
    /// then CTR from 256 down followed by 3des-ctr, then CBC from 256 down followed by 3des-cbc. No
    /// arcfour name and no none entry appear.
    /// </summary>
    public static readonly string[] HighSecurityEncryptionMethods = new string[]
    {
            // Encryption algorithms
            AES256GcmEncryptionOpenSsh,
            AES128GcmEncryptionOpenSsh,
            AES256GcmEncryption,
            AES128GcmEncryption,
            AES256CtrEncryption,
            AES192CtrEncryption,
            AES128CtrEncryption,
            TripleDesCtrEncryption,
            AES256CbcEncryption,
            AES192CbcEncryption,
            AES128CbcEncryption,
            TripleDesCbcEncryption
    };
  }
}
