/*
 * Stand-in for the vendor FTP component (namespace Xceed.Ftp), which cannot be had here. It holds
 * only the members AlreTor calls. The vendor licence check stays in force: no key can be
 * validated by this stand-in, so creating an FtpClient always fails with a LicenseException.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Xceed.Ftp
{
   public static class Licenser
   {
      /// <summary>
      /// The key set here is never read in this stub: FtpClient's constructor and every one of its
      /// methods throw a LicenseException whatever it holds, whereas the Xceed component works once
      /// a valid key is set before the client is created.
      /// </summary>
      public static string LicenseKey { get; set; }

      internal static LicenseException Refuse( Type type ) => new LicenseException( type );
   }

   public enum RepresentationType { Ascii, Binary }
   public enum TransferMode { ZlibStreamMode }
   public enum AuthenticationMethod { ImplicitAllowSSLV3SessionReuse, ExplicitSSL3, ExplicitAllowSSLV3SessionReuse, ExplicitSSL2, AutoDetectSSL }
   public enum VerificationFlags { None }
   public enum DataChannelProtection { Private }
   public enum VerificationStatus { None, Untrusted }
   public enum VerificationAction { Reject, AcceptOnce }
   public enum MultipleFileTransferErrorAction { SkipItem }
   public enum FtpClientState { NotConnected }

   public class Certificate
   {
      private readonly X509Certificate2 m_certificate;

      public Certificate( string fileName, string password ) => m_certificate = new X509Certificate2( fileName, password );
   }

   public abstract class ProxyClient
   {
   }

   public class HttpProxyClient : ProxyClient
   {
      public HttpProxyClient( string address ) : this( address, 80 ) { }
      public HttpProxyClient( string address, int port ) : this( address, port, string.Empty, string.Empty ) { }
      /// <summary>
      /// The user name and password are dropped in this stub. The Xceed proxy client keeps them to
      /// log in to the proxy.
      /// </summary>
      public HttpProxyClient( string address, int port, string userName, string password ) { }
   }

   public class FtpItemInfo
   {
      public string Name { get; set; }
      public long Size { get; set; }
      public DateTime DateTime { get; set; }
   }

   public class FtpItemInfoList : System.Collections.Generic.List<FtpItemInfo>
   {
   }

   public class FtpException : Exception
   {
      public FtpException( string message ) : base( message ) { }
   }

   public class FtpInvalidStateException : FtpException { public FtpInvalidStateException( string message ) : base( message ) { } }
   public class FtpReplyException : FtpException { public FtpReplyException( string message ) : base( message ) { } }
   public class FtpIOException : FtpException { public FtpIOException( string message ) : base( message ) { } }
   public class FtpInternalException : FtpException { public FtpInternalException( string message ) : base( message ) { } }
   public class FtpTimeoutException : FtpException { public FtpTimeoutException( string message ) : base( message ) { } }

   public class FileTransferStatusEventArgs : EventArgs
   {
      public int BytesPercent { get; set; }
      public int AllBytesPercent { get; set; }
      public int FilesTransferred { get; set; }
      public int FilesTotal { get; set; }
   }

   public class CertificateReceivedEventArgs : EventArgs
   {
      public X509Certificate ServerCertificate { get; set; }
      public VerificationStatus Status { get; set; }
      public VerificationAction Action { get; set; }
   }

   public class TransferringFileEventArgs : EventArgs
   {
      public string LocalFilename { get; set; }
      public string RemoteFilename { get; set; }
   }

   public class MultipleFileTransferErrorEventArgs : EventArgs
   {
      public MultipleFileTransferErrorAction Action { get; set; }
      public string LocalItemName { get; set; }
      public string RemoteItemName { get; set; }
   }

   public delegate void FileTransferStatusEventHandler( object sender, FileTransferStatusEventArgs e );
   public delegate void CertificateReceivedEventHandler( object sender, CertificateReceivedEventArgs e );

   public class FtpClient
   {
      public FtpClient() => throw Licenser.Refuse( typeof( FtpClient ) );

      public event EventHandler StateChanged;
      public event FileTransferStatusEventHandler FileTransferStatus;
      public event CertificateReceivedEventHandler CertificateReceived;

      public StreamWriter TraceWriter { get; set; }
      public bool UseRemoteAddress { get; set; }
      public ProxyClient Proxy { get; set; }
      public bool PassiveTransfer { get; set; }
      public int Timeout { get; set; }
      public int KeepAliveInterval { get; set; }
      public RepresentationType RepresentationType { get; set; }
      public bool Connected { get; }
      public FtpClientState State { get; }

      public void Connect( string hostName, int port ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void Connect( string hostName, int port, AuthenticationMethod authentication, VerificationFlags flags, Certificate certificate ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void Authenticate( AuthenticationMethod authentication, VerificationFlags flags, Certificate certificate, DataChannelProtection protection ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void Login( string userName, string password ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public string GetCurrentFolder() => throw Licenser.Refuse( typeof( FtpClient ) );
      public void ChangeCurrentFolder( string folder ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void ChangeTransferMode( TransferMode mode ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public FtpItemInfoList GetFolderContents() => throw Licenser.Refuse( typeof( FtpClient ) );
      public void ReceiveFile( string remoteFile, string localFile, bool append ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void SendFile( string localFile, string remoteFile, bool append ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void DeleteFile( string remoteFile ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void RenameFile( string remoteFile, string newName ) => throw Licenser.Refuse( typeof( FtpClient ) );
      public void Disconnect() => throw Licenser.Refuse( typeof( FtpClient ) );
   }
}
