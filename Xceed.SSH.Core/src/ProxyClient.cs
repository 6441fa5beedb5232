/*
 * Base for proxy clients that holds the proxy's host and port, given either as a name with a port
 * or as an IP endpoint. On first access to Address, a name is resolved to an IPv4 endpoint.
 * HostName and Port read from the endpoint when no name was given. Subclasses implement Handshake
 * over an already open stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xceed.Utils.Exceptions;

namespace Xceed.SSH.Core
{
   public abstract class ProxyClient
   {
      private string m_hostName;
      private int m_port;
      private IPEndPoint m_address;

      public abstract byte[] Handshake ( Stream socketStream, string hostName, int port );

      protected ProxyClient ()
      {
      }

      protected ProxyClient ( string hostName, int port )
      {
         if( String.IsNullOrEmpty( hostName ) )
            throw new ArgumentException( "The hostName cannot be null or empty.", "hostName" );

         // A port after the last colon overrides the port argument: "proxy.local:8080" with port
         // 1080 becomes host "proxy.local" and port 8080. NumberStyles.None rejects signs and
         // spaces, so "host:+80" fails.
         int portIndex = hostName.LastIndexOf( ':' );
         if( portIndex > -1 )
         {
            var parsedPort = default( int );
            if( !Int32.TryParse( hostName.Substring( portIndex + 1 ), NumberStyles.None, CultureInfo.InvariantCulture, out parsedPort ) )
               ThrowException.ThrowArgumentException( "Invalid port value embedded in the host name.", "hostName", null );

            port = parsedPort;
            hostName = hostName.Substring( 0, portIndex );
         }

         // Checked after any embedded port is applied, so the range 0 to 65535 applies to
         // whichever port is used.
         if( ( port < IPEndPoint.MinPort ) || ( port > IPEndPoint.MaxPort ) )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "port", port, "The port number must be between " + IPEndPoint.MinPort.ToString( CultureInfo.InvariantCulture ) + " and " + IPEndPoint.MaxPort.ToString( CultureInfo.InvariantCulture ) + " inclusively." );
         }

         m_hostName = hostName;
         m_port = port;
      }

      protected ProxyClient ( IPEndPoint address )
      {
         if( address == null )
            throw new ArgumentNullException( "address" );

         m_address = address;
      }

      public string HostName
      {
         get
         {
            // A null name means the endpoint constructor was used, so the endpoint supplies the
            // value.
            if( m_hostName == null )
               return m_address.Address.ToString();

            return m_hostName;
         }
      }

      public int Port
      {
         get
         {
            if( m_hostName == null )
               return m_address.Port;

            return m_port;
         }
      }

      public IPEndPoint Address
      {
         get
         {
            // Resolved once and cached; later reads return the same endpoint even if DNS changes.
            if( m_address == null )
               this.UpdateProxyAddress();

            return m_address;
         }
      }

      private void UpdateProxyAddress ()
      {
         // A literal IP address skips DNS.
         if( IPAddress.TryParse( m_hostName, out IPAddress address ) == false )
         {
            IPHostEntry hostEntry = null;
            try
            {
               hostEntry = Dns.GetHostEntry( m_hostName );
            }
            catch( SocketException socketException )
            {
               throw new SSHProxyClientException( "An error occurred while resolving the server host name to a valid IP address.", socketException );
            }
            catch( Exception ex )
            {
               throw new SSHProxyClientException( "An unexpected error occurred while resolving the server host name.", ex );
            }

            if( hostEntry.AddressList.Length == 0 )
               throw new ArgumentException( "Cannot find IP address for the provided host name." );

            // The first IPv4 address in DNS order is used; a host with only IPv6 addresses fails
            // with the exception below.
            foreach( IPAddress hostAddress in hostEntry.AddressList )
            {
               if( hostAddress.AddressFamily == AddressFamily.InterNetwork )
               {
                  address = hostAddress;
                  break;
               }
            }

            if( address == null )
               throw new ArgumentException( "Cannot find an IPv4 address for the specified host name." );
         }

         m_address = new IPEndPoint( address, m_port );
      }
   }
}
