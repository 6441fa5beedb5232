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
        public void LogLogMessage2(FileLogging.LogLevel theLevel, string theMessage)
        {
            FileLogging.GetInstance().LogMessage(theLevel, theMessage);
            if (AddMessageHandler != null)
            {
                AddMessageHandler(theMessage);
            }

        }


        // zum Loggen
        public void LogLogMessage3(FileLogging.LogLevel theLevel, string message, Exception ee)
        {
            LogLogMessage2(theLevel, message + ":" + ee.Message);
            LogLogInnerExceptionOf(theLevel, ee);
        }
 
        // zum Loggen
        public void LogLogMessage(FileLogging.LogLevel theLevel, Exception ee)
        {
            if (ee != null)
            {
                LogLogMessage2(theLevel, ee.Message);
                LogLogInnerExceptionOf(theLevel, ee);
            }
        }

        // zum Loggen, in the form the FTP and Azure executors call
        public void LogLogMessage(FileLogging.LogLevel theLevel, string theMessage)
        {
            LogLogMessage2(theLevel, theMessage);
        }

        public void LogLogMessage(FileLogging.LogLevel theLevel, string message, Exception ee)
        {
            LogLogMessage3(theLevel, message, ee);
        }

        public void LogLogInnerExceptionOf(FileLogging.LogLevel theLevel, Exception ee)
        {
            // da sind vielleicht inner exceptions
            int counter = 0;
            for (Exception inner = ee.InnerException; inner != null && counter < 10; inner = inner.InnerException)
            {
                counter++;
                LogLogMessage2(theLevel, inner.Message);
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
