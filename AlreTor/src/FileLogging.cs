using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AlreTor
{
    /// <summary>
    /// Klasse om te loggen in een bestand.
    /// Zorgt er voor dat loggen onder mult-processors niet problematich is.
    /// </summary>
	/// <remarks>
	/// Deze class is een singleton.
	/// </remarks>
	public class FileLogging
	{
		/// <summary>
		/// Wat is de naam van de logfile
		/// </summary>
		private static string sLogName;
		
		/// <summary>
		/// Singleton data member.
		/// it cannot be created from the default constructor but only
		/// by way of the GetInstance() method.
		/// </summary>
		private static FileLogging single;
		
		/// <summary>
		/// Singleton data member.
		/// contains a boolean value indication whether the object has already been
		/// created. The object cannot be created from the default constructor but only
		/// by way of the GetInstance() method.
		/// </summary>
		private static bool created = false;
		
		/// <summary>
		/// de tekst file met de logging
		/// </summary>
		private FileStream flLog;
		
		/// <summary>
		/// De file stream toegang tot de logging file
		/// </summary>
		private static StreamWriter sw;
		
		/// <summary>
		/// Geef aan welk level van logging gedaan moet worden.
		/// </summary>
		private static LogLevel currentLevel;
		
		private static bool bKeepLog;

		/// <summary>
		/// Toegang tot het loglevel
		/// </summary>
		public LogLevel CurrentLevel
		{
			get
			{
				return currentLevel;
			}
			set
			{
				currentLevel = value;
			}
		}
		
		/// <summary>
		/// Toegan gtot de naam van het logbestand
		/// </summary>
		public string LogName
		{
			get
			{
				return sLogName;
			}
			set
			{
				bool jawel = false;
				
				if (value != null)
				{
					if (value != string.Empty)
					{
						jawel = true;
					}
				}

				if (jawel)
				{
					// ook niet toekennen als de nieuwe logname gelijk is
					// aan de bestaande logname.
					if (sLogName != null)
					{
						if (sLogName.Equals(value.IncludeDate()))
						{
							jawel = false;
						}
					}

                    if (jawel)
                    {
                        // wel toekennen.
                        string sPreviousLogName = sLogName;
                        sLogName = value.IncludeDate();
                        try
                        {
                            // sluit het eerste bestand
                            CloseLogFile();

                            // maak de bestaande file leeg
                            if (!bKeepLog)
                            {
                                CleanLogFile();
                            }

                            // open de file opnieuw		
                            // eerste logregel
                            OpenLogFile(true);

                        }
                        catch (Exception ex)
                        {
                            // the new file cannot be opened: keep logging to the previous one and say why
                            sLogName = sPreviousLogName;
                            LogMessage(LogLevel.Error, string.Format("Log file {0} could not be opened: {1}", value.IncludeDate(), ex.Message));
                            return;
                        }
                        finally
                        {
                            CloseLogFile();
                        }
                    }
                }
			}
		}

		/// <summary>
		/// De private constructor
		/// </summary>
		private FileLogging()
		{
			currentLevel = LogLevel.Debug;
            sLogName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\acasync.log";
			single = this;
			created = true;
			sw = null;
			bKeepLog = false;
		}

		/// <summary>
		/// Maak het logbestand leeg
		/// </summary>
		public bool CleanLogFile()
		{
			if (sw != null)
			{
				sw.Close();
				sw.Dispose();
				sw = null;
			}
			try
			{
				if (System.IO.File.Exists(sLogName))
				{
					System.IO.File.Delete(sLogName);
				}
			}
			catch (Exception)
			{
				// geef haar potdorie op!
			}
			
			return (true);	
		}
		
		/// <summary>
		/// Open het logbestand
		/// </summary>
		public bool OpenLogFile(bool LogEerste = false)
		{
			bool bAlExists = false;
			if (System.IO.File.Exists(sLogName))
			{
				bAlExists = true;
			}
			
			try
			{
			    flLog = new FileStream(sLogName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
			}
			catch(Exception ex)
			{
                if (System.IO.Directory.Exists(sLogName))
                {
                    throw new Exception(string.Format("{0} should not be a directoryname but a filename.", sLogName), ex);
                }
                else
                {
                    throw ex;
                }
			}
				
			if (bAlExists)
			{
			    flLog.Seek(0, SeekOrigin.End);	
			}

			try
			{
			    sw = new StreamWriter(flLog);
			}
			catch(Exception)
			{
					Application.Exit();
					return (false);
			}
			
			if (LogEerste)
			{
				// maak ruimte genoeg om het te zien in het logfile
				LogMessage(LogLevel.Fatal,"");
				LogMessage(LogLevel.Fatal,
                    string.Format(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Log Session opened on {0}", System.DateTime.Now.ToString()));

		        Assembly[] assemblies = System.Threading.Thread.GetDomain().GetAssemblies();
				for(int i=0;i<assemblies.Length;i++)
				{
					LogMessage(LogLevel.Verbose,string.Format("Application : {0} Version: {1}",assemblies[i].GetName().Name, assemblies[i].GetName().Version));
				}

			    LogMessage(LogLevel.Fatal,"");
			}
			return (true);		
		}

		/// <summary>
		/// sluit het logbestand
		/// </summary>
		public void CloseLogFile()
		{
			if (sw != null)
			{
				sw.Close();
				sw.Dispose();
				sw = null;
				
				flLog.Close();
				flLog.Dispose();
				flLog = null;
			}
		}
		
		/// <summary>
		/// Toegang tot de class door een statische functie.
		/// </summary>
		/// <returns></returns>
		public static FileLogging GetInstance()
		{				
			if (!created)
			{
				// eerste keer aanroepen, creeer
				single = new FileLogging();
				created = true;
			}

			return (single);
		} // end of GetInstance

		/// <summary>
		/// Zit het loglevel er in...
		/// zo ja: log de melding.
		/// </summary>
		/// <param name="theLevel">Het melding niveau die er uit moet</param>
		/// <param name="sMessage">De melding om te loggen.</param>
		/// <returns>true als goed</returns>
		public bool LogMessage(LogLevel theLevel, string sMessage)
		{
			bool bRetval = true;
			bool bContinue = false;

			// als het het geval is.
			if(theLevel < currentLevel)
			{
				// niks te doen
				return(true);
			}

			if (sw == null)
			{
				// open het logbestand en toon een alle logmessages
				OpenLogFile();
			}

			try
			{
			if (sw != null)
				{
					int iPid = Process.GetCurrentProcess().Id;
					string sMachine = Environment.MachineName;
					string aMessage = string.Format("{0}/{1,8}\t{2}: {3}", sMachine, iPid, System.DateTime.Now.ToString(), sMessage);

					// Lees de lengte van het bestand (even, maar ongelocked) en lock dan het laatste stukje bestand,
					// zo weet hij zeker dat de length zich tussen dit move en lock niet wijzigt.
					// seek en lock het laatste byte van het bestand....
					int LockTryCount = 0;
					int LockMaxTries = 100;

					// seek en lock het laatste byte van het bestand....
					long origLoc = sw.BaseStream.Length - 1;
					if (origLoc <= 0)
					{
						origLoc = 0;
					}

					bContinue = true;
					while (bContinue)
					{
						// zeg maar aan de lezer dat we lezen.
						bContinue = false;

						// en probeer een byte te locken.
						try
						{						
							((FileStream)sw.BaseStream).Lock(origLoc,1000);
						}
						catch (IOException)
						{
							// kon niet locken, de locks in die file zijn wat hoog, het kan per lezen gebeuren
                            // dat er een nieuwe lock bijkomt.
							// wacht even.
							bContinue = true;
							System.Threading.Thread.Sleep(10);
						}

						// ga door indien het nog niet gelukt is.
						if (bContinue)
						{
							LockTryCount++;
							if (LockTryCount>LockMaxTries)
							{	
								// te vaak geprobeerd, blijkbaar lukt het dus niet, je moet op een andere plek zijn.
								bContinue = false;
							}
						}
					}
					// move naar het eind van het bestand.
					sw.BaseStream.Seek(0,SeekOrigin.End);

					sw.WriteLine(aMessage);
					sw.Flush();
					
                    try
                    {
                        ((FileStream)sw.BaseStream).Unlock(origLoc, 1000);
                    }
                    catch
                    { }
				}
				else
				{
					bRetval = false;
				}
			}
			finally
			{
				// sluit het bestand, omdat we het open en dicht doen, kunnen we ook tussendoor lezen
				CloseLogFile();
			}
			return(bRetval);
		}

		public void SetKeepLog(bool KeepLog)
		{
			bKeepLog = KeepLog;
		}

		/// <summary>
		/// De levels van de logging
		/// </summary>
		public enum LogLevel
		{
			/// <summary>
			/// Debugging, voortdurend, alles
			/// </summary>
			Debug = 1,
			/// <summary>
			/// Uitgebreid
			/// </summary>
			Verbose = 2,
			/// <summary>
			/// Normale dingen
			/// </summary>
			Normal = 3,
			/// <summary>
			/// Compact
			/// </summary>
			Compact = 4,
			/// <summary>
			/// Een fout
			/// </summary>
			Error = 5,
			/// <summary>
			/// Het programma stopt er mee.
			/// </summary>
			Fatal = 6,
		};
		
	} // end of class FileLogging
} // end of namespace AlreTor
