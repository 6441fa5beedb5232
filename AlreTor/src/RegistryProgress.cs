/*
 * Keeps transfer progress as string values under HKLM\Software\LORROLIO\AlreTor, so that one run
 * can write it and another can read it. The progress covers the local and remote file names, the
 * percent done on the current file, the file count and the current index. A single shared instance
 * comes from GetInstance, which opens the key chain either for writing, creating any missing keys,
 * or read-only. Every getter rereads the registry and every setter writes straight through, so the
 * static fields only hold the last value seen.
 */
using System;
using System.Windows.Forms;
using Xceed.Ftp;
using Microsoft.Win32;

namespace AlreTor
{
    class RegistryProgress
    {
        #region declaration

        /// <summary>
        /// single and created track the one shared instance. All key handles are static and are
        /// replaced whenever the instance is rebuilt.
        /// </summary>
        private static RegistryProgress single;
        private static bool created = false;

        private static RegistryKey Hklm;
        private static RegistryKey HkSoftware;
        private static RegistryKey HkLorrolio;
        private static RegistryKey HKAlreTor;

        private static String sLocalFileName;
        private static String sRemoteFileName;
        private static int nFilePercentCompleet;
        private static long nTotalFiles;
        private static long nCurrentFile;
        private static bool isWritable = false;

        public bool IsWritable
        {
            get { return isWritable; }
        }
        #endregion

        #region constructor

        private int it = 0;
        /// <summary>
        /// Writable mode creates each key in the chain if it is missing. Read-only mode opens the
        /// existing keys without write access; a key that no writer has created yet stays null.
        /// </summary>
        private RegistryProgress(bool bWritable)
        {
            single = this;
            created = true;

            Hklm = Registry.LocalMachine;
            if (bWritable)
            {
                HkSoftware = Hklm.CreateSubKey("Software");
                HkLorrolio = HkSoftware.CreateSubKey("LORROLIO");
                HKAlreTor = HkLorrolio.CreateSubKey("AlreTor");
                isWritable = true;
            }
            else
            {
                HkSoftware = Hklm.OpenSubKey("Software");
                HkLorrolio = HkSoftware.OpenSubKey("LORROLIO");
                HKAlreTor = HkLorrolio?.OpenSubKey("AlreTor");
                isWritable = false;
            }
        }


        #endregion

        #region construction

        /// <summary>
        /// Closes the key handles from the innermost key outward and nulls them. It is called only
        /// by GetInstance when the instance is replaced.
        /// </summary>
        private void Dispose()
        {
            if (HKAlreTor != null)
            { 
                HKAlreTor.Close();
                HKAlreTor = null;
            }
            if (HkLorrolio != null)
            { 
                HkLorrolio.Close();
                HkLorrolio = null;
            }
            if (HkSoftware != null)
            { 
                HkSoftware.Close();
                HkSoftware = null;
            }
            if (Hklm != null)
            { 
                Hklm.Close();
                Hklm = null;
            }
        }

        /// <summary>
        /// Returns the shared instance and rebuilds it when the requested mode differs. For
        /// example, GetInstance(false) after GetInstance(true) closes the writable keys and reopens
        /// them read-only, so each switch of mode costs a reopen.
        /// </summary>
        public static RegistryProgress GetInstance(bool bWritable)
        {
            if (!created)
            {
                single = new RegistryProgress(bWritable);
                created = true;
            }
            else
                if (single.IsWritable != bWritable)
                {
                    single.Dispose();
                    single = new RegistryProgress(bWritable);
                    created = true;
                }

            return single;
        }
        #endregion

        #region methods

        public String LocalFileName
        {
            get
            {
                sLocalFileName = LoadSetting("LocalFileName");
                return sLocalFileName;
            }
            set
            {
                sLocalFileName = value;
                StoreSetting("LocalFileName", sLocalFileName);
            }
        }

        public String RemoteFileName
        {
            get
            {
                sRemoteFileName = LoadSetting("RemoteFileName");
                return sRemoteFileName;
            }
            set
            {
                sRemoteFileName = value;
                StoreSetting("RemoteFileName", sRemoteFileName);
            }
        }

        /// <summary>
        /// Numbers are stored as decimal strings and parsed back on read, so a value written by
        /// another process is seen on the next get. A value never stored reads as 0.
        /// </summary>
        public int FilePercentCompleet
        {
            get 
            {
                int.TryParse(LoadSetting("FilePercentCompleet"), out nFilePercentCompleet);
                return nFilePercentCompleet;
            }
            set 
            { 
                nFilePercentCompleet = value;
                StoreSetting("FilePercentCompleet", nFilePercentCompleet.ToString());
            }
        }

        public long TotalFiles
        {
            get
            {
                long.TryParse(LoadSetting("TotalFiles"), out nTotalFiles);
                return nTotalFiles;
            }
            set
            {
                nTotalFiles = value;
                StoreSetting("TotalFiles", nTotalFiles.ToString());
            }
        }

        public long CurrentFile
        {
            get
            {
                long.TryParse(LoadSetting("CurrentFile"), out nCurrentFile);
                return nCurrentFile;
            }
            set
            {
                nCurrentFile = value;
                StoreSetting("CurrentFile", nCurrentFile.ToString());
            }
        }

        /// <summary>
        /// A missing value, or a missing key, reads as an empty string rather than null.
        /// </summary>
        private String LoadSetting(String p)
        {
            return HKAlreTor?.GetValue(p, string.Empty).ToString() ?? string.Empty;
        }

        /// <summary>
        /// Every write uses RegistryValueKind.String, including the numeric properties. The it
        /// counter cycles from 1 to 100: the 101st increment resets it to 1.
        /// </summary>
        private void StoreSetting(String p, String value)
        {
            it++;
            HKAlreTor.SetValue(p, value, RegistryValueKind.String);
            if (it > 100)
                it = 1;
        }

        #endregion

    }
}
