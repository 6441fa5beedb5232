using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class ServiceRequestPayload : SSHPacketPayload
    {
        /// <summary>
        /// <para>The packet ID of a ServiceRequest payload.</para>
        /// </summary>
        public const byte PacketID = 5;

        /// <summary>
        /// <para>The name of the requested SSH protocol service.</para>
        /// </summary>
        public String ServiceName;


        /// <summary>
        /// <para>Initializes a new instance of the <see cref="Xceed.SSH.Protocols.ServiceRequestPayload"/> class.</para>
        /// </summary>
        /// <returns>Nothing.</returns>
        public ServiceRequestPayload()
          : base()
        {
            this.ServiceName = String.Empty;
        }



        /// <summary>
        /// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.ServiceRequestPayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of <see cref="Xceed.SSH.Protocols.ServiceRequestPayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.ServiceRequestPayload.PacketID"/>
        public override Byte ID
        {
            get { return ServiceRequestPayload.PacketID; }
        }



        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceRequestPayload"/>, if it's not <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/>;
        /// otherwise, returns zero in the case of a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/> payload, because it is still being accumulated.</para>
        /// </summary>
        /// <returns><para>Zero is returned in the case of a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/> payload, because it is still being accumulated.</para>
        /// <para>Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceRequestPayload"/>
        /// is returned.</para></returns>
        protected override int DoGetCurrentSize()
        {
            int BaseSize = 0;

            return BaseSize
              + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII );
        }

        protected override void DoRead( Stream stream, ref int count )
        {
            this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.ServiceRequestPayload"/>
        /// to the supplied <see cref="System.IO.Stream"/>.</para>
        /// </summary>
        protected override int DoWrite( Stream stream )
        {
            int BaseSize = 0;

            return BaseSize
              + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream );
        }
    }
}
