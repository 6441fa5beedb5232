/*
 * Moves files between a local directory and an Amazon S3 bucket for one transfer group, in the
 * direction the group sets. Execute builds a client configuration from the parent job's proxy,
 * region and access keys. For incoming groups it lists keys under the remote prefix, matches them
 * against the mask, downloads each into the local directory and can remove the fetched keys from
 * the bucket in batches. For outgoing groups it uploads local files that match the mask under the
 * remote prefix and can then delete them locally. Key helpers map between remote paths, S3 keys
 * and local filenames, and the password helpers derive the encryption key that both directions
 * send.
 */
namespace AlreTor
{
    using Amazon;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Model;
    using static AlreTor.FileLogging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    public class LORROLIOAmazonS3TransferExecutor : AlreTorGroupExecutor
    {
        /// <summary>
        /// Fixed salt shared by every key derivation, so the same password always yields the same
        /// key on upload and on download.
        /// </summary>
        private static readonly byte[] Salt = { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Function to convert a string (handy for config) to a regionpoint name
        /// </summary>
        /// <param name="name">Case insensative region name</param>
        /// <returns></returns>
        private RegionEndpoint StringToRegionEndpoint(string name)
        {
            // The lookup table is rebuilt on every call from the SDK's full region list, keyed by
            // lower-cased system name, so "EU-West-1" and "eu-west-1" both match.
            Dictionary<string, RegionEndpoint> conversion = new Dictionary<string, RegionEndpoint>();
            name = name.ToLower();
            foreach (RegionEndpoint endpointinfo in RegionEndpoint.EnumerableAllRegions)
            {
                conversion.Add(endpointinfo.SystemName.ToLower(), endpointinfo);
            }
            if (conversion.ContainsKey(name))
            {
                return conversion[name];
            }
            else
            {
                // An unknown name is not fatal here: the caller gets null and the log lists every
                // known system name with its display name, to help correct the configuration.
                LogMessage(LogLevel.Error, String.Format("Region {0} not in listed set below.", name));
                foreach (string key in conversion.Keys)
                {
                    LogMessage(LogLevel.Error, String.Format("{0} - {1}", key, conversion[key].DisplayName));
                }
                LogMessage(LogLevel.Error, "** End of List **");
                return null;
            }
        }

        /// <summary>
        /// Execute method
        /// </summary>
        /// <param name="bInvertDefaultMode"></param>
        /// <returns></returns>
        public override bool Execute(bool bInvertDefaultMode)
        {
            // Stays true unless some step fails; most failures only clear it and let the remaining
            // files still be processed.
            bool bRetVal = true;
            // No active/passive mode here
            if (bInvertDefaultMode)
            {
                LogMessage(LogLevel.Debug, "No inverted mode (active/pasive) for Amazon S3.");
                // Inverted mode is refused outright with false, before any connection or file work
                // is done.
                return false;
            }

            StatusFile.GetInstance();

            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                LogMessage(LogLevel.Normal, "Amazon S3 Jobstep incoming (receiving) started.");
            }
            else
            {
                LogMessage(LogLevel.Normal, "Amazon S3 Jobstep outgoing (sending) started.");
            }

            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                AmazonS3Config config = new AmazonS3Config();

                // The proxy credentials are set only when a proxy user name is given; an empty
                // name sends the proxy no credentials.
                if (parentJob.UseProxy)
                {
                    LogMessage(LogLevel.Debug, string.Format("Using proxy {0} on port {1}.", ParentJob.ProxyAddress, ParentJob.ProxyPort));

                    config.ProxyHost = ParentJob.ProxyAddress;
                    config.ProxyPort = ParentJob.ProxyPort;
                    if (ParentJob.ProxyUsername.Length > 0)
                    {
                        LogMessage(LogLevel.Debug, string.Format("User {0} with password used.", ParentJob.ProxyUsername));
                        config.ProxyCredentials = new NetworkCredential(parentJob.ProxyUsername, ParentJob.ProxyPassword);
                    }
                }
                // With an empty region setting the config's region is left untouched; with an
                // unknown one the flag goes false and the whole transfer is skipped.
                if (parentJob.RegionEndpoint.Length > 0)
                {
                    RegionEndpoint endpoint = null;
                    endpoint = StringToRegionEndpoint(parentJob.RegionEndpoint);
                    if (endpoint != null)
                    {
                        config.RegionEndpoint = endpoint;
                        LogMessage(LogLevel.Normal, string.Format("Connecting to endpoint {0}/{1}", endpoint.SystemName, endpoint.DisplayName));
                    }
                    else
                    {
                        bRetVal = false;
                    }
                }
                if (bRetVal)
                {
                    IAmazonS3 amazonS3;
                    // The access and secret keys come from the parent job; creating the client
                    // below does not yet contact the bucket.
                    AWSCredentials credentials = new BasicAWSCredentials(parentJob.AccessKey, ParentJob.SecretKey);
                    string bucketName = TransferGroup.BucketName;
                    try
                    {
                        amazonS3 = new AmazonS3Client(credentials, config);
                    }
                    catch (AmazonS3Exception ex)
                    {
                        LogMessage(LogLevel.Error, "Amazon S3 connection failed.", ex);
                        bRetVal = false;
                        // If the client cannot be created, the method returns at once and no
                        // listing or download is attempted.
                        return bRetVal;
                    }
                    try
                    {
                        ListObjectsV2Request listObjectRequest = new ListObjectsV2Request();
                        List<string> keynameArray = new List<string>();

                        listObjectRequest.BucketName = bucketName;
                        string pattern = string.Empty;

                        // Results may arrive in several pages, so the loop below follows the
                        // continuation token until the response is no longer truncated.
                        listObjectRequest.MaxKeys = 100000;
                        // The listing is limited to the remote directory as a key prefix; with
                        // remote dir "in" and the empty name this gives "in/".
                        listObjectRequest.Prefix = ConstructKeyname(TransferGroup.RemoteDir, "");
                        ListObjectsV2Response listResponse;
                        do
                        {
                            listResponse = amazonS3.ListObjectsV2(listObjectRequest);

                            pattern = ConstructKeyname(transferGroup.RemoteDir, transferGroup.Mask);
                            Wildcard wildcard = new Wildcard(pattern, RegexOptions.IgnoreCase);

                            LogMessage(LogLevel.Debug, string.Format("Bucket {0} contains {1} keys.", bucketName, listResponse.S3Objects.Count));
                            foreach (S3Object keyObject in listResponse.S3Objects)
                            {
                                string keyname = keyObject.Key;

                                LogMessage(LogLevel.Debug, $"Checking if {keyname} matches mask {TransferGroup.Mask}");
                                if (wildcard.IsMatch(keyname))
                                {
                                    LogMessage(LogLevel.Debug, "We have a match");
                                    keynameArray.Add(keyname);
                                }
                            }
                            // Setting the next token before the loop test makes the following
                            // ListObjectsV2 call return the next page.
                            listObjectRequest.ContinuationToken = listResponse.NextContinuationToken;
                        } while (listResponse.IsTruncated == true);

                        if (keynameArray.Count == 0)
                        {
                            LogMessage(LogLevel.Normal, $"No storagekey matches patern {pattern} for get.");
                        }

                        // The request only gathers keys during the downloads and is sent after all
                        // of them, so a key is removed only after its own download succeeded.
                        DeleteObjectsRequest deleteObjectsRequest = new DeleteObjectsRequest();
                        deleteObjectsRequest.BucketName = bucketName;

                        foreach (string keyname in keynameArray)
                        {
                            // Keys that would be empty as filenames, name a folder or a parent, or
                            // hold a drive letter come back null and are skipped with an error, so
                            // a download can't write outside the local directory.
                            string filename = NormalizeKey(keyname);
                            if (null != filename)
                            {
                                string pathname = Path.Combine(TransferGroup.LocalDir, filename);
                                GetObjectRequest getObjectRequest = new GetObjectRequest();
                                getObjectRequest.BucketName = bucketName;
                                getObjectRequest.Key = keyname;

                                // Password mode sends a customer-provided AES-256 key with the get
                                // request; it must be derived from the same password as at upload
                                // or S3 rejects the read.
                                if (ParentJob.EncryptionMethodAws == AlreTorJob.ServerSideEncryptionMethods.PasswordEncryption)
                                {
                                    LogMessage(LogLevel.Debug, "Custom AES encryption with password used.");
                                    getObjectRequest.ServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
                                    getObjectRequest.ServerSideEncryptionCustomerProvidedKey = GetBase64FromPassword(ParentJob.PasswordAws, 32);
                                }
                                else if (ParentJob.EncryptionMethodAws == AlreTorJob.ServerSideEncryptionMethods.DefaultEncryption)
                                {
                                    // In default mode the get request is left without any
                                    // encryption settings.
                                    LogMessage(LogLevel.Debug, "Default Serverside AES encryption used.");
                                }
                                try
                                {
                                    LogMessage(LogLevel.Normal, string.Format("Retieving data for key {0}", keyname));
                                    using (GetObjectResponse getObjectResponse = amazonS3.GetObject(getObjectRequest))
                                    {
                                        // An existing local file of the same name is deleted
                                        // first, so the downloaded object replaces it entirely.
                                        if (File.Exists(pathname)) File.Delete(pathname);
                                        getObjectResponse.WriteResponseStreamToFile(pathname);
                                    }
                                    LogMessage(LogLevel.Debug, string.Format("Data retrieved and stored to {0}", pathname));

                                    if (TransferGroup.Delete)
                                    {
                                        // A key is queued for deletion only when the delete option
                                        // is on and the object was written to disk without an
                                        // exception.
                                        deleteObjectsRequest.AddKey(keyname);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessage(LogLevel.Error, string.Format("Amazon S3 error while retrieving key {0}", keyname), ex);
                                    // A failed key clears the result flag but the loop goes on
                                    // with the next key.
                                    bRetVal = false;
                                }
                            }
                            else
                            {
                                LogMessage(LogLevel.Error, $"Key {keyname} is not compliant to the rules of LORROLIO. It should not be empty, end with / or name a parent folder or a drive");
                            }
                        }

                        // One DeleteObjects request takes at most 1000 keys, so the retrieved keys go in batches.
                        List<KeyVersion> retrievedKeys = deleteObjectsRequest.Objects;
                        // For example 2500 queued keys go out as ranges 0–999, 1000–1999 and
                        // 2000–2499; with no queued keys the loop never runs and no delete request
                        // is made.
                        for (int first = 0; first < retrievedKeys.Count; first += 1000)
                        {
                            // The Objects list is replaced by each batch, which is why the full
                            // list was kept in retrievedKeys beforehand.
                            deleteObjectsRequest.Objects = retrievedKeys.GetRange(first, Math.Min(1000, retrievedKeys.Count - first));
                            try
                            {
                                LogMessage(LogLevel.Normal, "Deleting retrieved files from Bucket");
                                DeleteObjectsResponse response = amazonS3.DeleteObjects(deleteObjectsRequest);
                                LogMessage(LogLevel.Normal, $"Successfully removed all the {response.DeletedObjects.Count} transferd Items");
                            }
                            // Catch error
                            catch (DeleteObjectsException e)
                            {
                                // A partial failure reports each key that could not be removed
                                // with its error code and message.
                                foreach (DeleteError delerr in e.Response.DeleteErrors)
                                {
                                    LogMessage(LogLevel.Error, $"Object key: {delerr.Key}\t{delerr.Code}\t{delerr.Message}");
                                }
                                bRetVal = false;
                            }
                        }
                    }
                    catch (Amazon.S3.AmazonS3Exception amazonS3Exception)
                    {
                        // Errors from the listing or from the delete calls outside the per-key
                        // handler end the incoming work here and clear the flag.
                        LogMessage(LogLevel.Error, "Amazon error:", amazonS3Exception);
                        bRetVal = false;
                    }
                    amazonS3.Dispose();
                }
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(TransferGroup.LocalDir);
                FileInfo[] rgFiles = null;
                try
                {
                    // The mask is applied as a file system search pattern to the local directory
                    // only, not its subfolders; a missing directory or bad pattern ends up here.
                    rgFiles = di.GetFiles(TransferGroup.Mask);
                }
                catch (Exception e)
                {
                    bRetVal = false;
                    LogMessage(LogLevel.Normal, "Directory Exception: " + e.Message, e);
                }

                if (bRetVal)
                {
                    // rgFiles is set here, because reaching this point means GetFiles did not
                    // throw.
                    LogMessage(LogLevel.Debug, string.Format("{0} files selected for transfer.", rgFiles.Length));

                    // With no matching files no client is created and the method returns true.
                    if (0 < rgFiles.Length)
                    {     // Files to be send found
                        AmazonS3Config config = new AmazonS3Config();

                        if (parentJob.UseProxy)
                        {
                            LogMessage(LogLevel.Debug, string.Format("Using proxy {0} on port {1}.", ParentJob.ProxyAddress, ParentJob.ProxyPort));

                            config.ProxyHost = ParentJob.ProxyAddress;
                            config.ProxyPort = ParentJob.ProxyPort;
                            if (ParentJob.ProxyUsername.Length > 0)
                            {
                                LogMessage(LogLevel.Debug, string.Format("User {0} with password used.", ParentJob.ProxyUsername));
                                config.ProxyCredentials = new NetworkCredential(parentJob.ProxyUsername, ParentJob.ProxyPassword);
                            }
                        }
                        // Same region handling as on the incoming path: empty leaves the config as
                        // is, unknown skips the upload.
                        if (parentJob.RegionEndpoint.Length > 0)
                        {
                            RegionEndpoint endpoint = null;
                            endpoint = StringToRegionEndpoint(parentJob.RegionEndpoint);
                            if (endpoint != null)
                            {
                                config.RegionEndpoint = endpoint;
                                LogMessage(LogLevel.Normal, string.Format("Connecting to endpoint {0}/{1}", endpoint.SystemName, endpoint.DisplayName));
                            }
                            else
                            {
                                bRetVal = false;
                            }
                        }
                        if (bRetVal)
                        {
                            IAmazonS3 amazonS3;
                            AWSCredentials credentials =
                                                 new BasicAWSCredentials(parentJob.AccessKey, parentJob.SecretKey);

                            try
                            {
                                amazonS3 = new AmazonS3Client(credentials, config);
                            }
                            catch (AmazonS3Exception ex)
                            {
                                LogMessage(LogLevel.Error, "Amazon S3 connection failed.", ex);
                                bRetVal = false;
                                return bRetVal;
                            }
                            // Send file(s) to Amazon
                            foreach (FileInfo file in rgFiles)
                            {
                                // Each file goes to a key made from the remote directory and the
                                // bare file name, e.g. remote dir "\out" and file "a.txt" give
                                // "out/a.txt".
                                string bucketName = TransferGroup.BucketName;
                                string keyName = ConstructKeyname(TransferGroup.RemoteDir, file.Name);
                                string filePath = file.FullName;
                                LogMessage(LogLevel.Normal, string.Format("Put {0} to bucket {1} key {2}", filePath, bucketName, keyName));

                                Amazon.S3.Model.PutObjectRequest putObjectRequest = new Amazon.S3.Model.PutObjectRequest();
                                putObjectRequest.FilePath = filePath;
                                putObjectRequest.Key = keyName;
                                putObjectRequest.BucketName = bucketName;
                                // Password mode uses the same derived key as downloads, so files
                                // put this way can only be read back with that same password.
                                if (ParentJob.EncryptionMethodAws == AlreTorJob.ServerSideEncryptionMethods.PasswordEncryption)
                                {
                                    LogMessage(LogLevel.Debug, "Custom AES encryption with password used.");
                                    putObjectRequest.ServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
                                    putObjectRequest.ServerSideEncryptionCustomerProvidedKey = GetBase64FromPassword(ParentJob.PasswordAws, 32);
                                }
                                else if (ParentJob.EncryptionMethodAws == AlreTorJob.ServerSideEncryptionMethods.DefaultEncryption)
                                {
                                    LogMessage(LogLevel.Debug, "Default Serverside AES encryption used.");
                                    // Default mode asks S3 to encrypt the object at rest with its
                                    // own AES-256 keys.
                                    putObjectRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256;
                                }
                                try
                                {
                                    amazonS3.PutObject(putObjectRequest);
                                    LogMessage(LogLevel.Normal, "Succeeded");

                                    // The local file is removed only after PutObject returned
                                    // without an exception; a failed delete is logged and clears
                                    // the flag without undoing the upload.
                                    if (TransferGroup.Delete)
                                    {
                                        LogMessage(LogLevel.Normal, string.Format("Deleting local file {0}", filePath));
                                        try
                                        {
                                            File.Delete(file.FullName);
                                        }
                                        catch (Exception e)
                                        {
                                            LogMessage(LogLevel.Error, string.Format("Delete of {0} failed: {1}", file.FullName, e.Message));
                                            bRetVal = false;
                                        }
                                    }
                                }
                                catch (AmazonS3Exception amazonS3Exception)
                                {
                                    LogMessage(LogLevel.Error, string.Format("Amazon error for key {0}", keyName), amazonS3Exception);
                                    // An upload failure is logged for its key and the remaining
                                    // files are still sent.
                                    bRetVal = false;
                                }
                            }
                            amazonS3.Dispose();
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Removes pathinformation, assumes that each amazon object is a file and not a directory.
        /// Keys ending with / or a local path separator, whose name is only dots or holds a drive,
        /// do not match this rule and will be filtered out, so the file stays inside the local
        /// directory.
        /// </summary>
        /// <param name="keyname">Input S3 keyname</param>
        /// <returns></returns>
        private string NormalizeKey(string keyname)
        {
            // A key ending in "/" names a folder, not a file, so there is nothing to write.
            if (keyname.EndsWith("/"))
            {
                return null;
            }
            // Both "/" and the local directory separator are treated as path breaks, so on Windows
            // "x\y.txt" also yields "y.txt"; pos is -1 when the key has neither.
            int pos = keyname.LastIndexOfAny(new[] { '/', Path.DirectorySeparatorChar });
            // The last segment is rejected when, trimmed of dots and spaces, nothing is left (e.g.
            // "a/.." or "a/. ") or when it holds the volume separator (e.g. "C:x" on Windows).
            if (keyname.Substring(pos + 1).Trim('.', ' ').Length == 0 || keyname.IndexOf(Path.VolumeSeparatorChar, pos + 1) >= 0)
            {
                return null;
            }
            if (pos < 0)
            {
                return keyname;
            }
            else
            {
                // For "docs/2/report.csv", pos is 6 and the result is "report.csv".
                return keyname.Substring(pos + 1);
            }
        }

        /// <summary>
        /// Normalizes a directory to a common format
        /// No leading slash for instance.
        /// </summary>
        /// <param name="remoteDir">Directory to normalize</param>
        /// <returns></returns>
        private string NormalizeDirectory(string remoteDir)
        {
            // Backslashes to forward
            remoteDir = remoteDir.Replace(@"\", @"/");
            // Only one leading slash is removed, so "//in" becomes "/in"; S3 keys in this format
            // have no leading slash.
            if (remoteDir.StartsWith("/"))
            {
                remoteDir = remoteDir.Substring(1);
            }
            return remoteDir;
        }

        /// <summary>
        /// Joins the normalized remote directory and a name with exactly one "/" between them; an
        /// empty directory gives just the name, e.g. "" and "a.txt" give "a.txt", while "\in\data"
        /// and "a.txt" give "in/data/a.txt".
        /// </summary>
        private string ConstructKeyname(string remoteDir, string name)
        {
            string keyname = string.Empty;

            remoteDir = NormalizeDirectory(remoteDir);

            // A directory that already ends in "/" is kept as is, so "in/" and "in" both give the
            // prefix "in/".
            if ((remoteDir.Length > 0) && (!remoteDir.EndsWith("/")))
            {
                remoteDir = remoteDir + "/";
            }

            return remoteDir + name;
        }

        /// <summary>
        /// Derives key bytes from the password with PBKDF2 using the fixed salt and 300 iterations;
        /// the same password and length always give the same bytes.
        /// </summary>
        private byte[] CreateKeyFromPassword(string password, int keybytes = 32)
        {
            System.Security.Cryptography.Rfc2898DeriveBytes rfc2898DeriveBytes = new System.Security.Cryptography.Rfc2898DeriveBytes(password, Salt, 300);
            return rfc2898DeriveBytes.GetBytes(keybytes);
        }

        /// <summary>
        /// Returns the derived key as Base64, the form S3 expects for a customer-provided key; 32
        /// bytes give a 256-bit key and a 44-character string.
        /// </summary>
        private string GetBase64FromPassword(string password, int keybytes = 32)
        {
            byte[] key = CreateKeyFromPassword(password, keybytes);
            return Convert.ToBase64String(key);
        }
    }
}
