/*
 * Describes a server host key for display: its algorithm name, its key size taken from parsing the
 * key blob with that algorithm, and MD5 or SHA-256 fingerprints of the raw bytes. Fingerprints
 * come either as byte arrays or as colon-separated hex strings, and the string forms hash through
 * the byte overloads and then reformat BitConverter output.
 */
using System;
using System.Security.Cryptography;

namespace Xceed.SSH.Protocols {
  public static class SSHHostKeyUtils {
    public static string GetHostKeyType( ISSHPublicKeyAlgorithm publicKeyAlgorithm ) {
      if( publicKeyAlgorithm == null )
        return "<unknown>";

      return publicKeyAlgorithm.ToString( );
    }

    /// <summary>
    /// Parses the blob into the algorithm's payload, builds the public key and reads its KeySize;
    /// -1 stands for a null argument or any failure along the way.
    /// </summary>
    public static int GetHostKeyLength( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey ) {
      int keyLen = -1;

      if( publicKeyAlgorithm == null || hostKey == null )
        return keyLen;

      try {
        SshPublicKeyPayload keyPayload = publicKeyAlgorithm.CreatePublicKeyPayload( );
        keyPayload.ReadPayload( hostKey );

        using( AsymmetricAlgorithm key = publicKeyAlgorithm.CreatePublicKey( keyPayload ) ) {
          keyLen = key.KeySize;
        }
      } catch { // | Ignore exceptions: don't want any problems with this
        keyLen = -1;
      }

      return keyLen;
    }

    public static byte[] GetHostKeyMD5Fingerprint( byte[] hostKey ) {
      if( hostKey != null )
        return GetHostKeyMD5Fingerprint( hostKey, 0, hostKey.Length );

      return null;
    }

    /// <summary>
    /// Hashes only count bytes of hostKey starting at offset, in a single final block on a new
    /// hasher, giving 16 bytes. A null key gives an empty array here, while the one-argument
    /// overload gives null.
    /// </summary>
    public static byte[] GetHostKeyMD5Fingerprint( byte[] hostKey, int offset, int count ) {
      if( hostKey == null )
        return new byte[ 0 ];

      byte[] fingerprint;

      using( var md5 = new MD5CryptoServiceProvider( ) ) {
        md5.TransformFinalBlock( hostKey, offset, count );
        fingerprint = md5.Hash;
      }

      return fingerprint;
    }

    public static byte[] GetHostKeySHA256Fingerprint( byte[] hostKey ) {
      if( hostKey != null )
        return GetHostKeySHA256Fingerprint( hostKey, 0, hostKey.Length );

      return null;
    }

    public static byte[] GetHostKeySHA256Fingerprint( byte[] hostKey, int offset, int count ) {
      if( hostKey == null )
        return new byte[ 0 ];

      byte[] fingerprint;

      // Same single-block approach as the MD5 overload; the SHA-256 result is 32 bytes.
      using( HashAlgorithm sha = new SHA256CryptoServiceProvider( ) ) {
        sha.TransformFinalBlock( hostKey, offset, count );
        fingerprint = sha.Hash;
      }

      return fingerprint;
    }

    public static string GetHostKeyMD5FingerprintString( byte[] hostKey ) {
      if( hostKey != null ) {
        byte[] fingerprint = GetHostKeyMD5Fingerprint( hostKey, 0, hostKey.Length );
        // BitConverter writes uppercase hex pairs joined by hyphens, so bytes 0A FF become "0A-FF"
        // and then "0A:FF"; a 16-byte MD5 hash gives 47 characters.
        string result = BitConverter.ToString( fingerprint );

        return result.Replace( '-', ':' );
      }

      return string.Empty;
    }

    /// <summary>
    /// A null key reaches BitConverter as an empty array and comes back as an empty string.
    /// </summary>
    public static string GetHostKeyMD5FingerprintString( byte[] hostKey, int offset, int count ) {
      byte[] fingerprint = GetHostKeyMD5Fingerprint( hostKey, offset, count );
      string result = BitConverter.ToString( fingerprint );

      return result.Replace( '-', ':' );
    }

    public static string GetHostKeySHA256FingerprintString( byte[] hostKey ) {
      if( hostKey != null ) {
        // A 32-byte SHA-256 hash gives 95 characters in this colon-separated form.
        byte[] fingerprint = GetHostKeySHA256Fingerprint( hostKey, 0, hostKey.Length );
        string result = BitConverter.ToString( fingerprint );

        return result.Replace( '-', ':' );
      }

      return string.Empty;
    }

    public static string GetHostKeySHA256FingerprintString( byte[] hostKey, int offset, int count ) {
      byte[] fingerprint = GetHostKeySHA256Fingerprint( hostKey, offset, count );
      string result = BitConverter.ToString( fingerprint );

      return result.Replace( '-', ':' );
    }
  }
}
