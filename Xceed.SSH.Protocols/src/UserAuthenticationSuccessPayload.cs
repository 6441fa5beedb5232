using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class UserAuthenticationSuccessPayload : SSHPacketPayload
    {
        public const byte PacketID = 52;


        /// <summary>
        /// Constructs a UserAuthenticationSuccessPayload object.
        /// </summary>
        /// <returns>A UserAuthenticationSuccessPayload.</returns>
        public UserAuthenticationSuccessPayload()
        {
        }



        /// <summary>
        /// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload.PacketID"/>
        public override byte ID
        {
            get { return UserAuthenticationSuccessPayload.PacketID; }
        }


        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/>,
        /// if it's not Chunked; otherwise, returns zero in the case of a Chunked payload, because it is still being
        /// accumulated.</para>
        /// </summary>
        /// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
        /// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/>
        /// is returned.</returns>
        protected override int DoGetCurrentSize()
        {
            return 0;
        }

        /// <summary>
        /// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/>,
        /// with the supplied <see cref="System.IO.Stream"/>.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read.</para></param>
        /// <param name="count"><para>The number of bytes read from the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</para></param>
        /// <returns>Nothing.</returns>
        protected override void DoRead( Stream stream, ref int count )
        {
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/>
        /// to the supplied <see cref="System.IO.Stream"/>.</para>
        /// <para>Whether this <see cref="Xceed.SSH.Protocols.UserAuthenticationSuccessPayload"/> is a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/> payload
        /// or not, the procedure is the same.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
        /// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
        protected override int DoWrite( Stream stream )
        {
            return 0;
        }


    } // class
} // namespace
