/*
 * Copies the files that match the mask between the local folder and a folder under the job's URL,
 * treated as a file-system path. In both directions localPath holds the source and remotePath the
 * destination. Files are copied flat, overwriting existing ones, and errors from the file system
 * are not caught here.
 */
using System;
using System.IO;

using static AlreTor.FileLogging;

namespace AlreTor
{
	/// <summary>
	/// Summary description for LORROLIOCopyTransferGroupExecutor.
	/// </summary>
	public class LORROLIOCopyTransferGroupExecutor : AlreTorGroupExecutor
	{
        public LORROLIOCopyTransferGroupExecutor()
        {

        }

        public override bool Execute(bool bInvertDefaultMode)
        {

            string localPath = string.Empty;
            string remotePath = string.Empty;
            // The inverted mode is not handled and always returns false.
            if (bInvertDefaultMode)
            {
                return false;
            }

            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                localPath = ParentJob.Url + Path.DirectorySeparatorChar + TransferGroup.RemoteDir ;
                remotePath = TransferGroup.LocalDir;
            }
            else if (TransferGroup.Direction == TransferDirection.Outgoing)
            {
                localPath = TransferGroup.LocalDir;
                remotePath = ParentJob.Url + Path.DirectorySeparatorChar + TransferGroup.RemoteDir;

            }
            // A direction other than Incoming or Outgoing leaves both paths empty, so the method
            // returns false.
            if(localPath == string.Empty || remotePath  == string.Empty)
            {
                return false;
            }


            string[] files = Directory.GetFiles(localPath, TransferGroup.Mask);

            if(files.Length>0)
            {
                foreach (string fPath in files)
                {
                    FileInfo fInfo = new FileInfo(fPath);

                    // Passing true lets the copy overwrite a destination file with the same name.
                    fInfo.CopyTo(remotePath + Path.DirectorySeparatorChar + fInfo.Name, true);

                }
            }

            return true;
        }


    }
}
