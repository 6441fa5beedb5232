/*
 * Keeps process-wide settings in one lazily created GlobalData object and fills it from the
 * configuration XML. It reads the default log file name and history flag and the user-interface
 * flag. As a side effect it also sets the shared StatusFile's enabled state, name and
 * delete-previous option. LoadFromXml reads three fixed element paths under /config/configuration;
 * each is optional, and only the first match of each is used.
 */
using System;
using System.Xml.XPath;

namespace AlreTor
{
	/// <summary>
	/// Summary description for GlobalData.
	/// </summary>
	public class GlobalData
	{
		private string logFileName;
		private bool keepLogHistory;
		private bool hasUserInterface;

		private static GlobalData single;

		/// <summary>
		/// Marks that single has been built. GetInstance creates the object on its first call and
		/// returns that same object afterwards, with no locking.
		/// </summary>
		private static bool created=false;


		/// <summary>
		/// Properties
		/// </summary>


		public string LogFileName 
		{
			get {return logFileName;}
			set {logFileName = value;}
		}

		public bool KeepLogHistory
		{
			get {return keepLogHistory;}
			set {keepLogHistory = value;}
		}

		public bool HasUserInterface
		{
			get {return hasUserInterface;}
			set {hasUserInterface = value;}
		}

		// Class Methods

		private GlobalData()
		{
			single = this;
			created = true;
		}

		public static GlobalData GetInstance()
		{
			if (!created)
			{
				single = new GlobalData();
				created = true;
			}
			return single;
		}

		/// <summary>
		/// Always returns true; a missing or unreadable file surfaces as an exception from
		/// XPathDocument. Missing attributes read as empty strings, so keeploghistory and
		/// deleteprevious stay true unless set to false in any case.
		/// </summary>
		public bool LoadFromXml(string sXmlFile)
		{
			bool bstatus = true;
			XPathDocument doc = new XPathDocument(sXmlFile);
			XPathNavigator nav = doc.CreateNavigator();

			XPathNodeIterator it = nav.Select("/config/configuration/defaultlogfile");

			if (it != null)
			{
				if (it.MoveNext())
				{
					//
					// defaultlogfile
					//
					string s = it.Current.GetAttribute("name", string.Empty);
					this.logFileName = s;
					
					//
					s = it.Current.GetAttribute("keeploghistory", string.Empty);
					if (s.Equals("false",StringComparison.OrdinalIgnoreCase)) {
						this.KeepLogHistory = false;
					} else {
					  this.KeepLogHistory = true;
					}
				}
				else
				{
					this.logFileName = string.Empty;
				}
			}
			else
			{
				this.logFileName = string.Empty;
			}

			//
			// statusfile
			//
			it = nav.Select("/config/configuration/statusfile");

			if (it != null)
			{
				if (it.MoveNext())
				{
					StatusFile objStatusFile = StatusFile.GetInstance();
					string s = it.Current.GetAttribute("deleteprevious", string.Empty);
					if (s.Equals("false", StringComparison.OrdinalIgnoreCase))
					{
						objStatusFile.DeletePrevious = false;
					}
					else
					{
						objStatusFile.DeletePrevious = true;
					}

					//
					s = it.Current.GetAttribute("name", string.Empty);
					// A non-empty name enables the status file and creates it empty.
					// DeletePrevious is set before this, so CreateEmpty already sees it.
					if (s.Length>0)
					{
						objStatusFile.Enabled = true;
						objStatusFile.LogName = s;
						objStatusFile.CreateEmpty();
					}
					else
					{
						objStatusFile.Enabled = false;
					}
				}
				else
				{
					StatusFile objStatusFile = StatusFile.GetInstance();
					objStatusFile.Enabled = false;
				}
			}
			else
			{
				// This branch also clears the log file name read above.
				this.logFileName = string.Empty;
				StatusFile objStatusFile = StatusFile.GetInstance();
				objStatusFile.Enabled = false;
			}

			//
			// userinterface
			//
			this.HasUserInterface = true;
			it = nav.Select("/config/configuration/userinterface");
			if (it != null)
			{
				if (it.MoveNext())
				{
					// Only show="false", in any case, hides the interface. A missing element or
					// attribute leaves it shown.
					if (it.Current.GetAttribute("show", string.Empty).ToUpper() == "FALSE")
					{
							this.hasUserInterface = false;
							return bstatus;
					}
					this.hasUserInterface = true;
							return bstatus;
				}
				else
				{
					this.hasUserInterface = true;
					return bstatus;
				}				
			}
			else
			{
				this.hasUserInterface = true;
				return bstatus;
			}
		}
	}
}
