using System;
using System.Collections.Generic;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
    public class UserAuthenticationFailurePayload : SSHPacketPayload
    {
        public const byte PacketID = 51;

        public List<String> AuthenticationsThatCanContinue;
        public Boolean PartialSuccess;


        /// <summary>
        /// Constructs a UserAuthenticationFailurePayload object.
        /// </summary>
        /// <returns>A UserAuthenticationFailurePayload.</returns>
        public UserAuthenticationFailurePayload()
        {
            this.AuthenticationsThatCanContinue = new List<String>();
        }



        /// <summary>
        /// <para>Gets the packetID of the current <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/>
        /// object.</para>
        /// </summary>
        /// <returns>The value of <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload.PacketID"/>.</returns>
        /// <seealso cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload.PacketID"/>
        public override byte ID
        {
            get { return UserAuthenticationFailurePayload.PacketID; }
        }



        /// <summary>
        /// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/>,
        /// if it's not Chunked; otherwise, returns zero in the case of a Chunked payload, because it is still being
        /// accumulated.</para>
        /// </summary>
        /// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
        /// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/>
        /// is returned.</returns>
        protected override int DoGetCurrentSize()
        {
            int BaseSize = 0;

            return BaseSize
                + SSHNameList.GetSize( this.AuthenticationsThatCanContinue )
                + 1 // boolean
              ;
        }

        /// <summary>
        /// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/>.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read.</para></param>
        /// <param name="count"><para>The number of bytes read from the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</para></param>
        /// <returns>Nothing.</returns>
        protected override void DoRead( Stream stream, ref int count )
        {
            SSHNameList.Read( stream, this.AuthenticationsThatCanContinue, ref count );
            this.PartialSuccess = SSHBool.Read( stream, ref count );
        }

        /// <summary>
        /// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/>
        /// to the supplied <see cref="System.IO.Stream"/> parameter.</para>
        /// <para>Whether this <see cref="Xceed.SSH.Protocols.UserAuthenticationFailurePayload"/> is a <see cref="Xceed.SSH.Core.SSHPacketPayload.Chunked"/>
        /// payload or not, the procedure is the same.</para>
        /// </summary>
        /// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
        /// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
        protected override int DoWrite( Stream stream )
        {
            const int BaseSize = 0;

            return BaseSize
                + SSHNameList.Write( stream, this.AuthenticationsThatCanContinue )
                + SSHBool.Write( this.PartialSuccess, stream )
              ;
        }

        public override String ToString()
        {
            return String.Format("PartialSuccess: {0}. AuthenticationsThatCanContinue: {1}", this.PartialSuccess, SSHNameList.ToString( this.AuthenticationsThatCanContinue ) );
        }
    } // class
} // namespace
