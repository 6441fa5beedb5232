/*
 * Runs one FTP or FTPS transfer group for a job and records a result for each file in the shared
 * status file. Downloads take the remote files whose names fit the group's mask, and uploads send
 * the matching local files. Execute builds an FtpClient from the parent job's settings: trace
 * file, proxy, passive or active mode, client certificate and login mode. It then connects, logs
 * in, changes to the remote folder and sets binary or ASCII representation and optional zlib
 * stream mode before any file moves. Each step runs only while bSuccess is still true, so the
 * first setup failure skips the rest and the group is recorded once as a whole. The event handlers
 * log client state, transfer progress and server certificate checks, and the mask helpers turn a
 * wildcard mask into a regular expression that filters server listings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static AlreTor.FileLogging;

using Xceed.Ftp;

namespace AlreTor
{
    /// <summary>
    /// Executes a transfer group through the Xceed FtpClient. TransferGroup supplies direction,
    /// folders, mask, representation and the delete flag; ParentJob supplies connection, proxy,
    /// certificate, locking and check settings.
    /// </summary>
    public class LORROLIOFtpTransferGroupExecutor : AlreTorGroupExecutor
    {
        /// <summary>
        /// Last progress percentage seen by ftp_FileTransferStatus; it is used to drop repeated
        /// events that report the same value.
        /// </summary>
        public int currentPercent;
        public int Port;
        /// <summary>
        /// Remote items that passed the mask filter. RemoveFilesFromListNotMatchingMask replaces
        /// this field with a new list and returns that same list, so the download loop and the
        /// upload size check both read the most recent filtered listing.
        /// </summary>
        private List<FtpItemInfo> ftpItemInfos = new List<FtpItemInfo>();

        /// <summary>
        /// Constructor of class LORROLIOFtpTransferGroupExecutor
        /// </summary>
        public LORROLIOFtpTransferGroupExecutor()
        {
            // -1 lies below any percentage a transfer can report, so the first progress event,
            // even one at 0%, counts as a change and reaches SetPercentHandler.
            currentPercent = -1;
        }

        /// <summary>
        /// Runs the whole group and returns true only when setup succeeded and no file failed.
        /// bInvertDefaultMode flips the job's passive setting, so a job configured for passive
        /// transfer runs in active mode; a caller can use it to retry with the other
        /// data-connection mode. On the upload side, when no local file matches the mask, the
        /// method never connects and returns true.
        /// </summary>
        public override bool Execute( bool bInvertDefaultMode)
        {
            // Set only when PutLockFile returned without an exception. It later decides whether
            // RemoveLockFile is called, so a lock that was never placed is not removed.
            bool everyPutFileSucceded = false;
            // bSuccess is reset to true for every file, so after a loop it reflects only the last
            // file. This flag keeps any earlier per-file failure for the return value.
            bool bAnyFileFailed = false;
            FtpClient ftp;
            bool bSuccess = true;
            FtpItemInfoList ftpDirectoryInfo = null;
            // Client certificate passed to Connect or Authenticate. It stays null when no
            // certificate file is configured or when loading it fails, and the connection is then
            // attempted without a client certificate.
            Certificate certificate = null;
            // Shared status file. A file is recorded with 0 on success or 1 on failure. The pseudo
            // name ALL is recorded with 2 when setup failed before any transfer, and with 4 when
            // the lock could not be removed.
            StatusFile stf = StatusFile.GetInstance();

            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                LogMessage(LogLevel.Normal, "FTP Jobstep incoming (receiving) started.");
            }
            else
            {
                LogMessage(LogLevel.Normal, "FTP Jobstep outgoing (sending) started.");
            }

            // Download path. The client is created even when the server holds no matching files,
            // because the remote folder can only be listed over a connection.
            if (TransferGroup.Direction == TransferDirection.Incoming)
            {
                ftp = new FtpClient();

                // A non-empty XceedLogging path turns on the library trace. The StreamWriter opens
                // the file in append mode, so traces from several runs collect in one file; the
                // writer is closed at the end of this branch.
                if (this.ParentJob.XceedLogging.Length > 0)
                {
                    ftp.TraceWriter = new StreamWriter(this.ParentJob.XceedLogging, true);
                }

                // Makes passive data connections use the remote address of the control connection
                // instead of the address given in the server's passive reply.
                if (this.ParentJob.PassiveOverrideIP == true)
                {
                    ftp.UseRemoteAddress = true;
                }

                // Handlers are attached before connecting, so state changes and progress during
                // the whole session reach the log.
                ftp.StateChanged += new EventHandler(ftp_StateChanged);
                ftp.FileTransferStatus += new FileTransferStatusEventHandler(ftp_FileTransferStatus);

                // Only an HTTP proxy is applied, and an empty ProxyType counts as HTTP. SOCKS4 and
                // SOCKS5 are logged and ignored. Any other ProxyType value leaves the client
                // without a proxy and writes no log line.
                if (this.parentJob.UseProxy)
                {
                    ProxyClient proxy = null;
                    if (this.ParentJob.ProxyType == "HTTP" || this.ParentJob.ProxyType == string.Empty)
                    {
                        LogMessage(LogLevel.Normal, string.Format("Using Proxy {0}", this.ParentJob.ProxyAddress));
                        // Without a user name, ProxyPort 0 selects the HttpProxyClient constructor
                        // that takes no port, which leaves the port to that constructor's default.
                        if (this.ParentJob.ProxyUsername.Length == 0)
                        {
                            if (this.ParentJob.ProxyPort == 0)
                            {
                                 proxy = new HttpProxyClient(this.ParentJob.ProxyAddress);
                            }
                            else
                            {
                                LogMessage(LogLevel.Normal, string.Format("Using Proxy Port: {0}", this.ParentJob.ProxyPort));
                                proxy = new HttpProxyClient(this.ParentJob.ProxyAddress, this.ParentJob.ProxyPort);
                            }
                        }
                        else
                        {
                            // The constructor with credentials needs an explicit port, so 0 is
                            // replaced by 80. For example, ProxyPort 0 with a user set gives port
                            // 80, while ProxyPort 3128 stays 3128.
                            int pport = this.ParentJob.ProxyPort;
                            if (pport == 0)
                            {
                                pport = 80;
                            }
                            proxy = new HttpProxyClient(this.ParentJob.ProxyAddress, pport, this.ParentJob.ProxyUsername, this.ParentJob.ProxyPassword);
                            LogMessage(LogLevel.Normal, string.Format("Using Port {0} for user {1}", pport, parentJob.ProxyUsername));
                        }
                        ftp.Proxy = proxy;
                    }
                    if (this.ParentJob.ProxyType == "SOCKS4" || this.ParentJob.ProxyType == "SOCKS5")
                    {
                        LogMessage(LogLevel.Normal, "SOCKS not supported for FTP. Use SFTP. Proxy settings ignored.");
                    }
                }

                // Retry mode inverts the job setting. For example, PassiveTransfer false in the
                // job means this attempt runs passive.
                if (bInvertDefaultMode)
                {
                    ftp.PassiveTransfer = !this.ParentJob.PassiveTransfer;
                    if (ftp.PassiveTransfer)
                    {
                        LogMessage(LogLevel.Debug, "Retry Modus: Passive transfermode used.");
                    }
                    else
                    {
                        LogMessage(LogLevel.Debug, "Retry Modus: Active transfermode used.");
                    }
                }
                else
                {
                    ftp.PassiveTransfer = this.ParentJob.PassiveTransfer;
                }

                // Logged in both branches at Normal level, so the mode actually used appears in
                // the log even when it was not inverted.
                if (ftp.PassiveTransfer)
                {
                    LogMessage(LogLevel.Normal, "Passive transfermode used.");
                }
                else
                {
                    LogMessage(LogLevel.Normal, "Active transfermode used.");
                }

                // Logs the job's port, which is the port passed to every Connect call in the
                // switch below.
                LogMessage(LogLevel.Normal, string.Format("Port: {0}", parentJob.Port));

                // An empty file name means no client certificate. Both certificate objects are
                // built inside one try, so a bad path or password on either one leaves certificate
                // null and the connection goes on without a client certificate.
                if (parentJob.CertificateFilename != string.Empty)
                {
                    try
                    {
                        X509Certificate2 xc = new X509Certificate2(parentJob.CertificateFilename, parentJob.CertificatePassword);
                        certificate = new Xceed.Ftp.Certificate(parentJob.CertificateFilename, parentJob.CertificatePassword);
                    }
                    catch (Exception e)
                    {
                        LogMessage(LogLevel.Normal, string.Format("Client Certificate load failed: {0}", e.Message.ToString()), e);
                        certificate = null;
                    }
                }
                // The verification callback decides whether the server certificate is accepted. It
                // has to be attached before Connect or Authenticate starts the TLS handshake.
                ftp.CertificateReceived += new CertificateReceivedEventHandler(ftp_CertificateReceived);

                try
                {
                    // Normally opens a plain connection. ImplicitSSL negotiates TLS as part of
                    // Connect; the port is only compared with 990 to log a warning, and the
                    // configured port is still used. Every other listed mode connects in plain
                    // text and then upgrades with Authenticate, with the data channel protected
                    // too. ExplicitSSL31, TlsSSL, TlsAuto, TLS11 and TLS12 all use the same
                    // authentication method. A mode not listed in the switch makes no call here.
                    switch (this.parentJob.LoginMode)
                    {
                        case AlreTorJob.LogInModes.Normally:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            break;
                        case AlreTorJob.LogInModes.ImplicitSSL:
                            if (parentJob.Port != 990)
                                LogMessage(LogLevel.Normal, "port should be 990 for Implicit SSL");
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port, AuthenticationMethod.ImplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate);
                            break;
                        case AlreTorJob.LogInModes.ExplicitSSL30:
                        case AlreTorJob.LogInModes.SSL3:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitSSL3, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.ExplicitSSL31:
                        case AlreTorJob.LogInModes.TlsSSL:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.SSL2:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitSSL2, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.SSLAuto:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.AutoDetectSSL, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.TlsAuto:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.TLS11:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                        case AlreTorJob.LogInModes.TLS12:
                            ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                            ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                            break;
                    }
                }
                catch (FtpInvalidStateException fise)
                {
                    // Every library exception type is handled the same way. Any failure clears
                    // bSuccess, so login, folder change and listing are skipped and the group is
                    // recorded as ALL with status 2.
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, fise);
                }
                catch (FtpReplyException fre)
                {
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, fre);
                }
                catch (FtpIOException fioe)
                {
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, fioe);
                }
                catch (FtpInternalException fie)
                {
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, fie);
                }
                catch (Exception e)
                {
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, e);
                }

                // Login is attempted only after the connection and optional TLS upgrade succeeded.
                if (bSuccess)
                {
                    try
                    {
                        // The user name and password come straight from the job. The same five
                        // exception types are caught below, each clearing bSuccess.
                        ftp.Login(ParentJob.User, ParentJob.Password);
                    }
                    catch (FtpInvalidStateException fise)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fise);
                    }
                    catch (FtpReplyException fre)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fre);
                    }
                    catch (FtpIOException fioe)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fioe);
                    }
                    catch (FtpInternalException fie)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fie);
                    }
                    catch (Exception e)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, e);
                    }
                }
                 
                if (bSuccess)
                {
                    //Change Ftp-Server Folder based on Settings
                    try
                    {
                        // The current folder is logged at Debug level before and after the change,
                        // so the effective remote folder can be read from the log when RemoteDir
                        // is relative.
                        LogMessage(LogLevel.Debug, string.Format("Directory before change is: {0}", ftp.GetCurrentFolder()));
                        ftp.ChangeCurrentFolder(TransferGroup.RemoteDir);
                        LogMessage(LogLevel.Debug, string.Format("Directory after change is: {0}", ftp.GetCurrentFolder()));
                    }
                    catch (Exception e)
                    {
                        LogMessage(LogLevel.Fatal, string.Format("ERROR (fatal): Could not change to target folder: {0}", TransferGroup.RemoteDir));
                        LogMessage(LogLevel.Fatal, string.Format("Message: {0}", e.Message));
                        // On failure the connection is closed here. The final disconnect checks
                        // Connected first, so it does not run a second time.
                        if (ftp.Connected)
                        {
                            ftp.Disconnect();
                        }
                        bSuccess = false;
                    }
                }
                // RepresentationType is copied from the group. Binary keeps bytes unchanged, while
                // ASCII lets line endings be converted, which is why the size check below fails a
                // file only in binary mode.
                if (bSuccess)
                {
                    //Change Binary/Ascii Mode based on Settings
                    ftp.RepresentationType = TransferGroup.RepresentationType;
                    if (ftp.RepresentationType == Xceed.Ftp.RepresentationType.Binary)
                    {
                        LogMessage(LogLevel.Normal, "Binary transfer.");
                    }
                    else
                    {
                        LogMessage(LogLevel.Normal, "ASCII transfer.");
                    }

                    if (ParentJob.TryStreamingMode)
                    {
                        try
                        {
                            // Zlib stream mode is optional. A server that refuses it only causes a
                            // Debug warning, and the transfer goes on in the default mode.
                            ftp.ChangeTransferMode(Xceed.Ftp.TransferMode.ZlibStreamMode);
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Debug, "Warning: could not use streamingmode for this server: " + e.Message, e);
                        }
                    }
                }
                    //Lockfile optional
                if (bSuccess && this.ParentJob.WithLock)
                {
                    // A lock failure is not fatal: bSuccess stays true and files are still
                    // transferred. Only everyPutFileSucceded records whether RemoveLockFile must
                    // run afterwards.
                    try
                    {
                        PutLockFile(ftp);
                        everyPutFileSucceded = true;
                    }
                    catch (Exception e)
                    {
                        LogMessage(LogLevel.Normal, "Warning: Could not create lock file. Proceding without lock.");
                        LogMessage(LogLevel.Normal, string.Format("Warning: Message {0}.", e.Message), e);
                        everyPutFileSucceded = false;
                    }
                }

                //Overall filelist of Directory on Ftp-Server
                if (bSuccess)
                {
                    try
                    {
                        // Lists the current remote folder, which is RemoteDir after the change
                        // above, and applies the mask on the client side. For example, mask *.csv
                        // keeps data.csv and drops data.csv.bak.
                        ftpDirectoryInfo = ftp.GetFolderContents();
                        ftpItemInfos = RemoveFilesFromListNotMatchingMask(ftpDirectoryInfo, TransferGroup.Mask);
                        if (ftpItemInfos != null)
                        {
                            // The count and mask are logged at Debug level together with the
                            // folder, so an empty selection can be traced to the mask or to the
                            // folder.
                            LogMessage(LogLevel.Debug, string.Format("{0} number of files are selected for the mask {1} in folder {2}", ftpItemInfos.Count, TransferGroup.Mask, ftp.GetCurrentFolder()));
                        }
                        else
                        {
                            LogMessage(LogLevel.Debug, string.Format("No files are selected for the mask {0} in folder {1}", TransferGroup.Mask, ftp.GetCurrentFolder()));
                        }
                    }
                    catch (FtpTimeoutException fte)
                    {
                        // A timeout while listing is as fatal for the group as the other errors;
                        // no file is fetched.
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fte);
                    }
                    catch (FtpInvalidStateException fise)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fise);
                    }
                    catch (FtpReplyException fre)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fre);
                    }
                    catch (FtpIOException fioe)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fioe);
                    }
                    catch (FtpInternalException fie)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fie);
                    }
                    catch (Exception e)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, e);
                    }
                }
                
                if (bSuccess)
                {
                    if (ftpItemInfos != null)
                    {
                        // Items are handled in the order the server listed them, and each one is
                        // fetched, checked, optionally deleted and recorded before the next
                        // starts.
                        foreach (FtpItemInfo fi in ftpItemInfos) // foreach File/directory in current Ftp-Server directory!
                        {
                            LogMessage(LogLevel.Debug, string.Format("Retrieving file {0}, Size {1}, Created {2}", fi.Name, fi.Size, fi.DateTime.ToString()));

                            // bSuccess is reset for each item, so one bad file does not stop the
                            // next one. bAnyFileFailed carries the failure to the return value.
                            bSuccess = true;
                            // Rejects names containing a slash, backslash or volume separator, and
                            // names made only of dots and spaces such as "." or "..". The local
                            // target is LocalDir plus a backslash plus the name, and such names
                            // would not name a plain file inside LocalDir.
                            if (fi.Name.IndexOfAny(new[] { '/', '\\', Path.VolumeSeparatorChar }) >= 0 || fi.Name.Trim('.', ' ').Length == 0)
                            {
                                LogMessage(LogLevel.Error, string.Format("Retrieving file {0}. The name holds a path or names a parent folder. Skipping.", fi.Name));
                                bSuccess = false;
                            }
                            else if (fi.Size == 0)
                            {
                                // Items reported with size 0 are either skipped or downloaded,
                                // depending on SkipZeroBytes. A skipped item counts as a failed
                                // file: it is recorded with status 1 and sets bAnyFileFailed.
                                if (transferGroup.SkipZeroBytes)
                                {
                                    LogMessage(LogLevel.Normal, string.Format("Retrieving file {0}. Size reported 0 by ftp server. Skipping.", fi.Name));
                                    bSuccess = false;
                                }
                                else
                                {
                                    LogMessage(LogLevel.Normal, string.Format("Retrieving file {0}. Size reported 0 by ftp server. Request skipzerobytes=false! Transferring.", fi.Name));
                                }
                            }

                            if (bSuccess)
                            {
                                try
                                {
                                    // The local target is built by joining LocalDir and the remote
                                    // name with a backslash, the same path used by the size check
                                    // below.
                                    LogMessage(LogLevel.Normal, string.Format("GET {0} to {1}, Size: {2}", fi.Name, TransferGroup.LocalDir + @"\" + fi.Name, fi.Size));
                                    // Any exception from the download marks only this file as
                                    // failed; the loop goes on with the next item.
                                    ftp.ReceiveFile(fi.Name, TransferGroup.LocalDir + @"\" + fi.Name, false);
                                }
                                catch (FtpInvalidStateException fise)
                                {
                                    LogMessage(LogLevel.Normal, fise);
                                    bSuccess = false;
                                }
                                catch (FtpReplyException fre)
                                {
                                    LogMessage(LogLevel.Normal, fre);
                                    bSuccess = false;
                                }
                                catch (FtpIOException fioe)
                                {
                                    LogMessage(LogLevel.Normal, fioe);
                                    bSuccess = false;
                                }
                                catch (FtpInternalException fie)
                                {
                                    LogMessage(LogLevel.Normal, fie);
                                    bSuccess = false;
                                }
                                catch (FtpTimeoutException fte)
                                {
                                    LogMessage(LogLevel.Normal, fte);
                                    bSuccess = false;
                                }
                                catch (Exception e)
                                {
                                    LogMessage(LogLevel.Normal, e);
                                    bSuccess = false;
                                }
                            }


                            if (bSuccess)
                            {
                                //filecheck optional if client and server is speaking right!!!
                                if (ParentJob.WithCheck)
                                {
                                    // The local length is compared with the size from the listing
                                    // taken before the download. A mismatch fails the file only in
                                    // binary mode, because an ASCII transfer can change line
                                    // endings; for example, a 1000-byte file with 20 LF endings
                                    // may arrive as 1020 bytes after conversion to CRLF.
                                    FileInfo fiLocal = new FileInfo(TransferGroup.LocalDir + @"\" + fi.Name);
                                    if (fiLocal.Length != fi.Size)
                                    {
                                        if (ftp.RepresentationType == Xceed.Ftp.RepresentationType.Binary)
                                        {
                                            LogMessage(LogLevel.Error, string.Format("File retrieved does not have the same length. {0} On Server {1}, Local {2}", fi.Name, fi.Size, fiLocal.Length));
                                            bSuccess = false;
                                        }
                                    }
                                    else
                                    {
                                        LogMessage(LogLevel.Debug, "SizeCheck: Local Size and Server Size are equal.");
                                    }
                                }
                                else
                                {
                                    // With WithCheck off, a downloaded file is accepted on the
                                    // strength of ReceiveFile returning alone.
                                    LogMessage(LogLevel.Debug, "Sizecheck Skipped. WithCheck = false");
                                }
                            }

                            //delete on ftp server file if parent.delete == true
                            if (bSuccess && TransferGroup.Delete)
                            {
                                // The server copy is deleted only after the download and the
                                // optional size check passed, so a file that failed stays on the
                                // server.
                                try
                                {
                                    LogMessage(LogLevel.Normal, string.Format("Delete {0} from server", fi.Name));
                                    // The delete uses the bare name, relying on the current remote
                                    // folder still being RemoteDir.
                                    ftp.DeleteFile(fi.Name);
                                }
                                catch (FtpInvalidStateException fise)
                                {
                                    LogMessage(LogLevel.Normal, fise);
                                    bSuccess = false;
                                }
                                catch (FtpReplyException fre)
                                {
                                    LogMessage(LogLevel.Normal, fre);
                                    bSuccess = false;
                                }
                                catch (FtpIOException fioe)
                                {
                                    LogMessage(LogLevel.Normal, fioe);
                                    bSuccess = false;
                                }
                                catch (FtpInternalException fie)
                                {
                                    LogMessage(LogLevel.Normal, fie);
                                    bSuccess = false;
                                }
                                catch (Exception e)
                                {
                                    LogMessage(LogLevel.Normal, e);
                                    bSuccess = false;
                                }
                            }

                            if (bSuccess)
                            {
                                // Status 0 is written only when every step for this file,
                                // including the optional delete, succeeded.
                                stf.LogStatus(fi.Name, 0, StatusFile.Direction.Get);
                            }
                            else
                            {
                                // Any failed step for this file, including a rejected name or a
                                // skipped zero-byte item, ends here.
                                stf.LogStatus(fi.Name, 1, StatusFile.Direction.Get);
                                bAnyFileFailed = true;
                            }
                        }
                        ResetStats();
                    }

                }
                else
                {
                    // Reached when connect, login, folder change or listing failed. The whole
                    // group is then recorded once as ALL with status 2, with no per-file entries.
                    stf.LogStatus("ALL", 2, StatusFile.Direction.Get);
                }

                if (everyPutFileSucceded)
                { 
                    try
                    {
                       // Lock removal runs after the loop whatever the file results were. A
                       // failure adds ALL with status 4 but does not change the return value.
                       RemoveLockFile(ftp);

                    }
                    catch (Exception e)
                    {
                        LogMessage(LogLevel.Fatal, "Could not remove lockfile." + e.Message);
                        stf.LogStatus("ALL", 4, StatusFile.Direction.Get);
                    }
                }
                
                //Disconnect
                try
                {
                    // Disconnect errors are swallowed, so a failing QUIT cannot change a result
                    // that is already decided.
                    if (ftp.Connected)
                    {
                        ftp.Disconnect();
                    }
                }
                catch (Exception)
                {
                }

               
                // Write the trace of the FtpClient to the file.
                if ((ftp != null) && (ftp.TraceWriter != null))
                {
                    // Closing the writer flushes the trace to the file. Setting TraceWriter to
                    // null keeps the client from writing to the closed stream.
                    ftp.TraceWriter.Close();
                    ftp.TraceWriter.Dispose();
                    ftp.TraceWriter = null;
                }
            }
            else // Direction outgoing. File is sent.
            {

                // Check Files in Directory
                DirectoryInfo di = new DirectoryInfo(TransferGroup.LocalDir);
                // Stays null when GetFiles throws, for example when LocalDir does not exist.
                // Testing bSuccess before Length keeps that null from being read.
                FileInfo[] fisLocal = null;
                
                try
                {
                    // The mask is applied to local files by the file system's own wildcard rules,
                    // not by FitsMask.
                    fisLocal = di.GetFiles(TransferGroup.Mask);
                }
                catch (Exception e)
                {
                    bSuccess = false;
                    LogMessage(LogLevel.Normal, "Directory Exception: " + e.Message, e);
                }

                // No connection is opened when nothing matches, and no status entry is written for
                // the group.
                if (bSuccess && fisLocal.Length != 0)
                {
                    // Client setup mirrors the download branch. A change to tracing, proxy,
                    // passive mode, certificate or login-mode handling has to be made in both
                    // places.
                    ftp = new FtpClient();

                    if (ParentJob.XceedLogging.Length > 0)
                    {
                        ftp.TraceWriter = new StreamWriter(this.ParentJob.XceedLogging, true);
                    }

                    if (this.ParentJob.PassiveOverrideIP == true)
                    {
                        ftp.UseRemoteAddress = true;
                    }

                    ftp.StateChanged += new EventHandler(ftp_StateChanged);
                    ftp.FileTransferStatus += new FileTransferStatusEventHandler(ftp_FileTransferStatus);
                    // Same proxy rules as on the download side: HTTP or empty type is applied,
                    // SOCKS is logged and ignored, and other values are ignored silently.
                    if (this.parentJob.UseProxy)
                    {
                        ProxyClient proxy = null;
                        if (this.ParentJob.ProxyType == "HTTP" || this.ParentJob.ProxyType == string.Empty)
                        {
                            LogMessage(LogLevel.Normal, string.Format("Using Proxy {0}", this.ParentJob.ProxyAddress));
                            if (this.ParentJob.ProxyUsername.Length == 0)
                            {
                                if (this.ParentJob.ProxyPort == 0)
                                {
                                    proxy = new HttpProxyClient(this.ParentJob.ProxyAddress);
                                }
                                else
                                {
                                    LogMessage(LogLevel.Normal, string.Format("Using Proxy Port: {0}", this.ParentJob.ProxyPort));
                                    proxy = new HttpProxyClient(this.ParentJob.ProxyAddress, this.ParentJob.ProxyPort);
                                }
                            }
                            else
                            {
                                // With credentials a port of 0 becomes 80, as on the download
                                // side.
                                int pport = this.ParentJob.ProxyPort;
                                if (pport == 0)
                                {
                                    pport = 80;
                                }
                                proxy = new HttpProxyClient(this.ParentJob.ProxyAddress, pport, this.ParentJob.ProxyUsername, this.ParentJob.ProxyPassword);
                                LogMessage(LogLevel.Normal, string.Format("Using Port {0} for user {1}", pport, parentJob.ProxyUsername));
                            }
                            ftp.Proxy = proxy;
                        }
                        if (this.ParentJob.ProxyType == "SOCKS4" || this.ParentJob.ProxyType == "SOCKS5")
                        {
                            LogMessage(LogLevel.Normal, "SOCKS not supported for FTP. Use SFTP. Proxy settings ignored.");
                        }
                    }


                    // Invert Default Passive Mode of Connection?
                    if (bInvertDefaultMode)
                    {
                        // Retry mode again uses the opposite of the job's passive setting.
                        ftp.PassiveTransfer = !this.ParentJob.PassiveTransfer;
                        if (ftp.PassiveTransfer)
                        {
                            LogMessage(LogLevel.Debug, "Retry Modus: Passive transfermode used.");
                        }
                        else
                        {
                            LogMessage(LogLevel.Debug, "Retry Modus: Active transfermode used.");
                        }
                    }
                    else
                    {
                        ftp.PassiveTransfer = this.ParentJob.PassiveTransfer;
                    }

                    if (ftp.PassiveTransfer)
                    {
                        LogMessage(LogLevel.Normal, "Passive transfermode used.");
                    }
                    else
                    {
                        LogMessage(LogLevel.Normal, "Active transfermode used.");
                    }

                    LogMessage(LogLevel.Normal, string.Format("Port: {0}", parentJob.Port));


                    if (certificate != null)
                    {
                        certificate = null;

                    }
                    // Only the Xceed certificate is built here. A load failure leaves certificate
                    // null, and the connection is attempted without a client certificate.
                    if (parentJob.CertificateFilename != string.Empty)
                    {
                        try
                        {
                            certificate = new Xceed.Ftp.Certificate(parentJob.CertificateFilename, parentJob.CertificatePassword);
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Normal, string.Format("Client Certificate load failed: {0}", e.Message.ToString()), e);
                            certificate = null;
                        }
                    }
                    // Attached before the switch so the server certificate is checked during the
                    // TLS handshake of every secured mode.
                    ftp.CertificateReceived += new CertificateReceivedEventHandler(ftp_CertificateReceived);



                    try
                    {
                        // Same mapping of login modes to connect and authenticate calls as on the
                        // download side; ImplicitSSL again only warns when the port is not 990.
                        switch (this.parentJob.LoginMode)
                        {
                            case AlreTorJob.LogInModes.Normally:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                break;
                            case AlreTorJob.LogInModes.ImplicitSSL:
                                if (parentJob.Port != 990)
                                    LogMessage(LogLevel.Normal, "port should be 990 for Implicit SSL");
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port, AuthenticationMethod.ImplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate);
                                break;
                            case AlreTorJob.LogInModes.ExplicitSSL30:            
                            case AlreTorJob.LogInModes.SSL3:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitSSL3, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.ExplicitSSL31:
                            case AlreTorJob.LogInModes.TlsSSL:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.SSL2:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitSSL2, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.SSLAuto:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.AutoDetectSSL, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.TlsAuto:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.TLS11:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                            case AlreTorJob.LogInModes.TLS12:
                                ftp.Connect(this.parentJob.Url, this.parentJob.Port);
                                ftp.Authenticate(AuthenticationMethod.ExplicitAllowSSLV3SessionReuse, VerificationFlags.None, certificate, DataChannelProtection.Private);
                                break;
                        }
                    }
                    catch (FtpInvalidStateException fise)
                    {
                        // Any connect or handshake failure clears bSuccess, so the group is
                        // recorded as ALL with status 2 and no file is sent.
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fise);
                    }
                    catch (FtpReplyException fre)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fre);
                    }
                    catch (FtpIOException fioe)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fioe);
                    }
                    catch (FtpInternalException fie)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, fie);
                    }
                    catch (Exception e)
                    {
                        bSuccess = false;
                        LogMessage(LogLevel.Normal, e);
                    }

                    if (bSuccess)
                    {
                        try
                        {
                            // Unlike the download path, every login error is caught in one
                            // handler. The connection is closed at once, and the failure is logged
                            // at Error level together with the user name.
                            ftp.Login(ParentJob.User, ParentJob.Password);
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Error, "Could not login for user " + ParentJob.User);
                            LogMessage(LogLevel.Error, e);
                            if (ftp.Connected)
                            {
                                ftp.Disconnect();
                            }
                            ResetStats();
                            bSuccess = false;
                        }
                    }

                    if (bSuccess)
                    {
                        //Change Ftp-Server Folder based on Settings
                        try
                        {
                            // Uploads go into RemoteDir under each file's bare name, so a failed
                            // folder change stops the group before any file is sent.
                            ftp.ChangeCurrentFolder(TransferGroup.RemoteDir);
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Fatal, string.Format("ERROR (fatal): Could not change to target folder: {0}", TransferGroup.RemoteDir));
                            LogMessage(LogLevel.Fatal, string.Format("Message: {0}", e.Message), e);
                            if (ftp.Connected)
                            {
                                ftp.Disconnect();
                            }
                            ResetStats();
                            bSuccess = false;
                        }
                    }
                    if (bSuccess)
                    {
                        //Change Binary/Ascii Mode based on Settings
                        ftp.RepresentationType = TransferGroup.RepresentationType;
                        if (ParentJob.TryStreamingMode)
                        {
                            try
                            {
                                // Zlib stream mode is tried when the job asks for it. A refusal
                                // costs only a Debug warning.
                                ftp.ChangeTransferMode(Xceed.Ftp.TransferMode.ZlibStreamMode);
                            }
                            catch (Exception e)
                            {
                                LogMessage(LogLevel.Debug, "Warning: can not use streamingmode (ZLib Compression) on this ftp server: " + e.Message, e);
                            }
                        }
                    }

                    // Lockfile optional
                    if (bSuccess && this.ParentJob.WithLock)
                    {
                        try
                        {
                            // As on the download side, a failed lock only logs a warning, and the
                            // upload proceeds without a lock.
                            PutLockFile(ftp);
                            everyPutFileSucceded = true;
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Normal, "Warning: Could not create lock file. Proceding without lock.");
                            LogMessage(LogLevel.Normal, string.Format("Warning: Message {0}", e.Message), e);
                            everyPutFileSucceded = false;
                        }
                    }

                    // foreach file in Directory, Put File to default or changed ( above) ftp Directory!
                    if (bSuccess)
                    {
                        // Counts failed files in this group. Once three have failed, the loop
                        // stops, and the remaining files are neither sent nor recorded. Failures
                        // need not be consecutive: fail, ok, fail, ok, fail stops before the sixth
                        // file.
                        int Putloop = 0;
                        foreach (FileInfo fi in fisLocal)
                        {
                            if (Putloop >= 3) break;
                            // bSuccess is reset per file, so a failure of the previous file does
                            // not block this one; only Putloop and bAnyFileFailed remember it.
                            bSuccess = true;
                            //PUT File
                            try
                            {
                                LogMessage(LogLevel.Normal, string.Format("PUT {0} to {1}, Size: {2}", fi.FullName, fi.Name, fi.Length));
                                // Timeout and keep-alive interval are set only when positive. A
                                // value of 0 or less leaves the client's current setting for this
                                // and later files.
                                if (ParentJob.Timeout > 0)
                                {
                                    ftp.Timeout = ParentJob.Timeout;
                                }
                                if (ParentJob.KeepAliveInterval > 0)
                                {
                                    ftp.KeepAliveInterval = parentJob.KeepAliveInterval;
                                }
                                // The remote name is the bare local file name, so the file lands
                                // in the current remote folder, RemoteDir.
                                ftp.SendFile(fi.FullName, fi.Name, false);
                            }
                            catch (Exception e)
                            {
                                // A send failure only marks this file. In binary mode with
                                // WithCheck, the listing below still runs, but the comparison is
                                // skipped.
                                LogMessage(LogLevel.Error, e);
                                bSuccess = false;
                            }

                            // Size is verified only for binary transfers, because ASCII conversion
                            // can change the length of a correct transfer.
                            if (ftp.RepresentationType == Xceed.Ftp.RepresentationType.Binary)
                            {
                                //check for filelength
                                if (ParentJob.WithCheck == true)
                                {
                                    FileInfo fiLocal = new FileInfo(fi.FullName);
                                    FtpItemInfoList fl = null;

                                    try
                                    {
                                        // The remote folder is listed again after each upload and
                                        // filtered by the mask, which overwrites ftpItemInfos. A
                                        // listing error fails this file even if the send itself
                                        // worked.
                                        fl = ftp.GetFolderContents();
                                        ftpItemInfos = RemoveFilesFromListNotMatchingMask(fl, TransferGroup.Mask);
                                    }
                                    catch (Exception e)
                                    {
                                        LogMessage(LogLevel.Error, e);
                                        bSuccess = false;
                                    }
                                    if (bSuccess)
                                    {
                                        if (parentJob.WithCheck)
                                        {
                                            foreach (FtpItemInfo f in ftpItemInfos)
                                            {
                                                // Only the entry with the uploaded name is compared.
                                                // If that name is absent from the filtered listing,
                                                // no comparison happens and bSuccess stays as it
                                                // was.
                                                if (f.Name == fi.Name)
                                                {
                                                    if (f.Size == fiLocal.Length)
                                                    {
                                                        LogMessage(LogLevel.Debug, "Filesize on server and local are equal. Transfer OK!");
                                                    }
                                                    else
                                                    {
                                                        bSuccess = false;
                                                        LogMessage(LogLevel.Error, "Filesize on server and local differs. This should not be for a binary file.");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogMessage(LogLevel.Debug, "Sizecheck skipped. WithCheck = false");
                                        }
                                    }
                                }
                                else
                                {
                                    LogMessage(LogLevel.Debug, "Filesize check skipped - WithCheck=false");
                                }
                            }
                            

                            //Delete local Files
                            if (bSuccess && TransferGroup.Delete)
                            {
                              LogMessage(LogLevel.Normal, string.Format("Deleting {0} ", fi.FullName));
                                try
                                {
                                    // The local file is deleted only after a successful send and
                                    // size check.
                                    File.Delete(fi.FullName);
                                }
                                catch (Exception e)
                                {
                                    LogMessage(LogLevel.Error, string.Format("Delete of {0} failed: {1}", fi.FullName, e.Message));
                                    bSuccess = false;
                                }
                            }

                            // Rename Files back if WithLock=true
                            if (bSuccess && ParentJob.WithLock)
                            {
                                // With locking, the uploaded file is renamed on the server after
                                // the local delete. If the rename fails, the file counts as failed
                                // even though, with Delete set, the local copy is already gone.
                                if (! LockingMechanismRename_ReleaseLock(ftp, fi.Name) )
                                { 
                                    bSuccess = false;
                                }   
                            }

                            if (bSuccess)
                            {
                                // Status 0 means send, optional check, optional delete and
                                // optional rename all succeeded.
                                stf.LogStatus(fi.Name, 0, StatusFile.Direction.Put);
                            }
                            else
                            {
                                stf.LogStatus(fi.Name, 1, StatusFile.Direction.Put);
                                bAnyFileFailed = true;
                            }
                            // Putloop grows only on failure, and only after this file's status has
                            // been written.
                            if (!bSuccess)
                                Putloop = Putloop + 1;
 
                        }// end of foreach
                    }
                    else
                    {
                        // Reached when connect, login or folder change failed after local files
                        // were found. The group is recorded as ALL with status 2.
                        stf.LogStatus("ALL", 2, StatusFile.Direction.Put);
                    }

                    // delete Lockfile if exists
                    if (everyPutFileSucceded)
                    {
                        try
                        {
                            // Runs only when PutLockFile succeeded. A failure is recorded as ALL
                            // with status 4 and leaves the return value unchanged.
                            RemoveLockFile(ftp);
                        }
                        catch (Exception e)
                        {
                            LogMessage(LogLevel.Fatal, "Could not remove lockfile." + e.Message, e);
                            stf.LogStatus("ALL", 4, StatusFile.Direction.Put);
                        }
                    }
                    
                    //Disconnect
                    try
                    {
                        // Errors on disconnect are ignored, so they cannot change the result.
                        if (ftp.Connected)
                        {
                            ftp.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Removing a new delegate for the same method and instance detaches the one
                    // added earlier, because delegates compare by target and method. Afterwards
                    // the client no longer calls back into this executor.
                    ftp.StateChanged -= new EventHandler(ftp_StateChanged);
                    ftp.FileTransferStatus -= new FileTransferStatusEventHandler(ftp_FileTransferStatus);

                    ftp.CertificateReceived -= new CertificateReceivedEventHandler(ftp_CertificateReceived);

                    ResetStats();
                    // Write the trace of the FtpClient to the file.
                    if ((ftp != null) && (ftp.TraceWriter != null))
                    {
                        ftp.TraceWriter.Close();
                        ftp.TraceWriter.Dispose();
                        ftp.TraceWriter = null;
                    }
                }
            }
            // Logged for both directions, including an upload that found no files.
            LogMessage(LogLevel.Normal, "FTP Job(step) execution ended.");
            // Requires both a successful setup and no failed file. Because bSuccess is reset per
            // file, it also reflects the last file handled.
            return bSuccess && !bAnyFileFailed;
        }

        /// <summary>
        /// Accepts the server certificate, for this connection only, when verification reported no
        /// problem. Any other status, including an untrusted issuer, rejects it and the handshake
        /// fails. The certificate details below are logged at Error level in both cases, so they
        /// also appear for accepted certificates.
        /// </summary>
        private void ftp_CertificateReceived(object sender, CertificateReceivedEventArgs e)
        {
            if (e.Status != VerificationStatus.None)
            {
                if (e.Status == VerificationStatus.Untrusted)
                {
                    // The untrusted message is logged only when a certificate is present; the
                    // reject below happens either way.
                    if (e.ServerCertificate != null)
                    {
                        LogMessage(LogLevel.Error, string.Format("The FTPS server you are connected to uses an untrusted server certificate. It's identity is not guaranteed. (rejected) - {0}", e.Status.ToString()));
                    }

                }
                else
                {
                    LogMessage(LogLevel.Error,(string.Format("(rejected:) Server Certificate invalid: {0}", e.Status.ToString())));
                }
                e.Action = VerificationAction.Reject;
            }
            else
            {
                // AcceptOnce accepts the certificate for this session without storing it for later
                // connections.
                e.Action = VerificationAction.AcceptOnce;
            }

            if (e.ServerCertificate != null)
            {
                LogMessage(LogLevel.Error, "Server Certficate information: ");

                // The cast to X509Certificate2 gives access to SerialNumber and Thumbprint, which
                // the base certificate type does not expose as properties.
                if (((X509Certificate2)e.ServerCertificate).SerialNumber != null)
                {
                    LogMessage(LogLevel.Error,string.Format("    Serial number: {0}", ((X509Certificate2)e.ServerCertificate).SerialNumber));
                }
                if (e.ServerCertificate.Issuer != null)
                {
                    LogMessage(LogLevel.Error, string.Format("    Issuer       : {0}", e.ServerCertificate.Issuer));
                }
                if (e.ServerCertificate.Subject != null )
                {
                    LogMessage(LogLevel.Error, string.Format("    Subject      : {0}", e.ServerCertificate.Subject));
                }
                if (((X509Certificate2)e.ServerCertificate).Thumbprint != null)
                {
                    LogMessage(LogLevel.Error,string.Format("    Thumbprint   : {0}", ((X509Certificate2)e.ServerCertificate).Thumbprint.ToString()));
                }
            }
        }
        
        /// <summary>
        /// Renames the uploaded file on the server by appending .LORROLIO, so data.csv becomes
        /// data.csv.LORROLIO. It returns false instead of throwing when the rename fails, after
        /// logging the error.
        /// </summary>
        private bool LockingMechanismRename_ReleaseLock(FtpClient ftp, String filename)
        {
            String filenameTo;
            bool bSuccess = true;

            filenameTo = filename +".LORROLIO";
            try
            {
                ftp.RenameFile(filename, filenameTo);
            }
            catch (Exception e)
            {
                LogMessage(LogLevel.Error, "Locking rename failed:" + e.Message,e);
                bSuccess = false;
            }

            return bSuccess;         
        }

        private void PutLockFile(FtpClient ftp)
        {
        }
    
        private void RemoveLockFile(FtpClient ftp)
        {
        }
        
        /// <summary>
        /// Logs the local and remote names of a file being received, at Normal level, through the
        /// shared log instance.
        /// </summary>
        private void ftp_ReceivingFile(object sender, TransferringFileEventArgs e)
        {
            FileLogging.GetInstance().LogMessage(LogLevel.Normal, string.Format("Receiving {0} from {1}", e.LocalFilename, e.RemoteFilename));
        }
        
        /// <summary>
        /// Forwards each change of the current file's percentage to SetPercentHandler, and logs
        /// file and byte totals at every multiple of 25 above 0. Repeated events with the same
        /// value return early: events at 24, 25, 25, 26 log once at 25 and call the handler three
        /// times.
        /// </summary>
        private void ftp_FileTransferStatus(object sender, FileTransferStatusEventArgs e)
        {
            int percent = e.BytesPercent;
            if (percent == currentPercent)
                return;
            currentPercent = percent;
            FileLogging Log = FileLogging.GetInstance();
            // Percent 0 is excluded, so the start of a file is not logged; 25, 50, 75 and 100 are.
            if ((percent % 25 == 0) && (percent > 0))
            {
                Log.LogMessage(LogLevel.Debug, string.Format("Status: {0}/{1}", e.FilesTransferred, e.FilesTotal));
                Log.LogMessage(LogLevel.Debug, string.Format("Status: {0}% of current, {1}% of total", percent, e.AllBytesPercent));
            }

            // The handler is called only when one is assigned; otherwise progress is only logged.
            if (SetPercentHandler != null)
            {
                SetPercentHandler(percent);
            }
        }

        private void ResetStats()
        {
        }

        private void ftp_StateChanged(object sender, EventArgs e)
        {
            // Reads the state from the sending client, so the same handler would serve any
            // FtpClient it is attached to.
            FileLogging.GetInstance().LogMessage(LogLevel.Debug, string.Format("FTP Status: {0}", ((FtpClient)sender).State.ToString()));
        }

        private void ftp_SendingFile(object sender, TransferringFileEventArgs e)
        {
            // Logs the local and remote names of a file being sent, at Normal level.
            FileLogging.GetInstance().LogMessage(LogLevel.Normal, string.Format("Sending {0} to {1}", e.LocalFilename, e.RemoteFilename));
        }
        
        private void ftp_MultipleFileTransferError(object sender, MultipleFileTransferErrorEventArgs e)
        {
            // Logs the action the library proposed together with both item names, then replaces it
            // with SkipItem, so a multi-file transfer moves on to the next item.
            FileLogging.GetInstance().LogMessage(LogLevel.Normal, string.Format("File transfer error: {0}-{1}-{2}", e.Action.ToString(), e.LocalItemName, e.RemoteItemName));

            e.Action = MultipleFileTransferErrorAction.SkipItem;
        }
        
        /// <summary>
        /// Builds a new list of the listed items whose names fit Mask, stores it in ftpItemInfos
        /// and returns that list. Entries are filtered by name only, whatever their type. An empty
        /// listing gives an empty list, not null.
        /// </summary>
        private List<FtpItemInfo> RemoveFilesFromListNotMatchingMask(FtpItemInfoList theList, String Mask)
        {
            this.ftpItemInfos = new List<FtpItemInfo>();
            foreach (FtpItemInfo fi in theList)
            {
                if (FitsMask(fi.Name, Mask))
                {
                    ftpItemInfos.Add(fi);
                }
            }
            return this.ftpItemInfos;
        }

        /// <param name="sFileName">Name of file</param>
        private bool FitsMask(string sFileName, string sFileMask)
        {
            // Turns the wildcard mask into an anchored, case-sensitive regular expression: "."
            // becomes "[.]", "*" becomes ".*" and "?" becomes ".". For example, "rep?_*.txt"
            // becomes "^rep._.*[.]txt$", which matches "rep1_jan.txt" but not "rep12_jan.txt". The
            // dot is replaced first, because doing it later would also turn the dots inserted for
            // "*" and "?" into literal dots.
            Regex mask = new Regex("^" + sFileMask.Replace(".", "[.]").Replace("*", ".*").Replace("?", ".") + "$");
            return mask.IsMatch(sFileName);
        }
           
    }
}
