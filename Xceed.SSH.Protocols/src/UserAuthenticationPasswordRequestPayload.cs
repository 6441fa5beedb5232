/*
 * Serializes the password user authentication request: user name, service name, the fixed password
 * method name, a boolean flag and the password. Size, read and write all visit these five fields
 * in that order. The user name and password use UTF-8, and the service and method names use ASCII.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationPasswordRequestPayload : SSHPacketPayload
	{
		public const Byte PacketID = 50;  // 0x32


		public String ServiceName;

		public String UserName;

		public String Password;
		

		public UserAuthenticationPasswordRequestPayload()
		  : base()
		{
			this.ServiceName = String.Empty;
			this.UserName = String.Empty;
			this.Password = String.Empty;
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
			  + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( "password", System.Text.Encoding.ASCII )
			  + 1 // SSHBool is one byte
			  + SSHString.GetSize( this.Password, System.Text.Encoding.UTF8 )
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.UserName = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );  
			this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // method name
			// The flag is consumed but discarded, so reading always yields just one password. The
			// layout with an old and a new password is read by the separate new-password payload
			// class in this namespace.
			SSHBool.Read( stream, ref count ); // ignore "Change Password" flag value
			this.Password = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			// The flag is always written as false. That one byte is the +1 counted in
			// DoGetCurrentSize.
			return BaseSize
			  + SSHString.Write( this.UserName, System.Text.Encoding.UTF8, stream ) // encoded in UTF-8
			  + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( "password", System.Text.Encoding.ASCII, stream ) // method name
			  + SSHBool.Write( false, stream ) // Changed password flag
			  + SSHString.Write( this.Password, System.Text.Encoding.UTF8, stream ) // password encoded in UTF-8
			  ;
		}
	}
}
