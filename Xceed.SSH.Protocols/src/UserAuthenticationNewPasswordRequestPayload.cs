using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationNewPasswordRequestPayload : SSHPacketPayload
	{
		public const Byte PacketID = 50; // 0x32


		public String UserName;

		public String OldPassword;

		public String NewPassword;


		public UserAuthenticationNewPasswordRequestPayload()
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
			  + SSHString.GetSize( this.UserName, System.Text.Encoding.UTF8 )
			  + SSHString.GetSize( "ssh-userauth", System.Text.Encoding.ASCII )// service name
			  + SSHString.GetSize( "password", System.Text.Encoding.ASCII ) // method name
			  + 1 // SSHBool is one byte
			  + SSHString.GetSize( this.OldPassword, System.Text.Encoding.UTF8 ) // old password encoded in UTF-8
			  + SSHString.GetSize( this.NewPassword, System.Text.Encoding.UTF8 ) // new password encoded in UTF-8
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.UserName = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // service name
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // method name
			SSHBool.Read( stream, ref count ); // change password flag
			this.OldPassword = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.NewPassword = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.Write( this.UserName, System.Text.Encoding.UTF8, stream ) // encoded in UTF-8
			  + SSHString.Write( "ssh-userauth", System.Text.Encoding.ASCII, stream ) // service name
			  + SSHString.Write( "password", System.Text.Encoding.ASCII, stream ) // method name
			  + SSHBool.Write( true, stream )
			  + SSHString.Write( this.OldPassword, System.Text.Encoding.UTF8, stream ) // old password = encoded in UTF-8
			  + SSHString.Write( this.NewPassword, System.Text.Encoding.UTF8, stream ) // new password = encoded in UTF-8
			  ;
		}
	}
}
