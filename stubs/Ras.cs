// Stand-in for the outside LORROLIO.Support.Tools.Ras dial-up (RAS) component, a device this
// machine does not have. Its entries are the [EntryName] sections, each with a PhoneNumber= line,
// of rasphone.pbk in the folder the program starts in; dialing one opens a connection at once.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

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
      string section = null;
      if( File.Exists( "rasphone.pbk" ) )
      {
        foreach( string line in File.ReadAllLines( "rasphone.pbk" ) )
        {
          string text = line.Trim();
          if( text.StartsWith( "[" ) && text.EndsWith( "]" ) )
            section = text.Substring( 1, text.Length - 2 );
          else if( section == name && text.StartsWith( "PhoneNumber=" ) )
            return new RasEntry { LocalPhoneNumber = text.Substring( "PhoneNumber=".Length ) };
        }
      }
      throw new RasException( "Entry " + name + " is not in rasphone.pbk." );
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
    internal static readonly List<RasConnection> Open = new List<RasConnection>();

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

    // Dials on another thread, as a device does, and reports back through SynchronizingObject.
    public void DialEntry( string entryName )
    {
      ThreadPool.QueueUserWorkItem( delegate
      {
        try
        {
          RasEntry.GetEntry( entryName );
        }
        catch( RasException ex )
        {
          Raise( Error, new RasErrorEventArgs( ex.Message ) );
          return;
        }
        Raise( DialNotify1, new RasDialNotify1EventArgs( "Dialing " + entryName + " at " + PhoneNumber + "." ) );
        lock( Open )
          Open.Add( this );
        Raise( Connected, EventArgs.Empty );
      } );
    }

    public void HangUp()
    {
      bool wasOpen;
      lock( Open )
        wasOpen = Open.Remove( this );
      if( wasOpen )
        Raise( Disconnected, EventArgs.Empty );
    }

    private void Raise( Delegate handler, EventArgs e )
    {
      if( handler == null )
        return;
      if( SynchronizingObject != null && SynchronizingObject.InvokeRequired )
        SynchronizingObject.Invoke( handler, new object[] { this, e } );
      else
        handler.DynamicInvoke( this, e );
    }

    public void KillThreads() { }
    public void BeginInit() { }
    public void EndInit() { }
  }

  public class RasConnectionEnumerator
  {
    public static RasConnection[] GetConnections()
    {
      lock( RasConnection.Open )
        return RasConnection.Open.ToArray();
    }
  }
}
