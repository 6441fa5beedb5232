/*
 * Holds a public key algorithm name and a key blob under ID 60, read and written as an ASCII
 * string followed by a byte string.
 */
using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationPublicKeyQueryOkPayload : SSHPacketPayload
	{
		/// <summary>
		/// Other payload classes in this namespace also use ID 60.
		/// </summary>
		public const Byte PacketID = 60;  // 0x3C


		public String PublicKeyAlgorithmName;

		/// <summary>
		/// Left null by the constructor, unlike the name; DoRead fills it through an out parameter.
		/// </summary>
		public Byte[] PublicKeyBlob;

		
		public UserAuthenticationPublicKeyQueryOkPayload()
		  : base()
		{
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
			  + SSHString.GetSize( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( this.PublicKeyBlob )
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			this.PublicKeyAlgorithmName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // encoded in ASCII
			SSHString.Read( stream, out this.PublicKeyBlob, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.Write( this.PublicKeyAlgorithmName, System.Text.Encoding.ASCII, stream )
			  + SSHString.Write( this.PublicKeyBlob, stream )
			  ;
		}
	}
}
