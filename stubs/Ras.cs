// Stand-in for the outside LORROLIO.Support.Tools.Ras dial-up (RAS) component, a device this
// machine does not have: no entry exists, no connection is open, and dialing reports an error.
using System;
using System.ComponentModel;

namespace LORROLIO.Support.Tools.Ras
{
  public class RasException : Exception
  {
    public RasException( string message ) : base( message ) { }
  }

  public class RasEntry
  {
    public string LocalPhoneNumber { get; set; }

    public static RasEntry GetEntry( string name )
    {
      throw new RasException( "No dial-up device: entry " + name + " does not exist." );
    }
  }

  public class RasDialNotify1EventArgs : EventArgs
  {
    public RasDialNotify1EventArgs( string message ) { Message = message; }
    public string Message { get; }
  }

  public class RasErrorEventArgs : EventArgs
  {
    public RasErrorEventArgs( string errorMessage ) { ErrorMessage = errorMessage; }
    public string ErrorMessage { get; }
  }

  public delegate void RasDialNotify1EventHandler( object sender, RasDialNotify1EventArgs e );
  public delegate void RasErrorEventHandler( object sender, RasErrorEventArgs e );

  public class RasConnection : Component, ISupportInitialize
  {
    public RasConnection( IContainer container ) { container?.Add( this ); }

    public string CallbackNumber { get; set; }
    public string Domain { get; set; }
    public string EntryName { get; set; }
    public string Password { get; set; }
    public string Phonebook { get; set; }
    public string PhoneNumber { get; set; }
    public ISynchronizeInvoke SynchronizingObject { get; set; }
    public string UserName { get; set; }

    public event RasDialNotify1EventHandler DialNotify1;
    public event RasErrorEventHandler Error;
    public event EventHandler Connected;
    public event EventHandler Disconnected;

    public void DialEntry( string entryName )
    {
      Error?.Invoke( this, new RasErrorEventArgs( "No dial-up device to dial " + entryName + "." ) );
    }

    public void HangUp() { }
    public void KillThreads() { }
    public void BeginInit() { }
    public void EndInit() { }
  }

  public class RasConnectionEnumerator
  {
    public static RasConnection[] GetConnections()
    {
      return new RasConnection[ 0 ];
    }
  }
}
