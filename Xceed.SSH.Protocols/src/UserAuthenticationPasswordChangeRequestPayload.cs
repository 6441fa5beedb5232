/*
 * Carries a password change prompt and its language tag, read and written as two strings in the
 * same order, the prompt in UTF-8 and the tag in ASCII.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationPasswordChangeRequestPayload : SSHPacketPayload
	{
		/// <summary>
		/// ID 60 is also returned by the public key OK and keyboard-interactive info request
		/// payloads, so a packet with this ID cannot be matched to this class by ID alone.
		/// </summary>
		public const Byte PacketID = 60;  // 0x3C


		public String Prompt;

		public String LanguageTag;

	
		public UserAuthenticationPasswordChangeRequestPayload()
		  : base()
		{
		}



		public override Byte ID
		{
			get { return PacketID; }
		}



		protected override Int32 DoGetCurrentSize()
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.GetSize( this.Prompt, System.Text.Encoding.UTF8 ) // string encoded in UTF-8
			  + SSHString.GetSize( this.LanguageTag, System.Text.Encoding.ASCII ) // string encoded US-ASCII
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.Prompt = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.LanguageTag = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.Write( this.Prompt, System.Text.Encoding.UTF8, stream )
			  + SSHString.Write( this.LanguageTag, System.Text.Encoding.ASCII, stream );
		}
	}
}
