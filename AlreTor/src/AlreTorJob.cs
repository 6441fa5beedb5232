/*
 * Holds the settings of one transfer job and reads them from an XML job list. FillFromXml(string)
 * loads the file, finds the job element whose name attribute equals Name and hands it to
 * FillFromXml(XPathNodeIterator). That overload copies each attribute into a field, then builds
 * the incoming and outgoing group collections from the job's child elements. Name has to be set
 * before either overload runs, because both select the job by it. A missing attribute is read as
 * an empty string and maps to an empty value, zero or one of the defaults noted below.
 */
using System;
using System.Xml.XPath;
using LORROLIO.Support.Tools.RetException;
using System.Threading;
using Xceed.FileSystem;
using Amazon;

namespace AlreTor
{
	/// <summary>
	/// Das ist eine einzelne Jobdefinition. Ein Job kann Hereinholen etc.
	/// </summary>
	public class AlreTorJob
	{
		/// <summary>
		/// Taken as read from the xceedlogging attribute; this class does not use it itself.
		/// </summary>
		private string xceedLogging;
		/// <summary>
		/// Set from the timeout attribute; 0 when the attribute is missing or is not a whole
		/// number.
		/// </summary>
		private int timeout;
		/// <summary>
		/// Set from the keepaliveinterval attribute; 0 when the attribute is missing or is not a
		/// whole number.
		/// </summary>
		private int keepaliveinterval;
		private string name;
		private string description;
		/// <summary>
		/// Protected, so subclasses can reach the field directly; it is the same value that
		/// TransferType exposes.
		/// </summary>
		protected AlreTorType transferType;
		private string url;
        private int port;
		private string user;
		private string password;
		private string initialConnection;
		/// <summary>
		/// Created by FillFromXml from the job's incoming transfergroup elements and walked by the
		/// job executor in its first pass; null until then.
		/// </summary>
		private AlreTorCollection incomingTransferCollection;
		/// <summary>
		/// Counterpart for the outgoing transfergroup elements, walked in the job executor's second
		/// pass.
		/// </summary>
		private AlreTorCollection outgoingTransferCollection;
		/// <summary>
		/// True unless the passivetransfer attribute is exactly "FALSE". The match is case
		/// sensitive, so "false" still gives true.
		/// </summary>
		private bool passivetransfer;
		/// <summary>
		/// True only when the trystreamingmode attribute is exactly "TRUE"; any other text, or
		/// none, gives false.
		/// </summary>
		private bool tryStreamingMode;
		/// <summary>
		/// True only when the withlock attribute is exactly "TRUE".
		/// </summary>
		private bool withLock;
		/// <summary>
		/// Defaults to true; only an exact "FALSE" in the withcheck attribute turns it off.
		/// </summary>
		private bool withCheck;
		private string proxyAddress;
        /// <summary>
        /// 0 when the proxyport attribute is missing or is not a whole number.
        /// </summary>
        private int proxyPort;
        private string proxyUsername;
        private string proxyPassword;
        /// <summary>
        /// True only when the useproxy attribute is exactly "TRUE".
        /// </summary>
        private bool useProxy;
        /// <summary>
        /// Holds "HTTP", "SOCKS4", "SOCKS5" or an empty string; the ProxyType setter keeps it to
        /// those values.
        /// </summary>
        private string proxyType;
        // for Amazon
        private string accessKey;
        private string secretKey;
        private string regionEndpoint;

        /// <summary>
        /// Chosen from the encryptionmethodaws attribute after upper-casing: "NONE", "DEFAULT" or
        /// "PASSWORD". Any other text gives None.
        /// </summary>
        public enum ServerSideEncryptionMethods
        {
            None = 0, /// No server-side encryption
            DefaultEncryption = 1, /// Server-side encryption using the default AWS algorithm
            PasswordEncryption = 2, /// Server-side encryption using a user-defined password
        };
        private ServerSideEncryptionMethods encryptionMethodAws;
        private string passwordAws;

        private DateTime startedDateTime;
		private DateTime endedDateTime;
		/// <summary>
		/// Empty by default. When it is not empty, the job executor switches the shared log to this
		/// file before it starts the transfer thread.
		/// </summary>
		private string logFile;
        private string certificateFilename = String.Empty;
        private string certificatePassword = String.Empty;
		/// <summary>
		/// True unless the pasvoverride attribute says false in any letter case.
		/// </summary>
		private bool passiveOverrideIP = true;
        /// <summary>
        /// Picked from the connectiontype attribute after upper-casing. Each mode is spelled as its
        /// name in capitals, except Normally, which is "NORMAL". Unknown text also gives Normally.
        /// </summary>
        public enum LogInModes
        {
            Normally = 0,
            ImplicitSSL,
            ExplicitSSL30,
            ExplicitSSL31,
            SSL2,
            SSL3,
            SSLAuto,
            TlsSSL,
            TLS11,
            TLS12,
            TlsAuto
        };
		private LogInModes loginMode;
		/// <summary>
		/// Integer from the protocolversion attribute; 0 when the attribute is missing or cannot be
		/// parsed.
		/// </summary>
		private int protocolVersion;

	

		/// <summary>
		/// alles Leer mache.
		/// </summary>
		public AlreTorJob()
		{
			// These two start as empty rather than null, so the job executor's LogFile !=
			// string.Empty test skips the log switch for a job that was never filled. The other
			// strings stay null until they are set.
			logFile = String.Empty;

			initialConnection = String.Empty;
			protocolVersion = 0;
		}
        /// <summary>
        /// for native SSL/TLS
        /// </summary>
        public string XceedLogging
        {
            get { return xceedLogging; }
            set { xceedLogging = value; }
        }
        /// <summary>
        /// for native SSL/TLS
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        /// <summary>
        /// for native SSL/TLS
        /// </summary>
        public int KeepAliveInterval
        {
            get { return keepaliveinterval; }
            set { keepaliveinterval = value; }
        }

        
        public string Name
		{
			get { return name; }
			set{ name = value; }
		}
        public string Description
		{
			get { return description; }
			set{ description = value; }
		}
        public AlreTorType TransferType
		{
			get { return transferType; }
			set{ transferType = value; }
		}
		/// <summary>
		/// Die URL allein, ohne username, password etc.
		/// mit UNC oder Drive Letter
		/// </summary>
        public string Url
		{
			get { return url; }
			set{ url = value; }
		}
        public string User
		{
			get { return user; }
			set{ user = value; }
		}
        public string Password
		{
			get { return password; }
			set{ password = value; }
		}
        public string InitialConnection
		{
			get { return initialConnection; }
			set{ initialConnection = value; }
		}
		public AlreTorCollection IncomingTransferCollection
		{
			get { return incomingTransferCollection; }
			set{ incomingTransferCollection = value; }
		}

		public AlreTorCollection OutgoingTransferCollection
		{
			get { return outgoingTransferCollection; }
			set{ outgoingTransferCollection = value; }
		}
		public bool PassiveTransfer
		{
			get { return passivetransfer; }
			set{ passivetransfer = value; }
		}
		public bool TryStreamingMode
		{
			get { return tryStreamingMode; }
			set{ tryStreamingMode = value; }
		}
		public bool WithLock
		{
			get { return withLock; }
			set{ withLock = value; }
		}
		public bool WithCheck
		{
			get { return withCheck; }
			set{ withCheck = value; }
		}

        public string ProxyAddress
        {
            get { return proxyAddress; }
            set { proxyAddress = value; }
        }
        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }
        public string ProxyUsername
        {
            get { return proxyUsername; }
            set { proxyUsername = value; }
        }
        public string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }
        public bool UseProxy
        {
            get { return useProxy; }
            set { useProxy = value; }
        }
        public string ProxyType
        {
            get { return proxyType; }
            // The value is upper-cased and kept only if it is one of the three known types. For
            // example "socks5" is stored as "SOCKS5", while "socks", or an empty value, stores an
            // empty string.
            set { 
                string s = value.ToUpper();

                proxyType = string.Empty;
                if (s == "HTTP") { proxyType = "HTTP"; }
                if (s == "SOCKS4") { proxyType = "SOCKS4"; }
                if (s == "SOCKS5") { proxyType = "SOCKS5"; }
            }
        }

        /// <summary>
        /// Amazon  Enryption
        /// </summary>
        public ServerSideEncryptionMethods EncryptionMethodAws
        {
            get { return encryptionMethodAws; }
            set { encryptionMethodAws = value; }
        }
        /// <summary>
        /// Amazon  Enryption
        /// </summary>
        public string PasswordAws
        {
            get { return passwordAws; }
            set { passwordAws = value; }
        }

        public string CertificateFilename
        {
            get { return certificateFilename; }
            set { certificateFilename = value; }
        }
        public string CertificatePassword
        {
            get { return certificatePassword; }
            set { certificatePassword = value; }
        }

        public bool PassiveOverrideIP 
		{
			get { return passiveOverrideIP; }
			set{ passiveOverrideIP = value; }
		}
		public LogInModes LoginMode
		{
			get { return loginMode; }
			set{ loginMode = value; }
		}
		public int ProtocolVersion
		{
			get { return protocolVersion; }
			set { protocolVersion = value; }
		}
		public string LogFile 
		{
			get { return logFile; }
			set { logFile = value; }
		}

        public DateTime EndedDateTime
		{
			get { return endedDateTime; }
			set{ endedDateTime = value; }
		}
        public DateTime StartedDateTime
		{
			get { return startedDateTime; }
			set{ startedDateTime = value; }
		}
        public int Port
		{
			get { return port; }
			set{ port = value; }
		}
		/// <summary>
		/// UNKNOWN is what FillFromXml sets for an unrecognised type attribute, and the job
		/// executor builds no executor for it.
		/// </summary>
		public enum AlreTorType
		{
			FTP,
			COPY,
			UNKNOWN,
			SFTP,
            AWS3,
            AZBS
		}
        /// <summary>
        /// Reads the attributes of the iterator's current element; returns false for a null
        /// iterator and true otherwise. The current element should be the job whose name equals
        /// Name, because the group lookups at the end search from the document root by Name, not
        /// below this element.
        /// </summary>
        public bool FillFromXml(XPathNodeIterator nodeIterator)
        {
            string sValue;
            bool retVal = true;

            if (nodeIterator == null)
            {
                return false;
            }

            if (nodeIterator != null)
            {
                sValue = nodeIterator.Current.GetAttribute("descr", string.Empty);
                this.Description = sValue;

                // ***** type
                sValue = nodeIterator.Current.GetAttribute("type", string.Empty);
                // The match is case sensitive, so "ftp" or "Ftp" gives UNKNOWN.
                switch (sValue)
                {
                    case "FTP": this.TransferType = AlreTorType.FTP; break;
                    case "COPY": this.TransferType = AlreTorType.COPY; break;
                    case "SFTP": this.TransferType = AlreTorType.SFTP; break;
                    case "AWS3": this.TransferType = AlreTorType.AWS3; break;
                    case "AZBS": this.TransferType = AlreTorType.AZBS; break;
                    default: this.TransferType = AlreTorType.UNKNOWN; break;
                }

                sValue = nodeIterator.Current.GetAttribute("url", string.Empty);
                this.Url = sValue;

                sValue = nodeIterator.Current.GetAttribute("user", string.Empty);
                this.User = sValue;

                sValue = nodeIterator.Current.GetAttribute("port", string.Empty);
                int nPort;
                // Int32.Parse throws on a missing or non-numeric value, and the catch falls back
                // to 21. For example "2121" gives 2121, while "" gives 21.
                try
                {
                    nPort = Int32.Parse(sValue);
                }
                catch (Exception)
                {
                    nPort = 21;
                }
                // Written to the field directly; the Port property reads the same field.
                port = nPort;

                sValue = nodeIterator.Current.GetAttribute("password", string.Empty);

                this.Password = sValue;


                // *** logfile
                sValue = nodeIterator.Current.GetAttribute("logfile", string.Empty);
                this.LogFile = sValue;

                sValue = nodeIterator.Current.GetAttribute("passivetransfer", string.Empty);
                if (sValue == "FALSE")
                {
                    this.PassiveTransfer = false;
                }
                else
                {
                    this.PassiveTransfer = true;
                }

                sValue = nodeIterator.Current.GetAttribute("trystreamingmode", string.Empty);
                if (sValue == "TRUE")
                {
                    this.TryStreamingMode = true;
                }
                else
                {
                    this.TryStreamingMode = false;
                }

                sValue = nodeIterator.Current.GetAttribute("withcheck", string.Empty);
                if (sValue == "FALSE")
                {
                    this.WithCheck = false;
                }
                else
                {
                    this.WithCheck = true;
                }

                sValue = nodeIterator.Current.GetAttribute("withlock", string.Empty);
                if (sValue == "TRUE")
                {
                    this.WithLock = true;
                }
                else
                {
                    this.WithLock = false;
				}

				sValue = nodeIterator.Current.GetAttribute("pasvoverride", string.Empty);
				// Upper-cased, so "false", "False" and "FALSE" all turn the override off. Any
				// other value, including a missing attribute, leaves it true.
				sValue = sValue.ToUpper();
				this.PassiveOverrideIP = true;
				if (sValue == "FALSE")
				{
					this.PassiveOverrideIP = false;
				}

				sValue = nodeIterator.Current.GetAttribute("connectiontype", string.Empty);
				sValue = sValue.ToUpper();
				// Compared after upper-casing, so "tls12" gives TLS12. Empty or unknown text falls
				// back to Normally.
				switch (sValue)
				{
					case "NORMAL":
						this.LoginMode = LogInModes.Normally;
						break;
					case "IMPLICITSSL":
						this.loginMode = LogInModes.ImplicitSSL;
						break;
					case "EXPLICITSSL30":
						this.loginMode = LogInModes.ExplicitSSL30;
						break;
					case "EXPLICITSSL31":
						this.loginMode = LogInModes.ExplicitSSL31;
						break;
					case "SSL2":
						this.loginMode = LogInModes.SSL2;
						break;
					case "SSL3":
						this.loginMode = LogInModes.SSL3;
						break;
					case "SSLAUTO":
						this.loginMode = LogInModes.SSLAuto;
						break;
					case "TLSSSL":
						this.loginMode = LogInModes.TlsSSL;
						break;
					case "TLS11":
						this.loginMode = LogInModes.TLS11;
						break;
					case "TLS12":
						this.loginMode = LogInModes.TLS12;
						break;
					case "TLSAUTO":
						this.loginMode = LogInModes.TlsAuto;
						break;
					default:
						this.LoginMode = LogInModes.Normally;
						break;
				}


				sValue = nodeIterator.Current.GetAttribute("certificatefile", string.Empty);
                this.certificateFilename = sValue;

                sValue = nodeIterator.Current.GetAttribute("certificatepassword", string.Empty);
                this.certificatePassword = sValue;

                sValue = nodeIterator.Current.GetAttribute("initialconnection", string.Empty);
                this.InitialConnection = sValue;

                sValue = nodeIterator.Current.GetAttribute("useproxy", string.Empty);
                if (sValue == "TRUE")
                {
                    this.useProxy = true;
                }
                else
                {
                    this.useProxy = false;
                }

                sValue = nodeIterator.Current.GetAttribute("proxyaddress", string.Empty);
                this.proxyAddress = sValue;

                sValue = nodeIterator.Current.GetAttribute("proxyport", string.Empty);
                // TryParse already leaves 0 when it fails; the assignment below makes that default
                // explicit.
                if (!Int32.TryParse(sValue, out this.proxyPort))
                {
                    this.proxyPort = 0;
                }

                sValue = nodeIterator.Current.GetAttribute("proxyusername", string.Empty);
                this.ProxyUsername = sValue;

                sValue = nodeIterator.Current.GetAttribute("proxypassword", string.Empty);
                this.proxyPassword = sValue;

                sValue = nodeIterator.Current.GetAttribute("proxytype", string.Empty);
                // Assigned through the property so the setter's filtering applies; for example
                // "http" is stored as "HTTP".
                this.ProxyType = sValue;

                sValue = nodeIterator.Current.GetAttribute("protocolversion", string.Empty);
                sValue = sValue.ToUpper();
                int nValue;
                // For example "3" parses to 3, while a missing or non-numeric value leaves
                // ProtocolVersion at 0.
                if (Int32.TryParse(sValue, out nValue))
                {
                    this.ProtocolVersion = nValue;
                }
                else
                {
                    this.ProtocolVersion = 0;
                }


                sValue = nodeIterator.Current.GetAttribute("xceedlogging", string.Empty);
                this.XceedLogging = sValue;

                sValue = nodeIterator.Current.GetAttribute("timeout", string.Empty);
                if (Int32.TryParse(sValue, out nValue))
                {
                    this.Timeout = nValue;
                }
                else
                {
                    this.Timeout = 0;
                }

                sValue = nodeIterator.Current.GetAttribute("keepaliveinterval", string.Empty);
                if (Int32.TryParse(sValue, out nValue))
                {
                    this.KeepAliveInterval = nValue;
                }
                else
                {
                    this.KeepAliveInterval = 0;
                }

                // *** amazon
                sValue = nodeIterator.Current.GetAttribute("accesskey", string.Empty);
                this.accessKey = sValue;
                sValue = nodeIterator.Current.GetAttribute("secretkey", string.Empty);
                this.secretKey = sValue;
                sValue = nodeIterator.Current.GetAttribute("regionendpoint", string.Empty);
                this.regionEndpoint = sValue;

                sValue = nodeIterator.Current.GetAttribute("encryptionmethodaws", string.Empty);
                sValue = sValue.ToUpper();
                // Starts at None, so an unrecognised method, for example "AES", keeps None because
                // the default case changes nothing.
                this.encryptionMethodAws = ServerSideEncryptionMethods.None;
                switch (sValue)
                {
                    case "NONE": this.encryptionMethodAws = ServerSideEncryptionMethods.None; break;
                    case "DEFAULT": this.encryptionMethodAws = ServerSideEncryptionMethods.DefaultEncryption; break;
                    case "PASSWORD": this.encryptionMethodAws = ServerSideEncryptionMethods.PasswordEncryption; break;
                    default: break;
                }

                sValue = nodeIterator.Current.GetAttribute("passwordaws", string.Empty);
                this.passwordAws = sValue;


                // *** incoming transfergroup
                XPathNodeIterator transferGroupIterator;
                // The paths below are absolute, so they search the whole document from its root
                // and find this job again by its name attribute. They do not look below the
                // current element.
                XPathNavigator nav = nodeIterator.Current.Clone();
                string selectString = "/config/joblist/job[@name='" + this.name + "']/incoming/transfergroups/transfergroup";

                transferGroupIterator = nav.Select(selectString);
                // Select returns an iterator even when nothing matches. A job without incoming
                // groups therefore still gets a new collection, which is handed an empty iterator.
                if (transferGroupIterator != null)
                {
                    this.IncomingTransferCollection = new AlreTorCollection();
                    this.IncomingTransferCollection.Direction = TransferDirection.Incoming;
                    this.IncomingTransferCollection.FillFromXml(transferGroupIterator);
                }

                // *** outgoing transfergroup

                selectString = "/config/joblist/job[@name='" + this.name + "']/outgoing/transfergroups/transfergroup";

                // Reuses the same navigator with the outgoing path; the result is handled just
                // like the incoming one.
                transferGroupIterator = nav.Select(selectString);
                if (transferGroupIterator != null)
                {
                    this.OutgoingTransferCollection = new AlreTorCollection();
                    this.OutgoingTransferCollection.Direction = TransferDirection.Outgoing;
                    this.OutgoingTransferCollection.FillFromXml(transferGroupIterator);
                }

            }

            return retVal;
        }
        /// <summary>
        /// Loads the whole file, selects job elements whose name attribute equals Name, and fills
        /// from the first match only. It returns false when no element matches and true otherwise.
        /// Errors raised while loading the file go to the caller.
        /// </summary>
        public bool FillFromXml(string JobListFile)
        {
            XPathNodeIterator nodeIterator;
            bool retVal = true;

            // ****** file laden
            XPathDocument myXpDoc = new XPathDocument(JobListFile);

            nodeIterator = myXpDoc.CreateNavigator().Select("/config/joblist/job[@name='" + this.name + "']");
            if (nodeIterator == null)
            {
                return false;
            }

            if (nodeIterator != null)
            {
                // MoveNext places the iterator on the first match. FillFromXml(iterator) reads
                // Current, so it has to be called only after this step succeeds.
                if (nodeIterator.MoveNext() == true)
                {
                    FillFromXml(nodeIterator);
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        public string AccessKey 
        {
            get { return accessKey; }
            set { accessKey = value; }
        }

        public string SecretKey
        {
            get { return secretKey; }
            set { secretKey = value; }
        }

        public string RegionEndpoint
        {
            get { return regionEndpoint; }
            set { regionEndpoint = value; }
        }
    }
}
