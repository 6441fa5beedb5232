/*
 * Runs one named transfer job from an XML job list, either in a visible window or hidden.
 * Form1_Load checks the job list file, loads the global settings and sets up file logging, then
 * starts timerStart. When timerStart fires, it builds the job and chooses one of three ways to run
 * it: directly, on a dial-up connection that is already open, or after dialing one whose Connected
 * event starts the work. Each completion handler ends in HandleEnd. In a visible window, HandleEnd
 * shows a counting-down Close button; when hidden, it exits the process at once. AddMessage and
 * SetVoortgang may be called from executor threads, so they marshal their work to the UI thread.
 */
#region NameSpaces
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using LORROLIO.Support.Tools.Ras;
using LORROLIO.Support.Tools.GalsaNo;
using Microsoft.Win32;

using System.IO;
using System.Threading;
#endregion

namespace AlreTor
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		#region private members
		/// <summary>
		/// Seconds left in the auto-close countdown; HandleEnd sets it and timerAutoClose_Tick
		/// counts it down.
		/// </summary>
		int nTeller;
		string xmlFile;
		/// <summary>
		/// Set by Form1_Load when no usable job list file was given; timerStart_Tick checks it
		/// again before it does any work.
		/// </summary>
		bool bMustStop;
		/// <summary>
		/// Stays null until timerStart_Tick creates the job; rasConnection1_Connected runs the job
		/// only when it is set, and otherwise tears the connection down and ends.
		/// </summary>
		AlreTorJob theJob;
		/// <summary>
		/// Defaults to true. When false, the form is hidden, AddMessage writes nothing, and
		/// HandleEnd exits immediately instead of counting down.
		/// </summary>
		bool hasUserinterface;
		string jobName;
		/// <summary>
		/// The validated copy of xmlFile; both GlobalData.LoadFromXml and AlreTorJob.FillFromXml
		/// read from it.
		/// </summary>
		string theFile;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Timer timerStart;
		private LORROLIO.Support.Tools.Ras.RasConnection rasConnection1;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.ListBox lbMessages;
		private System.Windows.Forms.ProgressBar voortgang;
		private System.Windows.Forms.Button butClose;
		private System.Diagnostics.EventLog eventLogger;
		private System.Windows.Forms.Timer timerAutoClose;
		#endregion

		#region properties
		/// <summary>Full path and Filename to Jodlist XML configuration file.</summary>
		public string XmlFile
		{
			get {return xmlFile;}
			set { xmlFile = value;}
		}
		/// <summary>Does this application present userinterface ?</summary>
		public bool HasUserinterface 
		{
			get {return hasUserinterface;}
			set {hasUserinterface = value;}
		}
		/// <summary>Which job should be executed</summary>
		public string JobName 
		{
			get {return jobName;}
			set {jobName = value;}
		}
		#endregion
		/// <summary>
		/// Only sets defaults; the caller must set XmlFile, JobName and HasUserinterface before the
		/// form loads, because Form1_Load reads them.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// clear stuff
			xmlFile = string.Empty;
			jobName = string.Empty;
			hasUserinterface = true;
			bMustStop = false;
			theJob = null;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Both timers tick every 1000 ms. timerStart delays the job until loading is done, and
		/// timerAutoClose drives the close countdown.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.timerStart = new System.Windows.Forms.Timer(this.components);
			this.lblMessage = new System.Windows.Forms.Label();
			this.lbMessages = new System.Windows.Forms.ListBox();
			this.voortgang = new System.Windows.Forms.ProgressBar();
			this.rasConnection1 = new LORROLIO.Support.Tools.Ras.RasConnection(this.components);
			this.butClose = new System.Windows.Forms.Button();
			this.eventLogger = new System.Diagnostics.EventLog();
			this.timerAutoClose = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.rasConnection1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eventLogger)).BeginInit();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(530, 12);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Stuur";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Visible = false;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(530, 41);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 1;
			this.button2.Text = "Haal op";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Visible = false;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// timerStart
			// 
			this.timerStart.Interval = 1000;
			this.timerStart.Tick += new System.EventHandler(this.timerStart_Tick);
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new System.Drawing.Point(527, 79);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(0, 13);
			this.lblMessage.TabIndex = 2;
			// 
			// lbMessages
			// 
			this.lbMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbMessages.FormattingEnabled = true;
			this.lbMessages.Location = new System.Drawing.Point(13, 13);
			this.lbMessages.Name = "lbMessages";
			this.lbMessages.Size = new System.Drawing.Size(592, 251);
			this.lbMessages.TabIndex = 3;
			// 
			// voortgang
			// 
			this.voortgang.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.voortgang.Location = new System.Drawing.Point(13, 273);
			this.voortgang.Name = "voortgang";
			this.voortgang.Size = new System.Drawing.Size(514, 23);
			this.voortgang.TabIndex = 4;
			// 
			// rasConnection1
			// 
			this.rasConnection1.CallbackNumber = null;
			this.rasConnection1.Domain = null;
			this.rasConnection1.EntryName = null;
			this.rasConnection1.Password = "RAS_PASSWORD";
			this.rasConnection1.Phonebook = "";
			this.rasConnection1.PhoneNumber = "555";
			this.rasConnection1.SynchronizingObject = this;
			this.rasConnection1.UserName = "ras";
			this.rasConnection1.DialNotify1 += new LORROLIO.Support.Tools.Ras.RasDialNotify1EventHandler(this.rasConnection1_DialNotify1);
			this.rasConnection1.Error += new LORROLIO.Support.Tools.Ras.RasErrorEventHandler(this.rasConnection1_Error);
			this.rasConnection1.Connected += new System.EventHandler(this.rasConnection1_Connected);
			this.rasConnection1.Disconnected += new System.EventHandler(this.rasConnection1_Disconnected);
			// 
			// butClose
			// 
			this.butClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.butClose.Enabled = false;
			this.butClose.Location = new System.Drawing.Point(530, 273);
			this.butClose.Name = "butClose";
			this.butClose.Size = new System.Drawing.Size(75, 23);
			this.butClose.TabIndex = 5;
			this.butClose.Text = "Close";
			this.butClose.UseVisualStyleBackColor = true;
			this.butClose.Visible = false;
			this.butClose.Click += new System.EventHandler(this.butClose_Click);
			// 
			// eventLogger
			// 
			this.eventLogger.Log = "Application";
			this.eventLogger.Source = "PribeDor";
			this.eventLogger.SynchronizingObject = this;
			// 
			// timerAutoClose
			// 
			this.timerAutoClose.Interval = 1000;
			this.timerAutoClose.Tick += new System.EventHandler(this.timerAutoClose_Tick);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(617, 308);
			this.Controls.Add(this.butClose);
			this.Controls.Add(this.voortgang);
			this.Controls.Add(this.lbMessages);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Text = "LORROLIO 3rd Party Transfer Module";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.rasConnection1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eventLogger)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
		#region button eventhandlers for debug purposes
		private void button1_Click(object sender, System.EventArgs e)
		{
			

		}

		

		#endregion
		#region Form event handlers
		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Appends the product version to the title, so every window shows which build ran.
			this.Text = this.Text + " - " + Application.ProductVersion.ToString();
			// An empty path, or a path to a file that does not exist, sets bMustStop, reports the
			// problem and ends through HandleEnd.
			if (xmlFile != string.Empty) 
			{
				theFile = xmlFile;
				if (! System.IO.File.Exists(theFile)) 
					bMustStop = true;
			}
			else 
			{
				bMustStop = true;
			}
			if (bMustStop) 
			{
				// Without a UI, AddMessage would write nothing, so the error goes to the
				// Application event log under the form's source instead.
				if (HasUserinterface)
					AddMessage("There is no valid JobList XML file specified.");
				else 
					eventLogger.WriteEntry("There is no valid JobList XML file specified.", EventLogEntryType.Error);
				HandleEnd();
				return;
			}
			// gebruik de globals
			GlobalData o = GlobalData.GetInstance();
			try 
			{
				o.LoadFromXml(theFile);
			}
			catch (Exception) 
			{
				HandleEnd();
				return;
			}
			// An empty LogFileName leaves the FileLogging configuration untouched.
			if (o.LogFileName != string.Empty) 
			{
				FileLogging fl = FileLogging.GetInstance();
				fl.SetKeepLog(o.KeepLogHistory);
				fl.LogName = o.LogFileName;
			}
			if (HasUserinterface) 
			{
				o.HasUserInterface = true;
			}
			else 
			{
				o.HasUserInterface = false;
			}
			if (! HasUserinterface) 
			{
				this.Visible = false;
				this.ShowInTaskbar = false;
			}
			// The job starts from timerStart about a second later, so Load returns and a visible
			// window can paint before the work begins.
			DelayedStartJob();
		}
		private void DelayedStartJob() 
		{
			this.timerStart.Start();
		}

		
		#endregion
		#region eventhandlers for one specific button functionality
		private void button2_Click(object sender, System.EventArgs e)
		{
			
		}
		#endregion
		#region timer used to start execution of the job
		private void timerStart_Tick(object sender, System.EventArgs e)
		{	
			FileLogging fl = FileLogging.GetInstance();
			// The timer is stopped first, so this handler runs only once.
			timerStart.Stop();
			if ( bMustStop ) 
			{
				fl.LogMessage(FileLogging.LogLevel.Verbose,string.Format("Stop requested for {0}.",JobName));
				HandleEnd();
				return;
			}
			fl.LogMessage(FileLogging.LogLevel.Normal,string.Format("Loading job {0}.",JobName));
			this.AddMessage(string.Format("Loading job {0}.",JobName));
			theJob = new AlreTorJob();
			theJob.Name = JobName;
			// A false result is only logged; the code below still goes on with the job.
			if (!theJob.FillFromXml(theFile)) 
			{
				fl.LogMessage(FileLogging.LogLevel.Fatal,"No jobsteps loaded for job " + JobName);
				AddMessage("No jobsteps loaded for job " + JobName);
			}
			//fill job -> log filename
			if (theJob.LogFile != string.Empty) 
			{
				fl.LogName = theJob.LogFile;
			}
			//OK. Werk. En liefst terwijl we een beetje overzicht bieden.
			AddMessage("Starting job " + theJob.Name);
			fl.LogMessage(FileLogging.LogLevel.Fatal,"Starting job " + theJob.Name);
			// An empty InitialConnection runs the job at once with the no-dial-up completion
			// handler. Otherwise the named dial-up entry must exist; if it is already connected
			// the job runs now, and if not it is dialed first.
			if ( theJob.InitialConnection != string.Empty) 
			{ 
				fl.LogMessage(FileLogging.LogLevel.Normal,"Job requires initial connection " + theJob.InitialConnection);
				AddMessage("Job requires initial connection " + theJob.InitialConnection);
				// eerst testen of deze al open is.
				fl.LogMessage(FileLogging.LogLevel.Verbose,"Checking if open rasconnection " + theJob.InitialConnection);
				RasEntry theEntry = null;
				try 
				{
					// A RasException here is reported as a missing entry, and the program ends.
					theEntry = RasEntry.GetEntry(theJob.InitialConnection);
				}
				catch (RasException) 
				{
					fl.LogMessage(FileLogging.LogLevel.Verbose,string.Format("The RasEntry {0} for job {1} could not be found.",theJob.InitialConnection, theJob.Name));			
					AddMessage(string.Format("The RasEntry {0} for job {1} could not be found.",theJob.InitialConnection, theJob.Name));			
					HandleEnd();
					return;
				}
				// Matches on the entry name. If the connection is already open, the completion
				// handler still hangs up rasConnection1 afterwards.
				if (IsRasConnectionOpen(theJob.InitialConnection)) 
				{
					fl.LogMessage(FileLogging.LogLevel.Verbose,"Connection is open. Continuing with job.");			
					AddMessage("Connection is open. Continuing with job.");			
					AlreTorJobExecutor theExecutor = new AlreTorJobExecutor();
					theExecutor.AddMessageHandler = new AlreTorGroupExecutor.AddMessageDelegate(AddMessage);
					theExecutor.SetPercentHandler = new AlreTorGroupExecutor.SetPercentDelegate(SetVoortgang);
					theExecutor.OnExecutionComplete+=new AlreTorJobExecutor.ExecutionCompleteDelegate(theExecutor_OnExecutionComplete);
					theExecutor.TransferJob = theJob;
					theExecutor.Execute();
					//Jobexecutor bouwt zichzelf op vanuit het gegeven theJob

				}
				else 
				{
					fl.LogMessage(FileLogging.LogLevel.Verbose,"Not connected. Establishing new connection.");			
					AddMessage("Not connected. Establishing new connection.");			
					// Dials using the entry's local phone number with no phonebook path. The job
					// continues in rasConnection1_Connected, or rasConnection1_Error reports the
					// failure.
					this.rasConnection1.PhoneNumber = theEntry.LocalPhoneNumber;
					this.rasConnection1.CallbackNumber = "a";
					this.rasConnection1.Phonebook = null;
					this.rasConnection1.EntryName = theJob.InitialConnection;
					this.rasConnection1.DialEntry(theJob.InitialConnection);
				}
			}
			else 
			{
				fl.LogMessage(FileLogging.LogLevel.Verbose,"Executing job. No initial dialup connection required.");			
				AddMessage("Executing job. No initial dialup connection required.");			
				// execute job. executer verzorgt zelf worker
				AlreTorJobExecutor theExecutor = new AlreTorJobExecutor();
				theExecutor.AddMessageHandler = new AlreTorGroupExecutor.AddMessageDelegate(AddMessage);
				theExecutor.SetPercentHandler = new AlreTorGroupExecutor.SetPercentDelegate(SetVoortgang);
				theExecutor.OnExecutionComplete+=new AlreTorJobExecutor.ExecutionCompleteDelegate(theExecutor_OnExecutionCompleteNoRas);
				theExecutor.TransferJob = theJob;
				theExecutor.Execute();
			}
		}
		
		#endregion
		#region rasconnection functions
		/// <summary>
		/// Can be called from any thread. Off the UI thread, it re-invokes itself on the UI thread
		/// if the handle exists; if that Invoke throws, or there is no handle, it closes and exits
		/// with code 0. On the UI thread, it exits at once when there is no UI, and otherwise
		/// starts the Close countdown.
		/// </summary>
		private void HandleEnd()
		{
			FileLogging fl = FileLogging.GetInstance();
			fl.LogMessage(FileLogging.LogLevel.Fatal, "Application about to close.");
			//
			// invoke if required geval
			//
			if (this.InvokeRequired)						
			{
				if (this.IsHandleCreated) 
				{
					Form1.TheEndHandler d = new Form1.TheEndHandler(HandleEnd);
					try 
					{
						this.Invoke(d);
					} 
					catch (System.Exception) 
					{
						this.DialogResult = DialogResult.OK;
						this.Close();
						Application.DoEvents();
						Environment.Exit(0);
					}
				}
				else 
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
					Application.DoEvents();
					Environment.Exit(0);
					return;
				}
			}
			else
			{
				if (! hasUserinterface) 
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
					Application.DoEvents();
					Environment.Exit(0);
					return;
				}

				this.butClose.Visible = true;
				this.butClose.Enabled = true;
				this.voortgang.Visible = false;
				this.AcceptButton = butClose;
				// For example, an AutoCloseSecs of "10" gives "&Close(10)" and an exit about ten
				// seconds later. Any value that int.Parse rejects falls back to 5.
				string secs = UnhandledExceptionManager.GetAppSetting("AutoCloseSecs");
				nTeller = 5;
				try 
				{
					nTeller = int.Parse(secs);
				}
				catch (Exception) 
				{
					nTeller = 5;
				}
				// The ampersand makes C the button's access key.
				butClose.Text = string.Format("&Close({0})",nTeller);
				butClose.Update();
				this.timerAutoClose.Start();
			}
		}
		/// <summary>
		/// Compares each active connection's EntryName with p by exact string equality; no active
		/// connections returns false.
		/// </summary>
		private bool IsRasConnectionOpen(string p)
		{
			RasConnection[] conns = RasConnectionEnumerator.GetConnections();
			if (conns.Length > 0) 
			{
				foreach (RasConnection conn in conns)
                {
					if (conn.EntryName == p) 
					{
						return true;
					}
                }
			}
			return false;
		}
		/// <summary>
		/// With a job loaded, creates an executor whose completion handler hangs up this
		/// connection. With no job, it waits a second, stops and disposes rasConnection1, then
		/// ends.
		/// </summary>
		private void rasConnection1_Connected(object sender, System.EventArgs e)
		{
			FileLogging fl = FileLogging.GetInstance();
			// local war... connection valid
			if ( theJob != null) 
			{
				AddMessage("Dialup reports dialup connection now open. Starting job execution.");
				fl.LogMessage(FileLogging.LogLevel.Normal,"Dialup connection now open. Starting job execution.");
				// maak een executor op en executeer.
				AlreTorJobExecutor theExecutor = new AlreTorJobExecutor();
				theExecutor.TransferJob = theJob;
				theExecutor.AddMessageHandler = new AlreTorGroupExecutor.AddMessageDelegate(AddMessage);
				theExecutor.SetPercentHandler = new AlreTorGroupExecutor.SetPercentDelegate(SetVoortgang);
				theExecutor.OnExecutionComplete+=new AlreTorJobExecutor.ExecutionCompleteDelegate(theExecutor_OnExecutionComplete);
				theExecutor.Execute();
				// ophalen via FTP
				fl.LogMessage(FileLogging.LogLevel.Verbose,"Ftp Worker fired...");
				AddMessage("Ftp worker fired...");
			}
			else 
			{
				// hangup na (?) een paar seconden...
				Application.DoEvents();
				System.Threading.Thread.Sleep(1000);
				this.rasConnection1.KillThreads();
				this.rasConnection1.Dispose();
				if (! this.HasUserinterface) 
				{
					fl.LogMessage(FileLogging.LogLevel.Verbose,"Rasconnection Job exiting...");
					HandleEnd();
				}
				else 
				{
					this.AddMessage("Job execution finished.");		
					HandleEnd();		
				}
			}
		}

		/// <summary>
		/// Hangs up, waits a second, then stops and disposes rasConnection1 before ending. Both
		/// branches call HandleEnd; the visible-window branch only adds a message first.
		/// </summary>
		private void theExecutor_OnExecutionComplete(object sender, EventArgs e)
		{
			//hangup -> maar is dit niet te snel?

			FileLogging fl = FileLogging.GetInstance();
			fl.LogMessage(FileLogging.LogLevel.Verbose,"Job execution finished. Closing dialup connection now.");
			AddMessage("Job execution finished. Closing dialup connection now.");
			//
			// Hang up
			//
			this.rasConnection1.HangUp();
			System.Threading.Thread.Sleep(1000);
			this.rasConnection1.KillThreads();
			this.rasConnection1.Dispose();
			//
			//Exit
			//
			if (!this.HasUserinterface) 
				HandleEnd();
			else 
			{
				this.AddMessage("Job execution finished.");		
				HandleEnd();		
			}

		}
		/// <summary>
		/// Used when no dial-up connection was needed, so there is nothing to hang up before
		/// HandleEnd.
		/// </summary>
		private void theExecutor_OnExecutionCompleteNoRas(object sender, EventArgs e)
		{
			FileLogging fl = FileLogging.GetInstance();

			fl.LogMessage(FileLogging.LogLevel.Verbose, "Job execution finished. Closing dialup connection now.");
			AddMessage("Job execution finished.");

			if (!this.HasUserinterface) 
				HandleEnd();
			else 
			{
				this.AddMessage("Job execution finished. No autoclose because userinterface visible.");		
				HandleEnd();		
			}
		}

		/// <summary>
		/// Does nothing without a UI. From another thread it calls AddItem through a blocking
		/// Invoke, but only once the handle exists; if there is no handle the message is dropped,
		/// and Invoke exceptions are swallowed.
		/// </summary>
		public void AddMessage(string sMessage)
		{
			if (hasUserinterface) 
			{
				if (lbMessages.InvokeRequired) 
				{
					if (this.IsHandleCreated) 
					{
						Form1.ItemAdder ia = new Form1.ItemAdder(AddItem);
						try 
						{
							lbMessages.Invoke(ia, new object[] { sMessage });
						} 
						catch (Exception) 
						{
							//swallow... Should not be here since form check for not disposed
						}						
					}
				}
				else 
				{
					int k;
					k = lbMessages.Items.Add(sMessage);
					// Selecting the newly added item scrolls the list to the latest message.
					this.lbMessages.SelectedIndex = k;
					lbMessages.Update();
				}
			}
		}
		private void AddItem(string p)
		{
			int k = lbMessages.Items.Add(p);
			lbMessages.Update();
			this.lbMessages.SelectedIndex = k;
		}

		/// <summary>
		/// Reports the failed dial and the error text both to the log file and to the message list,
		/// then ends as a missing entry does, since the job cannot run.
		/// </summary>
		private void rasConnection1_Error(object sender, RasErrorEventArgs e)
		{
			FileLogging fl = FileLogging.GetInstance();
			fl.LogMessage(FileLogging.LogLevel.Error, string.Format("Rasconnection to {0} could not be established.",theJob.InitialConnection));
			AddMessage(string.Format("Rasconnection to {0} could not be established.",theJob.InitialConnection));
			fl.LogMessage(FileLogging.LogLevel.Error,"code: " + e.ErrorMessage);
			AddMessage("code: " + e.ErrorMessage);
			HandleEnd();

		}

		private void rasConnection1_Disconnected(object sender, System.EventArgs e)
		{
			FileLogging fl = FileLogging.GetInstance();
			fl.LogMessage(FileLogging.LogLevel.Normal,"Dialup connection clossed.");
			AddMessage("Dialup connection clossed.");			
		}

		private void rasConnection1_DialNotify1(object sender, LORROLIO.Support.Tools.Ras.RasDialNotify1EventArgs e)
		{
			FileLogging fl = FileLogging.GetInstance();
			fl.LogMessage(FileLogging.LogLevel.Verbose,e.Message);
			AddMessage(e.Message);	
		}
		/// <summary>
		/// Clamps the value to 0..100 (e.g. 120 becomes 100 and -3 becomes 0), because
		/// ProgressBar.Value throws outside Minimum..Maximum, and those default to 0 and 100.
		/// </summary>
		public void SetVoortgang(int percent)
		{
			if (percent < 0)
				percent = 0;
			if (percent > 100)
				percent = 100;
			if (voortgang.InvokeRequired) 
			{
				Form1.SetPercent d = new Form1.SetPercent(this.SetPercentReal);
				// Invoke blocks the calling thread until the UI thread has set the value.
				voortgang.Invoke(d, new object[] { percent });
			}
			else 
			{
				voortgang.Value = percent;
				voortgang.Update();
			}
		}
		private void SetPercentReal(int percent)
		{
			voortgang.Value = percent;
			voortgang.Update();
		}

        /// <summary>
        /// Exits the whole process with code 0 right after closing the form.
        /// </summary>
        private void butClose_Click(object sender, EventArgs e)
        {
			this.DialogResult = DialogResult.OK;
			this.Close();
			Environment.Exit(0);
        }

        /// <summary>
        /// Starting from 5, ticks one to four relabel the button Close(4) down to Close(1), and the
        /// fifth tick reaches 0 and exits, about five seconds after HandleEnd.
        /// </summary>
        private void timerAutoClose_Tick(object sender, EventArgs e)
        {
			nTeller--;
			if (nTeller <= 0) 
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				Environment.Exit(0);
			}
			else
			{
				butClose.Text = string.Format("&Close({0})", nTeller);
				butClose.Update();
			}
        }
		#endregion
		#region Synchronous control invocation delegates

		/// <summary>
		/// Signatures for Invoke that match AddItem, SetPercentReal and HandleEnd.
		/// </summary>
		private delegate void ItemAdder(string bericht);
		private delegate void SetPercent(int percent);
		private delegate void TheEndHandler();
		#endregion

	}
}
