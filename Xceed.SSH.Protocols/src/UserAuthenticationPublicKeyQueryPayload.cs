/*
 * Builds the form of the public key user authentication request that carries no signature. It
 * holds the user name, the service name, the fixed publickey method, a boolean flag, the algorithm
 * name and the key blob. Size, read and write follow that order, and every text field here, the
 * user name included, is encoded as ASCII.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationPublicKeyQueryPayload : SSHPacketPayload
	{
		public const Byte PacketID = 50;  // 0x32


		public String ServiceName;

		public String UserName;

		public String PublicKeyAlgorithmName;

		/// <summary>
		/// Stays null until the caller or DoRead sets it.
		/// </summary>
		public Byte[] PublicKeyBlob;
	

		public UserAuthenticationPublicKeyQueryPayload()
		  : base()
		{
			this.ServiceName = String.Empty;
			this.UserName = String.Empty;
			this.PublicKeyAlgorithmName = String.Empty;
		}



		public override Byte ID
		{
			get { return PacketID; }
		}



		protected override Int32 DoGetCurrentSize()
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.GetSize( this.UserName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( "publickey", System.Text.Encoding.ASCII )
			  + 1 // SSHBool is one byte
			  + SSHString.GetSize( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( this.PublicKeyBlob )
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			// Unlike the signed public key request, which uses UTF-8, this class reads and writes
			// the user name as ASCII.
			this.UserName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // encoded in ASCII
			this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // encoded in ASCII
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // method name
			// The flag is read only to advance the stream. Write always sends false, and that byte
			// is the +1 in DoGetCurrentSize.
			SSHBool.Read( stream, ref count );
			this.PublicKeyAlgorithmName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // encoded in ASCII
			SSHString.Read( stream, out this.PublicKeyBlob, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.Write( this.UserName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( "publickey", System.Text.Encoding.ASCII, stream )
			  + SSHBool.Write( false, stream ) // hasSignature should always be false for the USERAUTH_PUBLIC_KEY request
			  + SSHString.Write( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( this.PublicKeyBlob, stream )
			  ;
		}
	}
}
