/*
 * Stand-in for the vendor SSH and SFTP client components (namespaces Xceed.SSH.Client and
 * Xceed.SSH.SFtp), which cannot be had here. It holds only the members AlreTor calls; the proxy
 * clients build on the project's own Xceed.SSH.Core.ProxyClient. The vendor licence check stays
 * in force: no key can be validated by this stand-in, so creating an SSHClient or an SFtpSession
 * always fails with a LicenseException.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xceed.FileSystem;

namespace Xceed.SSH.SFtp
{
   public static class Licenser
   {
      /// <summary>
      /// This key is never read in this stub: SFtpSession refuses whatever is set here, unlike the
      /// Xceed component given a valid key.
      /// </summary>
      public static string LicenseKey { get; set; }
   }
}

namespace Xceed.SSH.Client
{
   public static class Licenser
   {
      /// <summary>
      /// This key is never read either: SSHClient, the proxy clients' Handshake and
      /// PuTTYPrivateKeyFile.Read throw a LicenseException whatever it holds.
      /// </summary>
      public static string LicenseKey { get; set; }

      internal static LicenseException Refuse( Type type ) => new LicenseException( type );
   }

   public class HttpProxyClient : Xceed.SSH.Core.ProxyClient
   {
      public HttpProxyClient( string hostName ) : base( hostName, 80 ) { }
      public HttpProxyClient( string hostName, int port ) : base( hostName, port ) { }
      /// <summary>
      /// The user name and password are not kept in this stub, and Handshake throws. The Xceed
      /// proxy client uses them in its proxy handshake.
      /// </summary>
      public HttpProxyClient( string hostName, int port, string userName, string password ) : base( hostName, port ) { }

      public override byte[] Handshake( Stream socketStream, string hostName, int port ) => throw Licenser.Refuse( typeof( SSHClient ) );
   }

   public class SOCKS4ProxyClient : Xceed.SSH.Core.ProxyClient
   {
      public SOCKS4ProxyClient( string hostName ) : base( hostName, 1080 ) { }
      public SOCKS4ProxyClient( string hostName, int port ) : base( hostName, port ) { }
      public SOCKS4ProxyClient( string hostName, int port, string userName ) : base( hostName, port ) { }

      public override byte[] Handshake( Stream socketStream, string hostName, int port ) => throw Licenser.Refuse( typeof( SSHClient ) );
   }

   public class SOCKS5ProxyClient : Xceed.SSH.Core.ProxyClient
   {
      public SOCKS5ProxyClient( string hostName ) : base( hostName, 1080 ) { }
      public SOCKS5ProxyClient( string hostName, int port ) : base( hostName, port ) { }
      public SOCKS5ProxyClient( string hostName, int port, string userName, string password ) : base( hostName, port ) { }

      public override byte[] Handshake( Stream socketStream, string hostName, int port ) => throw Licenser.Refuse( typeof( SSHClient ) );
   }

   public class KeyboardInteractiveRequest
   {
      public string Prompt { get; set; }
      public string Response { get; set; }
   }

   public delegate void KeyBoardInteractiveAuthenticationHandler( string userName, string name, string instruction, string languageTag, KeyboardInteractiveRequest[] requests );

   public class ItemAccessDeniedException : Exception
   {
      public ItemAccessDeniedException( string message ) : base( message ) { }
   }

   public class PuTTYPrivateKeyFile
   {
      public void Read( AbstractFile file ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Read( AbstractFile file, string passphrase ) => throw Licenser.Refuse( typeof( SSHClient ) );
   }

   public class SSHClient
   {
      public SSHClient() => throw Licenser.Refuse( typeof( SSHClient ) );

      public StreamWriter TraceWriter { get; set; }
      public bool AllowTraceWriterClosure { get; set; }
      public Xceed.SSH.Core.ProxyClient ProxyClient { get; set; }

      public void Connect( string hostName, int port ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public string[] GetSupportedAuthenticationMethods( string userName ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Authenticate( string userName, string password ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Authenticate( string userName, KeyBoardInteractiveAuthenticationHandler handler ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Authenticate( string userName, PuTTYPrivateKeyFile privateKey ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Authenticate( string userName, string password, PuTTYPrivateKeyFile privateKey ) => throw Licenser.Refuse( typeof( SSHClient ) );
      public void Disconnect() => throw Licenser.Refuse( typeof( SSHClient ) );
   }

   public class SFtpClient
   {
      private SFtpClient() => throw Licenser.Refuse( typeof( SFtpSession ) );

      public void RenameItem( string from, string to ) => throw Licenser.Refuse( typeof( SFtpSession ) );
   }

   public class SFtpSession : IDisposable
   {
      public SFtpSession( SSHClient client ) => throw Licenser.Refuse( typeof( SFtpSession ) );
      public SFtpSession( SSHClient client, int protocolVersion ) => throw Licenser.Refuse( typeof( SFtpSession ) );

      public SFtpClient SFtpClient { get; }

      public void Dispose() => throw Licenser.Refuse( typeof( SFtpSession ) );
   }

   public class SFtpFolder : AbstractFolder
   {
      public SFtpFolder( SFtpSession session, string fullName ) { }
   }

   public class SFtpFile : AbstractFile
   {
      public SFtpFile( SFtpSession session, string fullName ) { }
   }
}
