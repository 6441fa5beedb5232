/*
 * Moves files between a local folder and an Azure Storage blob container, in the direction the
 * transfer group sets. Incoming, it lists the blobs in an existing container and matches their
 * names against the remote folder plus mask. Each match is downloaded flat into the local folder,
 * and the blob is deleted after a good download if the group asks for deletes. Outgoing, it
 * uploads local files that match the mask under the remote folder prefix, creating the container
 * if needed, and can delete each local file after upload. Failures are logged and turn the result
 * false, but processing of other items goes on.
 */
using System;
using System.IO;

using System.Text.RegularExpressions;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;


using System.Web;

namespace AlreTor
{
    /// <summary>
    /// Summary description for LORROLIOAzureBlobTransferExecutor.
    /// </summary>
    public class LORROLIOAzureBlobTransferExecutor : AlreTorGroupExecutor
    {

        /// <summary>
        /// Returns true only when no step logged an error; a single failed blob or file makes the
        /// result false while the rest are still tried.
        /// </summary>
        public override bool Execute(bool bInvertDefaultMode)
        {
            bool bSuccess = true;

            StatusFile sfLogger = StatusFile.GetInstance();
            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                LogMessage(FileLogging.LogLevel.Verbose, "Azure Storage Blob Jobstep incoming (receiving) started.");

                string bucketName = TransferGroup.BucketName;

                // The job's access key is handed to BlobServiceClient as its connection string.
                string accessKey = this.parentJob.AccessKey;

                // A failed client constructor leaves this null, and the null check below then ends
                // the run with false.
                BlobServiceClient blobServiceClient = null;
                // Create Azure Blobclient
                try
                {
                    blobServiceClient = new BlobServiceClient(accessKey);


                }
                catch (System.Exception exc)
                {
                    LogMessage(FileLogging.LogLevel.Error, "Azure BlobServiceClient error:", exc);
                    bSuccess = false;
                }
                // A proxy setting is only reported; the client is built without one.
                if (this.parentJob.UseProxy)
                {

                    LogMessage(FileLogging.LogLevel.Error, "Proxy not yet supported for Azure Storage Blobs. Not using proxy");
                }

                if (blobServiceClient == null)
                {
                    return false;
                }

                // Check existence of the Blob Container
                BlobContainerClient containerClient = null;
                // The container is looked up by listing all containers and comparing names
                // exactly; a listing error leaves bExists false.
                var blobContainers = blobServiceClient.GetBlobContainers();
                bool bExists = false;

                try
                {
                    foreach (var item in blobContainers)
                    {
                        if (item.Name == bucketName)
                        {
                            bExists = true;
                        }
                    }

                }
                catch (System.Exception exc)
                {
                    LogMessage(FileLogging.LogLevel.Error, "Azure BlobServiceClient error:", exc);
                    bSuccess = false;
                }
                // If the container is missing or could not be listed, nothing is downloaded, and
                // the result is whatever bSuccess holds by then (false after a listing error).
                if (bExists == false)
                {
                    // As we are only 'reading' we do not want to create a Blob Container
                    return bSuccess;
                }
                else
                {
                    containerClient = blobServiceClient.GetBlobContainerClient(bucketName);
                }





                Azure.Pageable<BlobItem> Allobjects = containerClient.GetBlobs();

                Wildcard    wc = new Wildcard(ConstructKeyname(transferGroup.RemoteDir, transferGroup.Mask), RegexOptions.IgnoreCase);

                foreach (var item in Allobjects)
                {

                    string key = item.Name;

                    LogMessage(FileLogging.LogLevel.Verbose, String.Format("Checking if {0} matches mask {1} in folder {2}", key, TransferGroup.Mask, TransferGroup.RemoteDir));

                    bool isMatch = false;


                    isMatch = wc.IsMatch(key);

                    if (isMatch)
                    {
                        // A wildcard match can still reach into deeper folders, so the number of
                        // '/' characters in the wildcard's string form must equal the count in the
                        // key. For example, key "in/sub/a.csv" has two slashes; against a
                        // one-slash pattern it is skipped as a subfolder entry.
                        string regexp = wc.ToString();
                        int count = Regex.Matches(regexp, '/'.ToString()).Count;
                        int count2 = Regex.Matches(key, '/'.ToString()).Count;

                        if (count == count2)
                        {
                            LogMessage(FileLogging.LogLevel.Verbose, "We have a match");
                            isMatch = true;
                        } else
                        {
                            LogMessage(FileLogging.LogLevel.Verbose, "We do not have a real match. It's a subfolder. Lets Skip this.");
                            isMatch = false;
                        }



                    }

                    if (isMatch)
                    {
                        // ContentLength can be null, so the size is only logged when present.
                        long ? size = item.Properties.ContentLength;
                        if (size.HasValue)
                        {
                            LogMessage(FileLogging.LogLevel.Verbose, string.Format("Blobsize = {0} bytes", size.Value));
                        }
                        else
                        {
                            LogMessage(FileLogging.LogLevel.Verbose, "Blobsize unknown");
                        }



                        BlobClient blobclient = null;

                        try
                        {
                            // If no blob client can be made, the blob is skipped and the run is
                            // marked failed.
                            blobclient = containerClient.GetBlobClient(item.Name);
                        }
                        catch (System.Exception exc)
                        {
                            LogMessage(FileLogging.LogLevel.Error, "Azure GetBlobClient error:", exc);
                            bSuccess = false;
                        }
                        if (blobclient == null)
                        {
                            continue;
                        }
                        // Only the last path segment of the blob name is kept, so blobs from the
                        // remote folder land directly in LocalDir. Names that end in '/', that are
                        // only dots and spaces, or that hold a volume separator are rejected.
                        string file = NormalizeKey(item.Name);
                        if (file == null)
                        {
                            LogMessage(FileLogging.LogLevel.Error, String.Format("Blob {0} is no file: it ends with / or names a parent folder or a drive.", item.Name));
                            continue;
                        }
                        string localFile = Path.Combine(TransferGroup.LocalDir, file);

                        try
                        {
                            // Any existing local file with the same name is removed first, so the
                            // download always replaces it.
                            if (File.Exists(localFile))
                            {
                                LogMessage(FileLogging.LogLevel.Verbose, "Deleting already existing local file");
                                File.Delete(localFile);
                            }

                            LogMessage(FileLogging.LogLevel.Verbose, String.Format("Downloading to {0}", localFile));
                            Azure.Response response = blobclient.DownloadTo(localFile);
                            LogMessage(FileLogging.LogLevel.Verbose, String.Format("Status: {0}", response.Status));
                            LogMessage(FileLogging.LogLevel.Verbose, String.Format("Status: {0}", response.ReasonPhrase));
                        }
                        catch (System.Exception exc)
                        {
                            LogMessage(FileLogging.LogLevel.Error, "Azure DownloadTo error:", exc);
                            bSuccess = false;
                            // After a failed download the loop moves on before the delete step, so
                            // a blob is only removed from the container once it has been
                            // downloaded.
                            continue;
                        }
                        // The remote blob is deleted only when the group's Delete flag is set.
                        if (this.transferGroup.Delete == false)
                        {
                            continue;
                        }
                        // DELETE FILE FROM REMOTE CONTAINER

                        LogMessage(FileLogging.LogLevel.Verbose, String.Format("Delete file {1} from Container {0}", bucketName, file));

                        try
                        {
                            // DeleteSnapshotsOption.None deletes only the base blob and does not
                            // delete its snapshots too.
                            blobclient.DeleteIfExists(Azure.Storage.Blobs.Models.DeleteSnapshotsOption.None);

                        }
                        catch (System.Exception exc)
                        {
                            LogMessage(FileLogging.LogLevel.Error, "Azure GetBlobClient error:", exc);
                            bSuccess = false;
                            continue;
                        }





                    }
                    else
                    {
                        LogMessage(FileLogging.LogLevel.Verbose, "Not Matching");
                    }


                }



                return bSuccess;
            } else
            {
                LogMessage(FileLogging.LogLevel.Verbose, "Azure Storage Blob Jobstep outgoing (sending) started.");

                DirectoryInfo dirInfo = new DirectoryInfo(TransferGroup.LocalDir);
                FileInfo[] files = null;
                BlobServiceClient blobServiceClient = null;


                try
                {
                    // The mask is applied by DirectoryInfo.GetFiles to the top folder only; a
                    // missing or unreadable folder sets bSuccess false and skips all later steps.
                    files = dirInfo.GetFiles(TransferGroup.Mask);
                }
                catch (System.Exception exc)
                {

                    bSuccess = false;
                    LogMessage(FileLogging.LogLevel.Verbose, "Directory Exception: " + exc.Message, exc);

                }


                // files is only non-null when the listing worked, which this check guards.
                if (bSuccess)
                {

                    LogMessage(FileLogging.LogLevel.Verbose, string.Format("{0} files selected for transfer.", files.Length));



                    // With no matching files no Azure client is created and the result stays true.
                    if (files.Length > 0)
                    {


                        // Proxy details are logged for information, but uploads go out without a
                        // proxy.
                        if (this.parentJob.UseProxy)
                        {
                            LogMessage(FileLogging.LogLevel.Verbose, string.Format("Using proxy {0} on port {1}.", ParentJob.ProxyAddress, ParentJob.ProxyPort));
                            if (ParentJob.ProxyUsername.Length > 0)
                            {
                                LogMessage(FileLogging.LogLevel.Verbose, string.Format("User {0} with password used.", ParentJob.ProxyUsername));
                            }

                            LogMessage(FileLogging.LogLevel.Error, "Proxy not yet supported for Azure Storage Blobs. Not using proxy");

                        }

                        string accessKey = this.parentJob.AccessKey;

                        try
                        {

                            blobServiceClient = new BlobServiceClient(accessKey);

                        }
                        catch (System.Exception exc)
                        {
                            LogMessage(FileLogging.LogLevel.Error, "Azure error:", exc);
                            bSuccess = false;
                        }

                        if (blobServiceClient == null)
                        {
                            return false;
                        }

                        string bucketName = transferGroup.BucketName;
                        BlobContainerClient containerClient = null;

                        // The same name scan as the incoming branch; here a missing container is
                        // created instead of ending the run.
                        var blobContainers = blobServiceClient.GetBlobContainers();
                        bool bExists = false;

                        try
                        {
                            foreach (var item in blobContainers)
                            {
                                if (item.Name == bucketName)
                                {
                                    bExists = true;
                                }
                            }

                        }
                        catch (System.Exception exc)
                        {
                            LogMessage(FileLogging.LogLevel.Error, "Azure error:", exc);
                            bSuccess = false;
                        }



                        if (bExists == false)

                        {
                            try
                            {
                                // A new container is created with no public access to its blobs.
                                containerClient = blobServiceClient.CreateBlobContainer(bucketName, PublicAccessType.None);


                            }
                            catch (System.Exception exc)
                            {
                                bSuccess = false;
                                LogMessage(FileLogging.LogLevel.Error, "Azure CreateBlobContainer error:", exc);
                            }

                        }
                        else
                        {

                            try
                            {
                                containerClient = blobServiceClient.GetBlobContainerClient(bucketName);
                            }
                            catch (System.Exception exc)
                            {
                                bSuccess = false;
                                LogMessage(FileLogging.LogLevel.Error, "Azure GetBlobContainerClient error:", exc);
                            }

                        }


                        // Uploads start only if every earlier step succeeded, including the
                        // container listing, even when the container was created afterwards.
                        if (bSuccess)
                        {
                            foreach (FileInfo file in files)
                            {

                                // The blob name is the normalized remote folder plus the file
                                // name, e.g. RemoteDir "/out" and file "a.txt" give "out/a.txt".
                                string keyName = ConstructKeyname(TransferGroup.RemoteDir, file.Name);

                                LogMessage(FileLogging.LogLevel.Verbose, string.Format("Uploading {0}", file.Name));



                                try
                                {
                                    BlobClient blobclient = null;
                                    try
                                    {
                                        blobclient = containerClient.GetBlobClient(keyName);
                                    }
                                    catch (System.Exception exc)
                                    {
                                        LogMessage(FileLogging.LogLevel.Error, "Azure GetBlobClient error:", exc);
                                        bSuccess = false;
                                    }
                                    if (blobclient != null)
                                    {
                                        try
                                        {
                                            // The using block closes the file stream before any
                                            // local delete below, including when the catch moves
                                            // on to the next file.
                                            using (FileStream uploadFileStream = File.OpenRead(file.FullName))
                                            {
                                                try
                                                {
                                                    String contentType = GetContentType(file.Name);

                                                    LogMessage(FileLogging.LogLevel.Verbose, string.Format("Content type is: {0}", contentType));
                                                    // The content type is set from the file extension so
                                                    // the blob is stored with a matching Content-Type
                                                    // header.
                                                    blobclient.Upload(uploadFileStream, new BlobHttpHeaders { ContentType = contentType }, null);
                                                    // The stored size is read back from the service and
                                                    // logged next to the local size so the two can be
                                                    // compared.
                                                    long sizetotal = blobclient.GetProperties().Value.ContentLength;

                                                    LogMessage(FileLogging.LogLevel.Verbose, String.Format("Original file size: {0}",  file.Length));
                                                    LogMessage(FileLogging.LogLevel.Verbose, String.Format("Uploaded {0} bytes.", sizetotal));

                                                    LogMessage(FileLogging.LogLevel.Verbose, "File uploaded ");
                                                }
                                                catch (System.Exception exc)
                                                {
                                                    LogMessage(FileLogging.LogLevel.Error, "Azure Upload error:", exc);
                                                    bSuccess = false;
                                                    // A failed upload skips the local delete, so a local
                                                    // file is removed only after its upload went
                                                    // through.
                                                    continue;
                                                }
                                            }



                                            // The local file is deleted only when the group's
                                            // Delete flag is set; a failed delete marks the run
                                            // failed but the loop continues.
                                            if (TransferGroup.Delete)
                                            {
                                                LogMessage(FileLogging.LogLevel.Verbose, string.Format("Deleting {0} ", file.FullName));
                                                try
                                                {
                                                    File.Delete(file.FullName);
                                                }
                                                catch (System.Exception e)
                                                {
                                                    LogMessage(FileLogging.LogLevel.Error, string.Format("Delete of {0} failed: {1}", file.FullName, e.Message));
                                                    bSuccess = false;
                                                }
                                            }
                                        }
                                        catch (System.Exception exc)
                                        {
                                            // Catches errors from opening the local file or from
                                            // the delete step around it.
                                            LogMessage(FileLogging.LogLevel.Error, "File read error", exc);
                                            bSuccess = false;
                                        }
                                    }


                                }
                                catch (System.Exception exc)
                                {
                                    bSuccess = false;
                                    LogMessage(FileLogging.LogLevel.Error, "Azure error:", exc);
                                }

                            }
                        }

                    }
                }

                return bSuccess;

            }






        }
        /// <summary>
        /// Turns backslashes into forward slashes and drops one leading slash, e.g. "\in\data"
        /// becomes "in/data".
        /// </summary>
        private string NormalizeDirectory(string remoteDir)
        {
            remoteDir = remoteDir.Replace("\\", "/");
            if (remoteDir.StartsWith("/"))
                remoteDir = remoteDir.Substring(1);
            return remoteDir;
        }

        private string ConstructKeyname(string remoteDir, string name)
        {
            /* string replacements of \\ by / */
            remoteDir = NormalizeDirectory(remoteDir);
            /* make sure remoteDir ends with a / */
            if (remoteDir.Length > 0 && !remoteDir.EndsWith("/"))
                remoteDir = remoteDir + "/";
            return remoteDir + name;

        }
        /// <summary>
        /// Returns the last segment of a blob name for use as a local file name, or null when the
        /// name ends in '/'. It also returns null when that segment is empty after trimming dots
        /// and spaces (such as "..") or contains the platform's volume separator. Segments are
        /// split on '/' and the platform's directory separator, e.g. "in/sub/a.csv" gives "a.csv".
        /// </summary>
        private string NormalizeKey(string keyname)
        {
            if (keyname.EndsWith("/"))
            {
                return null;
            }
            // d is -1 when the name has no separator, so Substring(d + 1) then covers the whole
            // name.
            int d = keyname.LastIndexOfAny(new[] { '/', Path.DirectorySeparatorChar });
            if (keyname.Substring(d + 1).Trim('.', ' ').Length == 0 || keyname.IndexOf(Path.VolumeSeparatorChar, d + 1) >= 0)
            {
                return null;
            }
            if (d < 0)
                return keyname;
            return keyname.Substring(d + 1);
        }
        /// <summary>
        /// Obtain ContentType by file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetContentType(string fileName)
        {
            string contentType = MimeMapping.GetMimeMapping(fileName);


            if (contentType == string.Empty)
            {
                contentType = "application/octed-stream";
            }
            return contentType;
        }



    }
}
