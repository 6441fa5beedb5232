/*
 * Builds and parses the keyboard-interactive user authentication request. It carries the user
 * name, the service name, the fixed method name, a language tag and a name list of submethods.
 * DoGetCurrentSize, DoRead and DoWrite walk these fields in the same order and with the same
 * encodings, so a change to one must be mirrored in the other two to keep sizes and stream
 * positions aligned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	public class UserAuthenticationKeyboardInteractiveRequestPayload : SSHPacketPayload
	{
		public const Byte PacketID = 50;  // 0x32


		public String ServiceName;

		public String UserName;

		public String LanguageTag;

		/// <summary>
		/// The SubMethods getter hands out this live list rather than a copy. It is created once in
		/// the constructor and is never replaced, so a reference a caller holds stays valid.
		/// </summary>
		protected List<String> SubMethodsInternal;


		public UserAuthenticationKeyboardInteractiveRequestPayload()
		  : base()
		{
			this.ServiceName = String.Empty;
			this.UserName = String.Empty;
			this.LanguageTag = String.Empty;
			this.SubMethodsInternal = new List<String>();
		}



		public override Byte ID
		{
			get { return PacketID; }
		}

		public IList<String> SubMethods
		{
			get
			{
				return (IList<String>)this.SubMethodsInternal;
			}
			set
			{
				// Setting copies the given items into the existing list; a null value just leaves
				// it empty.
				this.SubMethodsInternal.Clear();
				if( value != null )
				{
					this.SubMethodsInternal.AddRange( value );
				}
			}
		}



		protected override Int32 DoGetCurrentSize()
		{
			const Int32 BaseSize = 0;

			return BaseSize
			  + SSHString.GetSize( this.UserName, System.Text.Encoding.UTF8 )
			  + SSHString.GetSize( this.ServiceName, System.Text.Encoding.ASCII )
			  + SSHString.GetSize( "keyboard-interactive", System.Text.Encoding.ASCII ) // method name
			  + SSHString.GetSize( this.LanguageTag, System.Text.Encoding.ASCII )
			  + SSHNameList.GetSize( this.SubMethodsInternal, System.Text.Encoding.UTF8 )
			  ;
		}

		protected override void DoRead( Stream stream, ref Int32 count )
		{
			// Empties the list first because the name-list reader is given this existing list to
			// fill.
			this.SubMethods.Clear();

			this.UserName = SSHString.Read( stream, System.Text.Encoding.UTF8, ref count );
			this.ServiceName = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
			// The method name is consumed only to advance the stream; it is neither stored nor
			// checked.
			SSHString.Read( stream, System.Text.Encoding.ASCII, ref count ); // method name
			this.LanguageTag = SSHString.Read( stream, System.Text.Encoding.ASCII, ref count );
			SSHNameList.Read( stream, this.SubMethodsInternal, System.Text.Encoding.UTF8, ref count );
		}

		protected override Int32 DoWrite( Stream stream )
		{
			const Int32 BaseSize = 0;

			return BaseSize
				+ SSHString.Write( this.UserName, System.Text.Encoding.UTF8, stream ) // encoded in UTF-8
				+ SSHString.Write( this.ServiceName, System.Text.Encoding.ASCII, stream )
				+ SSHString.Write( "keyboard-interactive", System.Text.Encoding.ASCII, stream ) // method name
				+ SSHString.Write( this.LanguageTag, System.Text.Encoding.ASCII, stream ) // encoded in ASCII
				+ SSHNameList.Write( stream, System.Text.Encoding.UTF8, this.SubMethodsInternal ) // encoded in UTF-8
				;
		}
	}
}
