/*
 * Reports that the server's host key was rejected, keeping the key bytes and the public key
 * algorithm that reads them. The first constructor formats the message from the key type, length
 * and MD5 fingerprint through SSHHostKeyUtils. The properties compute those values again on demand
 * and cache the length and both fingerprints in private fields.
 */
using System;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class RejectedSSHHostKeyException : SSHTransportLayerException
  {
    #region Constructors
    /// <summary>
    /// The type, length and fingerprint string are computed here only to fill DefaultMessage's
    /// three placeholders and are not stored, so the first property reads compute them again.
    /// </summary>
    public RejectedSSHHostKeyException( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey )
    : base( DefaultMessage, SSHHostKeyUtils.GetHostKeyType( publicKeyAlgorithm ), SSHHostKeyUtils.GetHostKeyLength( publicKeyAlgorithm, hostKey ), SSHHostKeyUtils.GetHostKeyMD5FingerprintString( hostKey ) )
    {
      m_publicKeyAlgorithm = publicKeyAlgorithm;
      m_hostKey = hostKey;
    }

    public RejectedSSHHostKeyException( ISSHPublicKeyAlgorithm publicKeyAlgorithm, byte[] hostKey, string format, params object[] args )
    : base( format, args )
    {
      m_publicKeyAlgorithm = publicKeyAlgorithm;
      m_hostKey = hostKey;
    }
    #endregion

    #region Public Properties
    public ISSHPublicKeyAlgorithm PublicKeyAlgorithm
    {
      get
      {
        return m_publicKeyAlgorithm;
      }
    }

    public byte[] HostKey
    {
      get
      {
        return m_hostKey;
      }
    }

    public string HostKeyType
    {
      get
      {
        return SSHHostKeyUtils.GetHostKeyType( m_publicKeyAlgorithm );
      }
    }

    public int HostKeyLength
    {
      get
      {
        // Nullable<int> records whether the length has been computed, so a cached length of 0
        // still counts as computed.
        if( !m_publicKeyLength.HasValue )
        {
          m_publicKeyLength = new Nullable<int>( SSHHostKeyUtils.GetHostKeyLength( m_publicKeyAlgorithm, m_hostKey ) );
        }

        return m_publicKeyLength.Value;
      }
    }

    public byte[] HostKeyMD5Fingerprint
    {
      get
      {
        // Computed on the first read and kept for later reads, as is the string form below.
        if( m_md5Fingerprint == null )
        {
          m_md5Fingerprint = SSHHostKeyUtils.GetHostKeyMD5Fingerprint( m_hostKey );
        }

        return m_md5Fingerprint;
      }
    }

    public string HostKeyMD5FingerprintString
    {
      get
      {
        if( m_md5FingerprintString == null )
        {
          m_md5FingerprintString = SSHHostKeyUtils.GetHostKeyMD5FingerprintString( m_hostKey );
        }

        return m_md5FingerprintString;
      }
    }
    #endregion

    #region Private Fields
    private ISSHPublicKeyAlgorithm m_publicKeyAlgorithm;
    private byte[] m_hostKey;
    private Nullable<int> m_publicKeyLength;
    private byte[] m_md5Fingerprint;
    private string m_md5FingerprintString;
    /// <summary>
    /// The placeholders are key type, key size and MD5 fingerprint in that order, matching the
    /// arguments passed by the first constructor.
    /// </summary>
    public const string DefaultMessage = "The SSH server host key has been rejected. Key type: '{0}'. Key size: '{1}'. MD5 fingerprint: '{2}'";
    #endregion
  }
} // namespace Xceed.SSH.Protocols
