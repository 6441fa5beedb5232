/**************************************************************************\

  Module:       SSHProtocolManager.cs

  Description:  This class is responsible for the management of all of the
                SSH protocols.

  Complete documentation on the SSH2 protocol can be found in draft documents 
  at http://www.ietf.org/.  Current drafts include:

      draft-ietf-secsh-architecture
      draft-ietf-secsh-userauth
      draft-ietf-secsh-transport
      draft-ietf-secsh-connection

\**************************************************************************/

using System;
using System.Collections.Generic;

namespace Xceed.SSH.Core
{  

// SSHProtocolManager is the central point of access for all the all of the
// SSH protocols
public class SSHProtocolManager
{
  public SSHProtocolManager( ISSHProtocolProvider protocolProvider )
  {
    m_lock = new System.Object();
    this.ProtocolProviderInternal = protocolProvider;
    this.ProtocolsInternal = new List<ISSHProtocol>();
  }

  // Connection manager received when connecting
  public SSHConnectionManager ConnectionManager
  {
    get
    {
      return this.ConnectionManagerInternal;
    }
  }

  // Call by client/server to connect to a particular stream
  public void DoConnect( SSHConnectionManager connectionManager )
  {
    this.ConnectionManagerInternal = connectionManager;
    var ioManager = connectionManager.IOManager;


    this.IOManagerInternal = ioManager;    

    this.ProtocolProviderInternal.DoConnect( ioManager );
  }

  // Call by client/server to disconnect from a stream.
  public void DoDisconnect()
  {
    List<Exception> exceptions = null;

    for( int i = 0, end = this.ProtocolsInternal.Count; i < end; i++ )
    {
      ISSHProtocol protocol = this.ProtocolsInternal[ i ];

      try
      {
        protocol.Disconnect();
      }
      catch( Exception ex )
      {
        if( exceptions == null )
          exceptions = new List<Exception>();

        exceptions.Add( ex );
      }
    }

    this.ProtocolsInternal.Clear();

    try
    {
      this.ProtocolProviderInternal.DoDisconnect();
    }
    catch( Exception ex )
    {
      if( exceptions != null )
        exceptions.Add( ex );
      else
        throw;
    }
    finally
    {
      this.IOManagerInternal = null;
      this.ConnectionManagerInternal = null;
    }

    if( exceptions != null )
      throw new AggregateException( "One or more protocols have thrown exceptions during a disconnect. See the InnerExceptions property for details", exceptions );
  }

  // Retrieves a protocol using the protocol provider
  public T GetProtocol<T>( bool throwException ) where T : ISSHProtocol
  {
    return this.GetProtocol<T>( throwException, false );
  }

  // Retrieves a protocol using the protocol provider and can automatically connect the protocol if Connect == true
  public T GetProtocol<T>( bool throwException, bool connect ) where T : ISSHProtocol
  {
    T protocol = default( T );

    lock( m_lock )
    {
      protocol = (T)this.ProtocolsInternal.Find( delegate( ISSHProtocol _protocol )
      {
          return typeof(T).IsInstanceOfType( _protocol );
      } 
      );
    }

    if( protocol != null )
    {
      if( connect )
        protocol.Connect( this.ConnectionManagerInternal );
    }
    else if( throwException )
      throw new SSHException( "SSHProtocolManager unable to find protocol " + typeof( T ).ToString() + "." );

    return protocol;
  }
  

  public T LayerProtocol<T>( ISSHProtocol lowerLayer, bool connect ) where T : ISSHProtocol, new()
  {
    T protocol = default( T );

    lock( m_lock )
    {
      int insertIndex = this.ProtocolsInternal.FindIndex( delegate(ISSHProtocol _protocol)
      {
        if( _protocol.GetType().Equals(typeof(T)) )
        {
          protocol = (T)_protocol;
        }

        return _protocol == lowerLayer;
      } );

      if( protocol != null )
        return protocol;

      protocol = new T();

      if( connect )
        protocol.Connect( this.ConnectionManagerInternal );

      if( insertIndex < 0 )
        insertIndex = 0;

      this.ProtocolsInternal.Insert( insertIndex, protocol );
    }
    return protocol;
  }

  // Connection object that provides the descriptors for the streams
  protected SSHConnectionManager ConnectionManagerInternal;

  // Provider of the protocols at all levels
  protected ISSHProtocolProvider ProtocolProviderInternal;

  // Object that manages the ioData that travels on the underlying descriptor
  protected SSHIOManager IOManagerInternal;  

  // list of protocols
  protected List<ISSHProtocol> ProtocolsInternal;

  // object to guard the protocols list
  private System.Object m_lock; 
}
}
