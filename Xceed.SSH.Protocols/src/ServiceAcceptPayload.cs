using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class ServiceAcceptPayload : SSHPacketPayload
    {
        /// <summary>
        /// <para>The packet ID of a ServiceAccept payload.</para>
        /// </summary>
        public const byte PacketID = 6;

        /// <summary>
        /// <para>The name of the protocol service that the SSH server accepted.</para>
        /// </summary>
        public String ServiceName;


        public ServiceAcceptPayload()
          : base()
        {
            this.ServiceName = String.Empty;
        }



        /// <summary>
        /// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of the base <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.ServiceAcceptPayload.PacketID"/>
        public override Byte ID
        {
            get { return ServiceAcceptPayload.PacketID; }
        }



        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/>,
        /// if it's not Chunked; otherwise, returns zero in the case of a Chunked payload, because it is still being
        /// accumulated.</para>
        /// </summary>
        /// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
        /// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/>
        /// is returned.</returns>
        protected override int DoGetCurrentSize()
        {
            const int BaseSize = 0;

            return BaseSize
              + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII );
        }

        /// <summary>
        /// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/>
        /// with the supplied <see cref="System.IO.Stream"/>.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read from.</para></param>
        /// <param name="count"><para>The <see cref="System.Int32"/> value that will be incremented as
        /// the supplied <see cref="System.IO.Stream"/> is read.</para></param>
        /// <returns>Nothing.</returns>
        protected override void DoRead( Stream stream, ref int count )
        {
            this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/>
        /// to the supplied <see cref="System.IO.Stream"/>.</para>
        /// <para>Whether this <see cref="Xceed.SSH.Protocols.ServiceAcceptPayload"/> is a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/>
        /// payload or not, the procedure is the same.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
        /// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/>.</returns>
        protected override int DoWrite( Stream stream )
        {
            const int BaseSize = 0;

            return BaseSize
              + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream );
        }
    }
}
