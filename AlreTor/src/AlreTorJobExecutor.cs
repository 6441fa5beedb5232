/*
 * Runs one configured job on a background thread. Execute switches the log file and starts a
 * thread that waits two seconds, runs every transfer group of the job and then raises
 * OnExecutionComplete. Incoming groups run first, then outgoing ones. For each group, a new
 * executor matching the job's transfer type is created, given the group, the job and the UI
 * handlers, and run. TransferJob has to be set before Execute is called.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LORROLIO.Support.Tools.RetException;

namespace AlreTor
{
    public class AlreTorJobExecutor
    {

        private AlreTorJob transferJob;

        // Handler, um Messages und Prozent sichtbar zu machen
        public AlreTorGroupExecutor.AddMessageDelegate AddMessageHandler = null;
        public AlreTorGroupExecutor.SetPercentDelegate SetPercentHandler = null;

        internal AlreTorJob TransferJob
        {
            get { return transferJob; }
            set { transferJob = value; }
        }

        public delegate void ExecutionCompleteDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised on the worker thread, not the caller's, after all groups have run; a form
        /// handling it runs its handler on that worker thread.
        /// </summary>
        public event ExecutionCompleteDelegate OnExecutionComplete; 

    
        public AlreTorJobExecutor()
        {

        }

        public bool Execute()
        {
            // neues Logfile setzen
            if (TransferJob.LogFile != string.Empty)
            {
                FileLogging.GetInstance().LogName = transferJob.LogFile;
            }
            Thread t = new Thread(new ThreadStart(ViaThread));
            
            t.Name = "Ftp Transfer Thread";
            t.Start();
            // Returns true as soon as the thread has started; the outcome of the transfer is not
            // reported here.
            return true;
        }

        private void ViaThread()
        {
            // sleep wegen Screenupdate zum Start
            Thread.Sleep(2000);

            this.ExecuteTransferGroups();

            if (OnExecutionComplete != null)
            {
                EventArgs e = new EventArgs();
                OnExecutionComplete(this, e);
            }
		}

        public virtual bool ExecuteTransferGroups()
        {
            AlreTorCollection transferGroupCollection;
            // Pass 0 takes the incoming collection and pass 1 the outgoing one; a null collection
            // skips only that pass.
            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                {
                    transferGroupCollection = TransferJob.IncomingTransferCollection;
                    if (transferGroupCollection == null)
                    {
                        continue;
                    }
                }
                else
                {
                    transferGroupCollection = TransferJob.OutgoingTransferCollection;
                    if (transferGroupCollection == null)
                    {
                        continue;
                    }
                }
                foreach (AlreTorGroup transferGroup in transferGroupCollection)
                {
                    // nachfolgender Code ist nur dazu da, die Executoren zu instanzieren und dann laufen zu lassen
                    AlreTorGroupExecutor executor = null;
                    // A type with no branch here, such as UNKNOWN, leaves executor null, so that
                    // group is skipped without a message.
                    if (transferJob.TransferType == AlreTorJob.AlreTorType.FTP)
                    {
                        executor = new LORROLIOFtpTransferGroupExecutor();
                    }
                    else if (transferJob.TransferType == AlreTorJob.AlreTorType.COPY)
                    {
                        executor = new LORROLIOCopyTransferGroupExecutor();
                    }
                    else if (transferJob.TransferType == AlreTorJob.AlreTorType.SFTP)
                    {
                        executor = new ACASFTPTransferGroupExecutor();
                    }
                    else if (transferJob.TransferType == AlreTorJob.AlreTorType.AWS3)
                    {
                        executor = new LORROLIOAmazonS3TransferExecutor();
                    }
                    else if (transferJob.TransferType == AlreTorJob.AlreTorType.AZBS)
                    {
                        executor = new LORROLIOAzureBlobTransferExecutor();
                    }
            

                    if (executor != null)
                    {
                        executor.TransferGroup = transferGroup;
                        executor.ParentJob = transferJob;
                        executor.AddMessageHandler = AddMessageHandler;
                        executor.SetPercentHandler = SetPercentHandler;
                        // If the group fails in its default mode, it is run once more with the
                        // mode inverted. The result of the second run is not checked.
                        if (!executor.Execute(false))
                        {
                            executor.Execute(true);
                        }
                    }
                }
            }
            // Returns true whatever the group executors returned.
            return true;
        }
        
        public void LogMessage(FileLogging.LogLevel theLevel, string theMessage)
        {
            FileLogging.GetInstance().LogMessage(theLevel, theMessage);
            if (AddMessageHandler != null)
            {
                AddMessageHandler(theMessage);
            }
        }

    }
}
