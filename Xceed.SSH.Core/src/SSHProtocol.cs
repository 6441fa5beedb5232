/**************************************************************************\

  Module:       SSHProtocol.cs

  Description:  Base class for SSH protocols.

\**************************************************************************/


namespace Xceed.SSH.Core
{
  // Most of the protocol-layer-specific data is passed to the SSHProtocol based 
  // class by SSHStreamWrapper. 
  //
  // SSHProtocol classes are all essentially self-contained and DO NOT pass 
  // their protocol data up to the layer above after processing (this includes
  // SSHDisconnect, SSHIgnore, SSHDebug, and SSHUnimplemented packets).
  //
  // ie : a lower SSHProtocol object will be receiving all of the packets pushed
  // onto the client/server's stream
  public abstract class SSHProtocol : ISSHProtocol
  {
    protected SSHConnectionManager ConnectionManagerInternal;

    // Whether the protocol is currently connected
    protected bool ConnectedInternal;

    public SSHConnectionManager ConnectionManager
    {
      get
      {
        return this.ConnectionManagerInternal;
      }
    }

    public bool Connected
    {
      get
      {
        return this.ConnectedInternal;
      }
    }

    public void Connect( SSHConnectionManager connectionManager )
    {
      if( !this.ConnectedInternal )
      {
        this.DoConnect( connectionManager );
        this.ConnectedInternal = true;
      }
    }

    public void Disconnect()
    {
      if( this.ConnectedInternal )
      {
        this.DoDisconnect();
        this.ConnectedInternal = false;
      }
    }

    protected abstract void DoConnect( SSHConnectionManager connectionManager );
    protected abstract void DoDisconnect();
  }
}
