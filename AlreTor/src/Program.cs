/*
 * Parses the command line, configures the shared file logger, and chooses the XML job file and
 * whether a window is shown. It then passes the job name, file and UI flag to Form1 and runs it as
 * the Windows Forms message loop. The help switch ends the program before logging is configured.
 * The keep-log flag and log level are set before the form exists. Without a UI, the program exits
 * unless both an XML file and a job name are known.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using Xceed.Ftp;

namespace AlreTor
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
            // Registered first, so the handler is in place before any later step can throw.
            LORROLIO.Support.Tools.GalsaNo.UnhandledExceptionManager.AddHandler();

            #region init licens keys of different vendors

            // The vendor licence keys are assigned before any FTP, SFTP or file-system component
            // from these libraries can be used.
            Xceed.Ftp.Licenser.LicenseKey = "<XCEED_FTP_LICENSE_KEY>";
            Xceed.SSH.SFtp.Licenser.LicenseKey = "<XCEED_SFTP_LICENSE_KEY>";
            Xceed.SSH.Client.Licenser.LicenseKey = "<XCEED_SFTP_LICENSE_KEY>";
            Xceed.FileSystem.Licenser.LicenseKey = "<XCEED_FILESYSTEM_LICENSE_KEY>";

            #endregion

            // Both visual-style calls have to run before the first window is created.
            Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
            
            String sXmlFile;
            String sJobName;
            String sUserinterface;

            // Each test below treats a null lookup as "switch not given".
            Arguments myArgs = new Arguments(Args);

            if (myArgs["xml"] != null)
                sXmlFile = myArgs["xml"];
            else
                sXmlFile = string.Empty;

            if (myArgs["job"] != null)
                sJobName = myArgs["job"];
            else
                sJobName = string.Empty;

            // keeplog is a presence flag: giving the switch with any value, even an empty one,
            // turns it on.
            bool bKeeplog;
            if (myArgs["keeplog"] != null)
                bKeeplog = true;
            else
                bKeeplog = false;

            // Any of h, help or ? shows the usage text and returns before the logger is touched or
            // the form is created.
            if ((myArgs["h"] != null) || (myArgs["help"] != null) || (myArgs["?"] != null))
            {
                MessageBox.Show(
                                    "Usage:\n" +
                                    "alretor [/xml=file] /job=name [/loglevel=1|2|3|4|5] [/UI=true|false]\n" +
                                    "\n"+
                                    "/xml : Use the file instead of the default xml file.\n" +
                                    "/job : Select a job within the xml file to execute.\n" +
                                    "/loglevel: Select the loging level. 1=Debug, 2=Verbose, 3=Normal, 4=Error, 5=Fatal\n" +
                                    "/UI : Select true to show a userinterface, select false to hide the userinterface.\n" +
                                    "\n" +
                                    "/keeplog : Do not delete logfiles at startup.\n" +
                                    "\n" +
                                    "See alretor.exe.config for the name of the default xml file."
                                    , "Commandline Parameters"
                                );
                return;
            }

            FileLogging.GetInstance().SetKeepLog(bKeeplog);

            // Without a loglevel switch the level is Normal (3).
            if (myArgs["loglevel"] != null)
            {
                String sLogLevel = myArgs["loglevel"];
                int nLogLevel;
                // TryParse rejects non-numeric text such as /loglevel=high, and in that case no
                // level is set here.
                if ((sLogLevel != null) && (sLogLevel.Length > 0) && (int.TryParse(sLogLevel,out nLogLevel)))
                {
                    if ((nLogLevel > 0) && (nLogLevel < 7))
                    {
                        FileLogging log = FileLogging.GetInstance(); 
                        // Maps the documented 1 to 5 onto logger levels. For example, /loglevel=2
                        // selects Verbose, and 3 selects Normal, the same level used when the switch
                        // is absent.
                        switch (nLogLevel)
                        {
                            case 1:
                                log.CurrentLevel = FileLogging.LogLevel.Debug;
                                break;
                            case 2:
                                log.CurrentLevel = FileLogging.LogLevel.Verbose;
                                break;
                            case 3:
                                log.CurrentLevel = FileLogging.LogLevel.Normal;
                                break;
                            case 4:
                                log.CurrentLevel = FileLogging.LogLevel.Error;
                                break;
                            case 5:
                                log.CurrentLevel = FileLogging.LogLevel.Fatal;
                                break;
                        }
                    }
                }
            }
            else
                FileLogging.GetInstance().CurrentLevel = FileLogging.LogLevel.Normal;

            if (myArgs["UI"] != null)
                sUserinterface = myArgs["UI"];
            else
                sUserinterface = string.Empty;

            bool bUserinterface;
            // The comparison ignores case. TRUE, true or an absent switch show the window, while
            // any other value, such as false or no, hides it.
            if (sUserinterface.ToUpper().Equals("TRUE"))
                bUserinterface = true;
            else
                if (sUserinterface == string.Empty)
                    bUserinterface = true;
                else
                    bUserinterface = false;



            // With no /xml switch, the xml key from the application config file is used. If the
            // key is missing or the read fails, the file name becomes an empty string.
            if (sXmlFile == string.Empty)
            {
                AppSettingsReader reader = new AppSettingsReader();
                string sFileName = null;
                try
                {
                    sFileName = reader.GetValue("xml",typeof(String)).ToString();
                }
                catch (Exception)
                {
                    sFileName = string.Empty;
                }

                sXmlFile = sFileName;
            }

            // A hidden run needs both an XML file and a job name. If either is still empty, the
            // program ends before the form is created.
            if (!bUserinterface)
            {
                if (sXmlFile == string.Empty)
                    return;
                if (sJobName == string.Empty)
                    return;
            }


            // The three properties are set before Application.Run, so they hold their values by
            // the time the form is loaded and shown.
            Form1 frm = new Form1();


            frm.HasUserinterface = bUserinterface;
            frm.JobName = sJobName;
            frm.XmlFile = sXmlFile;

            Application.Run(frm);
        }
    }
}
