/*
 * Holds one transfer group's settings and fills them from the attributes of one XML node. These
 * are the remote and local folder, file mask, delete-after-transfer flag, FTP representation type,
 * bucket name and zero-byte skipping. Direction is not read from XML; the owning collection sets
 * it before calling FillFromXml.
 */
using System;
using System.Xml.XPath;

namespace AlreTor
{
	/// <summary>
	/// Summary description for AlreTorGroup.
	/// </summary>
	public class AlreTorGroup
	{
		//
		// Properties
		//

		private TransferDirection direction;
		public TransferDirection Direction
		{
			get 
			{
				return direction;
			}
			set 
			{
				direction =value;
			}
		}

		private string remoteDir;
		public string RemoteDir
		{
			get
			{
				return this.remoteDir;
			}
			set
			{
				this.remoteDir = value;
			}
		}

		private string localDir;
		public string LocalDir
		{
			get
			{
				return this.localDir;
			}
			set
			{
				this.localDir = value;
			}
		}

		private string mask;
		public string Mask
		{
			get
			{
				return this.mask;
			}
			set
			{
				this.mask = value;
			}
		}

		private bool delete;
		public bool Delete
		{
			get
			{
				return this.delete;
			}
			set
			{
				this.delete = value;
			}
		}

		//
		// members for FTP and FTP(S) jobs
		private Xceed.Ftp.RepresentationType representationtype;
		public Xceed.Ftp.RepresentationType RepresentationType
		{
			get
			{
				return this.representationtype;
			}
			set
			{	
				this.representationtype = value;
			}
		}


		private string bucketName;
		public string BucketName
		{
			get {return bucketName;}
			set {bucketName = value;}
		}

		private bool skipZeroBytes;
		public bool SkipZeroBytes
		{
			get {return skipZeroBytes;}
			set {skipZeroBytes = value;}
		}

		//
		// Methods
		//

		public bool FillFromXml(XPathNodeIterator theNode)
		{
			bool bsuccess = true;
			string attribute;

			//
			// Remote Dir
			//
			attribute= theNode.Current.GetAttribute("remotedir", string.Empty);
			// remotedir, localdir and mask overwrite only when present, so an absent attribute
			// keeps the earlier value, which is null for a new group.
			if (attribute!= string.Empty)
			{
				this.RemoteDir = attribute;
			}
			//
			// Local Dir
			//
			attribute= theNode.Current.GetAttribute("localdir", string.Empty);
			if (attribute!= string.Empty)
			{
				this.LocalDir = attribute;
			}
			//
			// Mask
			//
			attribute= theNode.Current.GetAttribute("mask", string.Empty);
			if (attribute!= string.Empty)
			{
				this.Mask = attribute;
			}

			//
			// Delete
			//
			attribute = theNode.Current.GetAttribute("delete", string.Empty).ToUpper();
			// Delete changes only when the attribute is present: TRUE in any case sets it, and any
			// other value clears it.
			if (attribute != string.Empty)
			{
				if (attribute == "TRUE")
				{
					this.Delete = true;
				}
				else
				{
					this.Delete = false;
				}
			}

			//
			// RepresentationType
			//
			attribute = theNode.Current.GetAttribute("representationtype", string.Empty).ToLower();
			// Anything other than ascii or binary, in any case, gives Ascii, and so does a missing
			// attribute.
			if (attribute != string.Empty)
			{
				if (attribute == "ascii")
				{
					this.RepresentationType =Xceed.Ftp.RepresentationType.Ascii;
				}
				else if (attribute == "binary")
				{
					this.RepresentationType = Xceed.Ftp.RepresentationType.Binary;
				}
				else
				{
					this.RepresentationType = Xceed.Ftp.RepresentationType.Ascii;
				}
			}
			else
			{
				this.RepresentationType = Xceed.Ftp.RepresentationType.Ascii;
			}
			//
			//
			attribute = theNode.Current.GetAttribute("skipzerobytes", string.Empty).ToLower();
			// skipzerobytes defaults to true; only a present value other than true turns it off.
			// The SFTP download loop uses this flag to decide whether to fetch files reported as 0
			// bytes.
			if (attribute != string.Empty)
			{
				if (attribute == "true")
				{
					this.skipZeroBytes = true;
				}
				else
				{
					this.skipZeroBytes = false;
				}
			}
			else
			{
				this.skipZeroBytes = true;
			}

			//
			// Bucket Name
			//
			attribute = theNode.Current.GetAttribute("bucketname", string.Empty);
			// Always assigned, so a missing attribute gives an empty bucket name.
			this.bucketName = attribute;

			// Always true, since no check above sets bsuccess false.
			return bsuccess;
		}
	}
}
