/*
 * Serializes the signed public key user authentication request. It carries the user name in UTF-8,
 * the service name, the fixed publickey method, a boolean flag and the algorithm name, then the
 * key blob and the signature as byte strings. Size, read and write visit these seven fields in one
 * order, so any edit must be made in all three.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationPublicKeyRequestPayload : SSHPacketPayload
	{
		public const Byte PacketID = 50;  // 0x32


		public String ServiceName;

		public String UserName;

		public String PublicKeyAlgorithmName;

		/// <summary>
		/// Both byte arrays start null, and DoRead fills them through out parameters.
		/// </summary>
		public Byte[] PublicKeyBlob;

		public Byte[] Signature;


		public UserAuthenticationPublicKeyRequestPayload()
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
			  + SSHString.GetSize( this.UserName, System.Text.Encoding.UTF8 )
			  + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( "publickey", System.Text.Encoding.ASCII )
			  + 1 // SSHBool is one byte
			  + SSHString.GetSize( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( this.PublicKeyBlob )
			  + SSHString.GetSize( this.Signature )
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.UserName = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // method name
			// The flag is consumed but not kept; reading always goes on to take a signature string
			// after the key blob.
			SSHBool.Read( stream, ref count ); // ignore "hasSignature" flag value
			this.PublicKeyAlgorithmName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
			SSHString.Read( stream,  out this.PublicKeyBlob, ref count );
			SSHString.Read( stream, out this.Signature, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			// Write always sets the flag true, matching the signature it emits last. The flag is
			// the single byte added as +1 in DoGetCurrentSize.
			return BaseSize
			  + SSHString.Write( this.UserName, System.Text.Encoding.UTF8, stream )
			  + SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( "publickey", System.Text.Encoding.ASCII, stream )
			  + SSHBool.Write( true, stream ) // hasSignature should always be set to true in this case
			  + SSHString.Write( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( this.PublicKeyBlob, stream )
			  + SSHString.Write( this.Signature, stream )
			  ;
		}
	}
}
