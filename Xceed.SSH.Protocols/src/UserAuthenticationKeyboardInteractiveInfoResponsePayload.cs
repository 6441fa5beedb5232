using System;
using System.Collections.Generic;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationKeyboardInteractiveInfoResponsePayload : SSHPacketPayload
	{
		public const Byte PacketID = 61; // 0x3D

		public Int32 NumResponses;

		public List<String> Responses;

		
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/> class.</para>
		/// </summary>
		/// <returns>Nothing.</returns>
		public UserAuthenticationKeyboardInteractiveInfoResponsePayload()
		  : this( 0 )
		{
		}

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/> class.</para>
		/// </summary>
		/// <returns>Nothing.</returns>
		public UserAuthenticationKeyboardInteractiveInfoResponsePayload( Int32 numResponses )
		  : base()
		{
			this.Responses = new List<String>();

			while( --numResponses >= 0 )
			{
				this.Responses.Add( String.Empty );
			}
		}



		/// <summary>
		/// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/>
		/// object.</para>
		/// </summary>
		/// <returns>The value of <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload.PacketID"/>.</returns>
		/// <seealso cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload.PacketID"/>
		public override Byte ID
		{
			get { return UserAuthenticationKeyboardInteractiveInfoResponsePayload.PacketID; }
		}



		/// <summary>
		/// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/>, if it's not Chunked;
		/// otherwise, returns zero in the case of a Chunked payload, because it is still being accumulated.</para>
		/// </summary>
		/// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
		/// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/>
		/// is returned.</returns>
		protected override Int32 DoGetCurrentSize()
		{
			UInt32 sum = 0;

			sum += 4; // Int32 NumResponses

			for( Int32 index = this.Responses.Count; --index >= 0;  )
			{
				String response = this.Responses[ index ];
				sum += (UInt32)SSHString.GetSize( response, System.Text.Encoding.UTF8 ); // string encoded in UTF-8
			}

			return (Int32)sum;
		}

		/// <summary>
		/// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/>
		/// with the supplied <see cref="System.IO.Stream"/>.</para>
		/// </summary>
		/// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read.</para></param>
		/// <param name="count"><para>The number of bytes read from the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</para></param>
		/// <returns>Nothing.</returns>
		protected override void DoRead( Stream stream, ref Int32 count )
		{
			UInt32 numResponses = (UInt32)SSHUInt32.Read( stream, ref count );
			this.NumResponses = (Int32)numResponses;

			this.Responses.Clear();

			for( UInt32 index = 0; index < numResponses; ++index )
			{
				String response = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
				this.Responses.Add( response );
			}
		}

		/// <summary>
		/// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/>
		/// to the supplied <see cref="System.IO.Stream"/>.</para>
		/// <para>Whether this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoResponsePayload"/> is a Chunked payload or not, the procedure is the same.</para>
		/// </summary>
		/// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
		/// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
		protected override Int32 DoWrite( Stream stream )
		{
			UInt32 sum = 0;

			Int32 responsesCount = this.Responses.Count;

			sum += (UInt32)SSHUInt32.Write( responsesCount, stream );

			for( Int32 index = 0; index < responsesCount; ++index )
			{
				String response = this.Responses[ index ];
				sum += (UInt32)SSHString.Write( response, System.Text.Encoding.UTF8, stream );
			}

			return (Int32)sum;
		}
	}
}
