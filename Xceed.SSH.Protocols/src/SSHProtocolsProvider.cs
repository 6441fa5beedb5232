/*
 * Implements the protocol provider contract with minimal state: DoConnect stores the I/O manager
 * it is given and DoDisconnect clears it. The TransportLayerProtocol and ConnectionManager
 * properties always return null.
 */
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
  public class SSHProtocolsProvider : ISSHProtocolProvider
  {
    #region ISSHProtocolProvider implementation

    public ISSHTransportLayerProtocol TransportLayerProtocol
    {
      get
      {
        return null;
      }
    }


    public SSHConnectionManager ConnectionManager
    {
      get
      {
        return null;
      }
    }

    #endregion ISSHProtocolProvider implementation


    public SSHProtocolsProvider( )
    {
      m_lock = new object();
    }


    public void DoConnect( ISSHIOManager ioManager )
    {
      IOManagerInternal = ioManager;
    }


    public void DoDisconnect( )
    {
      IOManagerInternal = null;
    }

    
    protected ISSHIOManager IOManagerInternal;
    protected SSHTransportLayerProtocol TransportLayerProtocolInternal;

    private object m_lock;
  }
}
