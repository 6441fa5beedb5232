using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class UserAuthenticationBannerPayload : SSHPacketPayload
    {
        public const byte PacketID = 53;

        public String Message;
        public String LanguageTag;


        /// <summary>
        /// Constructs a UserAuthenticationBannerPayload object.
        /// </summary>
        /// <returns>A UserAuthenticationBannerPayload.</returns>
        public UserAuthenticationBannerPayload()
        {
        }



        /// <summary>
        /// <para>Gets the packetID of the current <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload.PacketID"/>
        public override byte ID
        {
            get { return UserAuthenticationBannerPayload.PacketID; }
        }



        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/>,
        /// if it's not Chunked; otherwise, returns zero in the case of a Chunked payload, because it is still being
        /// accumulated.</para>
        /// </summary>
        /// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
        /// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/>
        /// is returned.</returns>
        protected override int DoGetCurrentSize()
        {
            const int BaseSize = 0;

            return BaseSize
                    + SSHString.GetSize( this.Message, System.Text.Encoding.UTF8 ) // string encoded in UTF-8
                    + SSHString.GetSize( this.LanguageTag, System.Text.Encoding.ASCII ) // string encoded US-ASCII
              ;
        }

        /// <summary>
        /// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/>
        /// with the content of the supplied <see cref="System.IO.Stream"/>.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read.</para></param>
        /// <param name="count"><para>The number of bytes read from the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</para></param>
        /// <returns>Nothing.</returns>
        protected override void DoRead( Stream stream, ref int count )
        {
            this.Message = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
            this.LanguageTag = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/>
        /// to the supplied <see cref="System.IO.Stream"/>.</para>
        /// <para>Whether this <see cref="Xceed.SSH.Protocols.UserAuthenticationBannerPayload"/> is a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/>
        /// payload or not, the procedure is the same.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
        /// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
        protected override int DoWrite( Stream stream )
        {
            const int BaseSize = 0;

            return BaseSize
              + SSHString.Write( this.Message, System.Text.Encoding.UTF8, stream )
              + SSHString.Write( this.LanguageTag, System.Text.Encoding.ASCII, stream );
        }


    } // class
} // namespace
