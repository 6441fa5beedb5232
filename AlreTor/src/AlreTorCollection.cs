/*
 * Builds the list of transfer groups for one direction from an XML node iterator. It clears
 * itself, creates one AlreTorGroup per node, stamps it with the collection's Direction, and keeps
 * it if it fills successfully.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace AlreTor
{
	/// <summary>
	/// Summary description for AlreTorCollection.
	/// </summary>
	public class AlreTorCollection : List<AlreTorGroup>
	{
		private TransferDirection direction;
		public TransferDirection Direction
		{
			get
			{
				return this.direction;
			}
			set
			{
				direction= value;
			}
		}

		public void Handle() {
		}

		/// <summary>
		/// Direction must be set before this call, because each new group copies it when created. A
		/// group that fails to fill is dropped and makes the result false, but the remaining nodes
		/// are still read.
		/// </summary>
		public bool FillFromXml(XPathNodeIterator theNode)
		{
			bool bsuccess=true;

			this.Clear();

			while(theNode.MoveNext())
			{

				AlreTorGroup newGroup = new AlreTorGroup();
				newGroup.Direction= this.direction;

				if (newGroup.FillFromXml(theNode))
				{
					this.Add(newGroup);
				}
				else
				{
					bsuccess=false;
				}
			}
			return bsuccess;
		}
	}
}
