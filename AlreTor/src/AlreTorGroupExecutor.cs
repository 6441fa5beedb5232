/*
 * Base for the executors that move one transfer group of a job. The job executor fills in
 * TransferGroup and ParentJob and copies its message and percent handlers before it calls Execute.
 * Every log line goes to the shared FileLogging instance and, when a handler is attached, to that
 * handler as well. Execute does nothing here and reports success, so a subclass has to override it
 * to transfer anything.
 */
using System;
using Xceed.FileSystem;
using LORROLIO.Support.Tools.RetException;

namespace AlreTor
{
    public class AlreTorGroupExecutor
    {
        // die ganzen direkten executoren brauchen einen delegater, um messages und prozent zu machen...
        public delegate void AddMessageDelegate(string sMessage);
        public AddMessageDelegate AddMessageHandler = null;

        // prozent
        public delegate void SetPercentDelegate(int percent);
        public SetPercentDelegate SetPercentHandler = null;

        protected AlreTorGroup transferGroup;

        protected AlreTorJob parentJob;

        // zum Loggen
        public void LogMessage(FileLogging.LogLevel theLevel, string theMessage)
        {
            FileLogging.GetInstance().LogMessage(theLevel, theMessage);
            // The handler is optional; without one, messages end up only in the log file.
            if (AddMessageHandler != null)
            {
                AddMessageHandler(theMessage);
            }

        }


        // zum Loggen
        public void LogMessage(FileLogging.LogLevel theLevel, string message, Exception ee)
        {
            // The outer message is logged with the exception text after a colon, then its inner
            // exceptions follow as separate lines.
            LogMessage(theLevel, message + ":" + ee.Message);
            LogInnerExceptionOf(theLevel, ee);
        }
 
        // zum Loggen
        public void LogMessage(FileLogging.LogLevel theLevel, Exception ee)
        {
            if (ee != null)
            {
                LogMessage(theLevel, ee.Message);
                LogInnerExceptionOf(theLevel, ee);
            }
        }

        /// <summary>
        /// Walks the InnerException chain and logs at most 10 nested messages, so a very deep chain
        /// stops after ten lines. The outer exception's own message is not logged by this method.
        /// </summary>
        public void LogInnerExceptionOf(FileLogging.LogLevel theLevel, Exception ee)
        {
            // da sind vielleicht inner exceptions
            int counter = 0;
            for (Exception inner = ee.InnerException; inner != null && counter < 10; inner = inner.InnerException)
            {
                counter++;
                LogMessage(theLevel, inner.Message);
            }

        }

        public AlreTorJob ParentJob
        {
            get { return parentJob; }
            set { parentJob = value; }
        }

        public AlreTorGroup TransferGroup
        {
            get { return transferGroup; }
            set { transferGroup = value; }
        }
        public virtual bool Execute(bool bInvertDefaultMode)
        {
            return true;
        }
    }
}
