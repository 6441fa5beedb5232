/*
 * Encodes and decodes the user authentication request for the none method, which carries only a
 * user name, a service name and the fixed method string. Size, read and write visit these three
 * fields in the same order, with the user name in UTF-8 and the other two in ASCII.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class UserAuthenticationNoneRequestPayload : SSHPacketPayload
    {
        /// <summary>
        /// Several request payload classes in this namespace return ID 50, so the ID alone does not
        /// tell which class should parse a packet.
        /// </summary>
        public const byte PacketID = 50;  // 0x32


        public String ServiceName;

        public String UserName;


        public UserAuthenticationNoneRequestPayload()
          : base()
        {
            this.ServiceName = String.Empty;
            this.UserName = String.Empty;
        }



        public override byte ID
        {
            get { return PacketID; }
        }



        protected override Int32 DoGetCurrentSize()
        {
            const Int32 BaseSize = 0;

            return BaseSize
              + SSHString.GetSize( this.UserName, System.Text.Encoding.UTF8 )
              + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII )
              + SSHString.GetSize( "none", System.Text.Encoding.ASCII )
              ;
        }

        protected override void DoRead( Stream stream, ref Int32 count )
        {
            this.UserName = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
            this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
            // Read only to keep the stream aligned; the value is discarded.
            SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // "none"
        }

        protected override Int32 DoWrite( Stream stream )
        {
            const int BaseSize = 0;

            return BaseSize
              + SSHString.Write( this.UserName, System.Text.Encoding.UTF8, stream ) // encoded in UTF-8
              + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream )
              + SSHString.Write( "none", System.Text.Encoding.ASCII, stream )
              ;
        }
    }
}
