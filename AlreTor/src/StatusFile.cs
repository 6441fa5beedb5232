using System;
using System.IO;
using System.Threading;

namespace AlreTor
{
    /// <summary>
    /// Klasse om te loggen in een bestand.
    /// Zorgt er voor dat loggen onder mult-processors niet problematich is.
    /// </summary>
    /// <remarks>
	/// Deze class is een singleton.
	/// </remarks>
	public class StatusFile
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
		private static StatusFile single;
		
		/// <summary>
		/// Singleton data member.
		/// contains a boolean value indication whether the object has already been
		/// created. The object cannot be created from the default constructor but only
		/// by way of the GetInstance() method.
		/// </summary>
		private static bool created = false;
		
		/// <summary>
		/// deletePrivious previous
		/// </summary>
		private static bool deleteprevious = true;

		/// <summary>
		/// Toegang tot het deletePrevious previous
		/// </summary>
		public bool DeletePrevious
		{
			get
			{
				return deleteprevious;
			}
			set
			{
				deleteprevious = value;
			}
		}


		/// <summary>
		/// sw de tekst file met de logging
		/// </summary>
		private FileStream flLog;
		
		/// <summary>
		/// De file stream toegang tot de logging file
		/// </summary>
		private static StreamWriter sw;
		
		/// <summary>
		/// Geef aan dat we willen loggen of niet. default = uit.
		/// </summary>
		private bool bEnabled = false;

		/// <summary>
		/// Toegang tot het enablen
		/// </summary>
		public bool Enabled
		{
			get
			{
				return bEnabled;
			}
			set
			{
				bEnabled = value;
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
				if (bEnabled)
				{
					bool jawel = false;
					
					if (value != null)
					{
                        if (value != string.Empty)
                            jawel = true;
					}

					if (jawel)
					{
						// ook niet toekennen als de nieuwe logname gelijk is
						// aan de bestaande logname.
						if (sLogName != null)
						{
							if (sLogName.Equals(value))
							{
								jawel = false;
							}
						}

						if (jawel)
						{
							// wel toekennen.
							sLogName = value;

							// sluit het eerste bestand
							CloseLogFile();

							// open de file opnieuw		
							// eerste logregel
							OpenLogFile(true);

							// sluit het log bestand
							CloseLogFile();
						}
					}
				}
			}

		} // end of property

		/// <summary>
		/// De private constructor
		/// </summary>
		private StatusFile()
		{
			sLogName = @"c:\temp\RetTransferStatus.txt";
			single = this;
			deleteprevious = true;
			created = true;
			sw = null;

		}

		/// <summary>
		/// Creertop ieder instance field een leeg bestand als de badging is ingeschakeld
		/// </summary>
		public void CreateEmpty()
		{
			if (Enabled)
			{
				OpenLogFile();
				CloseLogFile();
			}
		}
		/// <summary>
		/// open het logbestand
		/// </summary>
		public bool OpenLogFile(bool LogEerste = false)
		{
			if (bEnabled)
			{
				if (sw != null)
				{
					sw.Close();
					sw.Dispose();
					sw = null;
				}

				// maak het bestaande logfile leeg
				try
				{
					if (LogEerste && deleteprevious)
					{
						if (System.IO.File.Exists(sLogName))
						{
							System.IO.File.Delete(sLogName);
						}
					}
				}
				catch (Exception)
				{
					// geef haar potdorie op!
				}

				flLog = new FileStream(sLogName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
				flLog.Seek(0, SeekOrigin.End);

				try
				{
					sw = new StreamWriter(flLog);
				}
				catch (Exception)
				{
					throw new Exception("Rettransfer could not open statusfile " + sLogName);
				}

			}
			return (true);
		}

		/// <summary>
		/// sluit het logbestand?
		/// </summary>
		public void CloseLogFile()
		{
			if (bEnabled)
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
		}
		
		/// <summary>
		/// Toegang tot de class door een statische functie.
		/// </summary>
		/// <returns></returns>
		public static StatusFile GetInstance()
		{				
			if (!created)
			{
				// eerste keer aanroepen, creeer
				single = new StatusFile();
				created = true;
			}

			return (single);
		} // end of GetInstance

		/// <summary>
		/// soorten direction
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// put
			/// </summary>
			Put = 1,
			/// <summary>
			/// get
			/// </summary>
			Get = 2,
		};
		
		/// <summary>
		/// Zit het loglevel er in...
		/// zo ja: log de melding.
		/// </summary>
		/// <param name="sFileName">De melding om te loggen.</param>
		/// <param name="code">de return brlp code</param>
		/// <param name="dir">richting van het bericht</param>
		/// <returns>true als goed</returns>
		public bool LogStatus(string sFileName, int code, Direction dir)
		{
			if (bEnabled)
			{
				bool bRetval = true;
				bool bContinue = false;

				int LockMaxTries=100; // het aantal keer dat hij het probeert te lezen nadat hij het niet kon locken
				int LockTryCount = 0; 

				try
				{
					if (sw == null)
					{
						// open het logbestand
						OpenLogFile();
					}
					if (sw != null)
					{
						string sOp;
						if(dir==Direction.Get)
							sOp="2";
						else
							sOp="1";

						string aMessage = string.Format("{0},{1},{2},{3}",System.DateTime.Now.ToString("s"),sFileName,code,sOp);

						// Lees de lengte van het bestand (even, maar ongelocked) en lock dan het laatste stukje bestand,
						// zo weet hij zeker dat de length zich tussen dit move en lock niet wijzigt.
						// seek en lock het laatste byte van het bestand....

						// lock een kleine stukje bestand met extra lengte, maar netjes gealigned,
						// zodat we heel lang andere lezers kunnen laten lezen.
						// dit is een hack. ....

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
								// dat er een nieuw lock bijkomt.
								// wacht even.
								bContinue = true;
								Thread.Sleep(10);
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
							((FileStream)sw.BaseStream).Unlock(origLoc,1000);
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
			return(true);
		} // end of log
	} // end of class StatusFile
} // end of namespace AlreTor
