using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class UnimplementedPayload : SSHPacketPayload
    {
        /// <summary>
        /// <para>The packet ID of an Unimplemented payload.</para>
        /// </summary>
        public const byte PacketID = 3;

        public Int32 PacketSequenceNumber;


        /// <summary>
        /// <para>Initializes a new instance of the <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/> class.</para>
        /// </summary>
        /// <returns>Nothing.</returns>
        public UnimplementedPayload()
          : base()
        {
        }



        /// <summary>
        /// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of <see cref="Xceed.SSH.Protocols.UnimplementedPayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.UnimplementedPayload.PacketID"/>
        public override Byte ID
        {
            get { return UnimplementedPayload.PacketID; }
        }



        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/>,
        /// if it's not Chunked; otherwise, returns zero in the case of a Chunked payload, because it is still being
        /// accumulated.</para>
        /// </summary>
        /// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
        /// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/>
        /// is returned.</returns>
        protected override int DoGetCurrentSize()
        {
            const int BaseSize = 0;

            return BaseSize + 1 // byte packet ID
                            + 4 // uint PacketSequenceNumber
              ;
        }

        /// <summary>
        /// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/>
        /// with the supplied <see cref="System.IO.Stream"/>.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read from.</para></param>
        /// <param name="count"><para>The <see cref="System.Int32"/> value that will be incremented as
        /// the supplied <see cref="System.IO.Stream"/> is read.</para></param>
        /// <returns>Nothing.</returns>
        protected override void DoRead( Stream stream, ref int count )
        {
            this.PacketSequenceNumber = (Int32)SSHUInt32.Read( stream, ref count );
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/>
        /// to the supplied <see cref="System.IO.Stream"/>.</para>
        /// <para>Whether this <see cref="Xceed.SSH.Protocols.UnimplementedPayload"/> is a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/>
        /// payload or not, the procedure is the same.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
        /// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
        protected override int DoWrite( Stream stream )
        {
            const int BaseSize = 0;

            return BaseSize
              + SSHUInt32.Write( this.PacketSequenceNumber, stream );
        }
    }
}
