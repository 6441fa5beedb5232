using System;
using System.Collections.Generic;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationKeyboardInteractiveInfoRequestPayload : SSHPacketPayload
	{
		public const Byte PacketID = 60; // 0x3C


		public String Name;

		public String Instruction;

		public String LanguageTag;

		public Int32 NumPrompts;

		public List<String> Prompts;

		public List<Boolean> Echoes;


		/// <summary>
		/// <para>Initializes a new instance of the <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/> class.</para>
		/// </summary>
		/// <returns>Nothing.</returns>
		public UserAuthenticationKeyboardInteractiveInfoRequestPayload()
		  : base()
		{
			this.Name = String.Empty;
			this.Instruction = String.Empty;
			this.LanguageTag = String.Empty;

			this.NumPrompts = 0;
			this.Prompts = new List<String>();
			this.Echoes = new List<Boolean>();
		}



		/// <summary>
		/// <para>Gets the packet ID of the current <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/>
		/// object.</para>
		/// </summary>
		/// <returns>The value of <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload.PacketID"/>.</returns>
		/// <seealso cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload.PacketID"/>
		public override Byte ID
		{
			get { return UserAuthenticationKeyboardInteractiveInfoRequestPayload.PacketID; }
		}



		/// <summary>
		/// <para>Gets the current size of the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/>, if it's not Chunked;
		/// otherwise, returns zero in the case of a Chunked payload, because it is still being accumulated.</para>
		/// </summary>
		/// <returns>Zero is returned in the case of a Chunked payload, because it is still being accumulated.
		/// Otherwise, the current size of the disposable internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/>
		/// is returned.</returns>
		protected override Int32 DoGetCurrentSize()
		{
			UInt32 sum = 0;

			sum += (UInt32)SSHString.GetSize( this.Name, System.Text.Encoding.UTF8 ); // string encoded in UTF-8
			sum += (UInt32)SSHString.GetSize( this.Instruction, System.Text.Encoding.UTF8 ); // string encoded in UTF-8
			sum += (UInt32)SSHString.GetSize( this.LanguageTag, System.Text.Encoding.ASCII ); // string encoded US-ASCII

			sum += 4; // Int32 NumPrompts

			Int32 promptsCount = this.Prompts.Count;

			if( promptsCount != this.Echoes.Count )
				throw new SSHException( "UserAuthenticationKeyboardInteractiveInfoRequestPayload.DoGetCurrentSize() the number of prompts ({0}) and echos ({1}) does not match", this.Prompts.Count, this.Echoes.Count );

			for( Int32 index = 0; index < promptsCount; ++index )
			{
				sum += (UInt32)SSHString.GetSize( this.Prompts[ index ], System.Text.Encoding.UTF8 ); // string encoded in UTF-8
				++sum; // bool in 1 byte
			}

			return (Int32)sum;
		}

		/// <summary>
		/// <para>Populates the internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/>
		/// with the supplied <see cref="System.IO.Stream"/>.</para>
		/// </summary>
		/// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to read from.</para></param>
		/// <param name="count"><para>The <see cref="System.Int32"/> value that will be incremented as
		/// the <see cref="System.IO.Stream"/> is read.</para></param>
		/// <returns>Nothing.</returns>
		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.Name = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.Instruction = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.LanguageTag = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );

			UInt32 numPrompts = (UInt32)SSHUInt32.Read( stream, ref count );
			this.NumPrompts = (Int32)numPrompts;

			this.Prompts.Clear();
			this.Echoes.Clear();

			for( UInt32 index = 0; index < numPrompts; ++index )
			{
				String prompt = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
				Boolean echo = SSHBool.Read( stream, ref count );

				this.Prompts.Add( prompt );
				this.Echoes.Add( echo );
			}
		}

		/// <summary>
		/// <para>Writes the current internal resources (fields) of this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/>
		/// to the supplied <see cref="System.IO.Stream"/>.</para>
		/// <para>Whether this <see cref="Xceed.SSH.Protocols.UserAuthenticationKeyboardInteractiveInfoRequestPayload"/> is a Chunked payload or not, the procedure is the same.</para>
		/// </summary>
		/// <param name="stream"><para>The supplied <see cref="System.IO.Stream"/> to write to.</para></param>
		/// <returns>The number of bytes written to the supplied <see cref="System.IO.Stream"/> as an <see cref="System.Int32"/>.</returns>
		protected override Int32 DoWrite( Stream stream )
		{
			UInt32 sum = 0;

			sum += (UInt32)SSHString.Write( this.Name, System.Text.Encoding.UTF8, stream );
			sum += (UInt32)SSHString.Write( this.Instruction, System.Text.Encoding.UTF8, stream );
			sum += (UInt32)SSHString.Write( this.LanguageTag, System.Text.Encoding.ASCII, stream );

			Int32 promptsCount = this.Prompts.Count;

			if( promptsCount != this.Echoes.Count )
				throw new SSHException( "UserAuthenticationKeyboardInteractiveInfoRequestPayload.DoWrite() the number of prompts ({0}) and echos ({1}) does not match", this.Prompts.Count, this.Echoes.Count );

			sum += (UInt32)SSHUInt32.Write( promptsCount, stream );

			for( Int32 index = 0; index < promptsCount; ++index )
			{
				String prompt = this.Prompts[ index ];
				Boolean echo = this.Echoes[ index ];

				sum += (UInt32)SSHString.Write( prompt, System.Text.Encoding.UTF8, stream );
				sum += (UInt32)SSHBool.Write( echo, stream );
			}

			return (Int32)sum;
		}
	}
}
