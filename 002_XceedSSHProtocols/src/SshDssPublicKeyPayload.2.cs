using System;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class SshDssPublicKeyPayload : SshPublicKeyPayload
	{
		public Byte[] P;

		public Byte[] Q;

		public Byte[] G;

		public Byte[] Y;


		public SshDssPublicKeyPayload()
		  : base()
		{
		}



		public override String PublicKeyAlgorithmString
		{
			get { return "ssh-dss"; }
		}



		protected override Int32 DoGetCurrentSize()
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.GetSize( "ssh-dss", System.Text.Encoding.ASCII )
			  + SSHMPInt.GetSize( this.P )
			  + SSHMPInt.GetSize( this.Q )
			  + SSHMPInt.GetSize( this.G )
			  + SSHMPInt.GetSize( this.Y );
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );

			this.PopulatePublicKeyData( stream, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.Write( "ssh-dss", System.Text.Encoding.ASCII, stream )
			  + SSHMPInt.Write( this.P, stream, false )
			  + SSHMPInt.Write( this.Q, stream, false )
			  + SSHMPInt.Write( this.G, stream, false )
			  + SSHMPInt.Write( this.Y, stream, false );
		}

		public override void PopulatePublicKeyData( Stream stream, ref Int32 count )
		{
			SSHMPInt.Read( stream, out this.P, false, ref count );
			SSHMPInt.Read( stream, out this.Q, false, ref count );
			SSHMPInt.Read( stream, out this.G, false, ref count );
			SSHMPInt.Read( stream, out this.Y, false, ref count );
		}
	}
}
