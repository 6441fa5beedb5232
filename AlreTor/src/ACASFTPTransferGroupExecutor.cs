/*
 * Runs one SFTP transfer step in Execute through a fixed chain of stages: optional tracing,
 * optional proxy, connect, authenticate, open the SFTP session, then either download matching
 * remote files or upload matching local files, and finally dispose and disconnect. A single
 * bstatus flag carries success from stage to stage. Once a connection stage clears it, later
 * stages are skipped and the step writes one "ALL" entry to the status file instead of per-file
 * entries. Inside the file loops bstatus is reset for each file, so every file gets its own status
 * entry. Keyboard-interactive login hands the password to a static prompt callback through the
 * static GlobPassword field.
 */
using System;
using System.IO;

using Xceed.SSH.Client;
using Xceed.FileSystem;

namespace AlreTor
{
    public class ACASFTPTransferGroupExecutor : AlreTorGroupExecutor {
      /// <summary>
      /// Holds the job password only while keyboard-interactive authentication runs, because the
      /// static prompt callback has no access to instance data. Being static, it is shared by every
      /// executor in the process.
      /// </summary>
      static private string GlobPassword = string.Empty;
        public int currentPercent;
        
	    /// <summary>
	    /// Transfer failures are caught and folded into bstatus rather than thrown, so control
	    /// normally reaches the cleanup at the end. The returned value is whatever the last stage
	    /// or file left in bstatus, and false when any file failed.
	    /// </summary>
	    public override bool Execute(bool bInvertDefaultMode)
	    {

			//  Parameter
			//
			bool bFileLocked=false;
			Xceed.SSH.Client.SSHClient mySshClient=null;
			Xceed.SSH.Client.SFtpSession mySftpSession=null;
			// The single success flag for the whole step; it starts true and any failing stage
			// sets it false.
			bool bstatus=true;
			bool bAnyFileFailed=false;

			mySshClient = new SSHClient();

	      //  Tracing ermoeglichen
	      if (ParentJob.XceedLogging.Length >0) {
		// A non-empty XceedLogging names a file that the client's trace output is appended to.
		// AllowTraceWriterClosure lets the client close that writer itself.
		mySshClient.TraceWriter = new StreamWriter( ParentJob.XceedLogging, true) ;
		mySshClient.AllowTraceWriterClosure = true;
	      }
	      // A second trace switch read from the application settings. A missing setting counts as
	      // "FALSE", and "true" in any case turns it on; when both switches are on, this writer
	      // closes and replaces the one opened above. Without a TraceFile setting it is not opened.
	      string strTraceSFtp = LORROLIO.Support.Tools.RetException.UnhandledExceptionManager.GetAppSetting("TraceSFPInternals");
	      if ( strTraceSFtp == null ) { 
		strTraceSFtp = "FALSE";
	      }
	      strTraceSFtp = strTraceSFtp.ToUpper();
	      if ( strTraceSFtp == "TRUE") {
		string xc_logfile = LORROLIO.Support.Tools.RetException.UnhandledExceptionManager.GetAppSetting("TraceFile");
		if ( !string.IsNullOrEmpty( xc_logfile ) ) {
		    if ( mySshClient.TraceWriter != null ) {
			mySshClient.TraceWriter.Close();
		    }
		    mySshClient.TraceWriter = new StreamWriter(xc_logfile ,true) ;
		}
	      }


	    // The shared status file records 0 after a file succeeds and 1 after it fails or is
	    // skipped. It records "ALL" with 2 when the step fails before any file is handled, and
	    // "ALL" with 4 when an outgoing lock cannot be removed.
	    StatusFile objStatusFile = StatusFile.GetInstance();

	      if (TransferGroup.Direction == TransferDirection.Incoming){
			LogMessage(FileLogging.LogLevel.Normal,"SFtp Jobstep incoming (receiving) started.");
	      } else {
			LogMessage(FileLogging.LogLevel.Normal,"SFtp Jobstep outgoing (sending) started.");
	      }

	      // The proxy type is matched exactly and an empty type counts as HTTP. Any value other
	      // than HTTP, SOCKS4 or SOCKS5 leaves ProxyClient unset, so the client connects directly.
	      if (parentJob.UseProxy) {
		  Xceed.SSH.Core.ProxyClient objProxyClient = null;
		  if ( (ParentJob.ProxyType =="HTTP") || (ParentJob.ProxyType==string.Empty) ) {
		      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Proxy {0}", ParentJob.ProxyAddress) );
		      if (ParentJob.ProxyUsername.Length == 0) {
			  // A ProxyPort of 0 uses the constructor without a port and leaves the port to the
			  // library.
			  if ( ParentJob.ProxyPort == 0) {
			      objProxyClient = new HttpProxyClient(ParentJob.ProxyAddress); 
			  } else {
			      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Proxy Port: {0}", ParentJob.ProxyPort) );
			      objProxyClient = new HttpProxyClient(ParentJob.ProxyAddress, ParentJob.ProxyPort); 
			  }
		      } else {
			  // A ProxyPort of 0 gives the proxy port 80, which the log line shows too.
			  int i_port = ParentJob.ProxyPort;
			  if (i_port == 0) {
			      i_port = 80;
			  }
			  objProxyClient = new HttpProxyClient(ParentJob.ProxyAddress, 
							       i_port,
							       ParentJob.ProxyUsername,
							       ParentJob.ProxyPassword);
			  LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Port {0} for user {1}", i_port, parentJob.ProxyUsername) );
		      }
		      mySshClient.ProxyClient = objProxyClient;
		  }
		  if ( ParentJob.ProxyType =="SOCKS4" ) {
		      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using SOCKS4 Proxy {0}", ParentJob.ProxyAddress) );
		      if (ParentJob.ProxyUsername.Length == 0) {
			  if ( ParentJob.ProxyPort == 0) {
			      objProxyClient = new SOCKS4ProxyClient(ParentJob.ProxyAddress); 
			  } else {
			      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Proxy Port: {0}", ParentJob.ProxyPort) );
			      objProxyClient = new SOCKS4ProxyClient(ParentJob.ProxyAddress, ParentJob.ProxyPort); 
			  }
		      } else {
			  // A zero ProxyPort gives the SOCKS port 1080, as in the SOCKS5 branch.
			  int i_port = ParentJob.ProxyPort;
			  if (i_port == 0) {
			      i_port = 1080;
			  }
			  // The SOCKS4 client is given only the user name; ProxyPassword is not passed.
			  objProxyClient = new SOCKS4ProxyClient(ParentJob.ProxyAddress, 
								 i_port,
								 ParentJob.ProxyUsername);
			  LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Port {0} for user {1}", i_port, parentJob.ProxyUsername) );
		      }
		      mySshClient.ProxyClient = objProxyClient;
		  } 
		  if ( ParentJob.ProxyType =="SOCKS5" ) {
		      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using SOCKS5 Proxy {0}", ParentJob.ProxyAddress) );
		      if (ParentJob.ProxyUsername.Length == 0) {
			  if ( ParentJob.ProxyPort == 0) {
			      objProxyClient = new SOCKS5ProxyClient(ParentJob.ProxyAddress); 
			  } else {
			      LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Proxy Port: {0}", ParentJob.ProxyPort) );
			      objProxyClient = new SOCKS5ProxyClient(ParentJob.ProxyAddress, ParentJob.ProxyPort); 
			  }
		      } else {
			  // Same as the HTTP branch, except that a zero ProxyPort gives 1080.
			  int i_port = ParentJob.ProxyPort;
			  if (i_port == 0) {
			      i_port = 1080;
			  }
			  objProxyClient = new SOCKS5ProxyClient(ParentJob.ProxyAddress, 
								 i_port,
								 ParentJob.ProxyUsername,
								 ParentJob.ProxyPassword);
			  LogMessage(FileLogging.LogLevel.Normal, string.Format("Using Port {0} for user {1}", i_port, parentJob.ProxyUsername) );
		      }
		      mySshClient.ProxyClient = objProxyClient;
		  } 
	      }

		try {
		    // Every connect failure is caught and only clears bstatus. Authentication and session
		    // setup are then skipped, and the step ends with the "ALL" status entry.
		    mySshClient.Connect(this.parentJob.Url, ParentJob.Port);
		} catch (Xceed.SSH.Protocols.SSHIdentificationStringException exi) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exi );
		} catch (Xceed.SSH.Protocols.SSHKeyExchangeException exk) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exk );
		} catch (Xceed.SSH.Protocols.UnsupportedSSHProtocolException exu) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exu );
		} catch (Xceed.SSH.Core.SSHTimeoutException exn) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exn );
		} catch (System.Net.Sockets.SocketException exn) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exn );
		} catch (System.Exception exn) {
		    bstatus = false;
		    LogMessage(FileLogging.LogLevel.Normal, exn );
		}

	      if (bstatus) {
		  try {
		      //
		      // get the private keyfile. Authenticate with user and password if no keyfile or raw public/private key file if present
		      //

		      Xceed.SSH.Client.PuTTYPrivateKeyFile privatekeyfile = null;
		      // A non-empty CertificateFilename switches to key authentication.
		      // CertificatePassword, when set, decrypts the PuTTY key file and is separate from
		      // the login password.
		      if (parentJob.CertificateFilename.Length >0) {
		      privatekeyfile = new PuTTYPrivateKeyFile();
		      DiskFile privateKey= new DiskFile( parentJob.CertificateFilename );
		      string sCertPassword = this.parentJob.CertificatePassword;
		      if (sCertPassword != string.Empty) {
			  privatekeyfile.Read(privateKey, sCertPassword ); 		      
		      } else {
			  privatekeyfile.Read (privateKey ); 
		      }
		      }

		      if (privatekeyfile ==null) {
			  // Logon with user name and password only
			  LogMessage(FileLogging.LogLevel.Normal, string.Format("SFTP authentication using username {0} and password.", parentJob.User ));
			  // Asks the server which methods it offers this user. Password is preferred and
			  // keyboard-interactive is the fallback; any other offer fails the step and logs the
			  // returned method list.
			  string[] methods = mySshClient.GetSupportedAuthenticationMethods(parentJob.User);
			  bool supportsPassword = false; 
			  bool supportsKeyboardInteractive = false;
			  for (int im=0;im<methods.Length;im++) {
			  if (methods[im] == "password")
			  {
			      supportsPassword = true;
			  }
			  else if (methods[im] == "keyboard-interactive")
			  {
			      supportsKeyboardInteractive = true;
			  }
			  }

			  try {
			      if (supportsPassword) {
				  mySshClient.Authenticate( parentJob.User, ParentJob.Password);
			      } else  if (supportsKeyboardInteractive) {
				  // The password sits in the static field only around this call, so that the
				  // static prompt handler can answer with it.
				  GlobPassword = ParentJob.Password;
				  mySshClient.Authenticate(parentJob.User, new KeyBoardInteractiveAuthenticationHandler( ACASFTPTransferGroupExecutor.KeyBoardInteractiveAuthenticationBRIVANIX));
				  GlobPassword = string.Empty;
			      } else {
				  LogMessage(FileLogging.LogLevel.Error, string.Format("SFTP type error.")  );
				  LogMessage(FileLogging.LogLevel.Error, string.Format("Auth results length: {0}", methods.Length) );
				  for (int irep=0; irep<methods.Length; irep++)	{
				      LogMessage(FileLogging.LogLevel.Error, string.Format("Reply[{0}]='{1}'",irep,methods[irep]) );
				  }
				  bstatus = false;
			      }
			  } catch (Xceed.SSH.Protocols.SSHUnsupportedAuthenticationMethodException exu) {
			      LogMessage(FileLogging.LogLevel.Error, string.Format("SFTP authentication error: {0}", exu.Message),exu );
			      bstatus = false;
			  }
		      } else {
			  // With a key file, an empty job Password means key-only login. Otherwise the
			  // password and the key are sent together in one call.
			  if (parentJob.Password.Length==0)
			  {
				  LogMessage(FileLogging.LogLevel.Normal, string.Format("SFTP authentication using username {0} and PUTTY private/public key file.", parentJob.User ));
				  try {
				      mySshClient.Authenticate(parentJob.User,privatekeyfile);
				  } catch (System.Exception exu ) {
				      LogMessage(FileLogging.LogLevel.Error, string.Format("SFTP authentication error: {0}", exu.Message),exu );
				      bstatus = false;
				  }
	      } else {
			      LogMessage(FileLogging.LogLevel.Normal, string.Format("SFTP authentication using username {0}, password and PUTTY private/public key file.", parentJob.User ));
		      try {
			  mySshClient.Authenticate(parentJob.User, ParentJob.Password, privatekeyfile );
		      } catch (System.Exception exu) {
			  LogMessage(FileLogging.LogLevel.Error, string.Format("SFTP authentication error: {0}", exu.Message),exu );
			  bstatus = false;
		      }
	      }

		      }

		  } catch (Xceed.SSH.Protocols.SSHIdentificationStringException exi) {
		      bstatus = false;
		      LogMessage(FileLogging.LogLevel.Normal, exi );
		  } catch (Xceed.SSH.Core.SSHTimeoutException exn) {
		      bstatus = false;
		      LogMessage(FileLogging.LogLevel.Normal, exn );
		  } catch (System.Exception exn) {
		      bstatus = false;
		      LogMessage(FileLogging.LogLevel.Normal, exn );
		  }
	      }

	    string sRemoteDir = TransferGroup.RemoteDir;

	      //
	      //Open the SFtp connection over the existing Ssh connection.
	      //
	      if (bstatus) {
		  try {
		      // A ProtocolVersion of 0 lets the library choose the SFTP protocol version.
		      if (ParentJob.ProtocolVersion != 0) {
			  mySftpSession = new SFtpSession(mySshClient, ParentJob.ProtocolVersion);
		      } else {
			  mySftpSession = new SFtpSession(mySshClient);
		      }
		  } catch (System.Exception exf) {
		      bstatus = false;
		      LogMessage(FileLogging.LogLevel.Error, "Error: Could not sftp connection over ssh: " + exf.Message,exf );
		  }
		}

	      //////////////////////////////////////////////////////////////////////////////////
	      //
	      //
	      //    Do the file transfer
	      //
	      //

		// GetIncoming
	      if (TransferGroup.Direction == TransferDirection.Incoming){

		    if (bstatus) {
		      //
		      //   Bearbeitungsschutz vermutlich nicht noetig in unserem Szenario
		      //
		      //
		      if ( ParentJob.WithLock) {
					// bFileLocked is set only after PutLockFile returns, so the release at the end
					// runs only for a lock that was taken. A lock failure is logged and the
					// transfer goes on without it.
					try {
						PutLockFile(mySftpSession.SFtpClient, sRemoteDir );
						bFileLocked = true;
					} catch ( Exception ex ) {
						LogMessage(FileLogging.LogLevel.Normal, "Warning: Could not create lock file. Proceding without lock.");
						LogMessage(FileLogging.LogLevel.Normal, string.Format("Warning: Message {0}.", ex.Message ),ex );
						bFileLocked = false;
					}
		      }
		    }

                     //
	//		file transfer incomming with wildcards
	//

		Xceed.FileSystem.AbstractFile[] files = null;
		if (bstatus) {
		    try {
			Xceed.FileSystem.AbstractFolder remoteFolder = new Xceed.SSH.Client.SFtpFolder(mySftpSession, sRemoteDir); 
			LogMessage(FileLogging.LogLevel.Normal, string.Format("Remote folder: {0}: {1}", remoteFolder.FullName, remoteFolder.HostedFullName ));
			// Lists only files in RemoteDir that match Mask, without descending into subfolders.
			files = remoteFolder.GetFiles(false, new Xceed.FileSystem.NameFilter(TransferGroup.Mask) );
			if (files.Length == 0) {
			    LogMessage(FileLogging.LogLevel.Normal, string.Format("Remote folder {0}:  no files for mask {1}", remoteFolder.FullName, transferGroup.Mask ));
			} else {
			    LogMessage(FileLogging.LogLevel.Normal, string.Format("Remote folder {0}:  {2} files for mask {1}", remoteFolder.FullName, transferGroup.Mask, files.Length ));
			}
		    } catch (System.Exception exfil) {
			bstatus = false;
			LogMessage(FileLogging.LogLevel.Normal, exfil );
		    } 
		}
		if (bstatus) {
		if (files != null) {
		foreach( Xceed.FileSystem.AbstractFile item in files ) {
				// Resets the flag for each file, so a failed file does not stop the next one.
				// A failed file is remembered in bAnyFileFailed for the result of Execute.
				bstatus=true;
				// A size of 0 reported by the server skips the file when SkipZeroBytes is set,
				// which is its default. The skipped file is still recorded with status 1.
				if (item.Size == 0) {
					if (transferGroup.SkipZeroBytes) {
					LogMessage(FileLogging.LogLevel.Normal, string.Format("Retrieving file {0}. Size reported 0 by ftp server. Skipping.", item.Name)); 
					bstatus = false;
					} else {
						LogMessage(FileLogging.LogLevel.Normal, string.Format("Retrieving file {0}. Size reported 0 by ftp server. Request skipzerobytes=false! Transferring.", item.Name)); 
					}
				}
				
				if (bstatus) {
					// new implementation with xceed
					Xceed.FileSystem.AbstractFolder destFolder = null;
					try {
						// The local folder is opened again for every file, so a missing LocalDir
						// fails each file separately rather than ending the loop.
						destFolder = new DiskFolder (TransferGroup.LocalDir);
					} catch (System.Exception exdirh) {
						LogMessage(FileLogging.LogLevel.Normal, string.Format("Opening local dir failed: {0}", exdirh.Message),exdirh );
						bstatus=false;
					}

					if (bstatus) {
						try {
							// Overwrites any local file with the same name.
							item.CopyTo( destFolder, true);
						} catch (Xceed.SSH.Client.ItemAccessDeniedException exinc) { 
							LogMessage(FileLogging.LogLevel.Error, string.Format("Access Denied: {0}", exinc.Message) ); 
							LogMessage(FileLogging.LogLevel.Error, exinc);
							bstatus=false;
						} catch (System.Exception exe) {
							LogMessage(FileLogging.LogLevel.Error, string.Format("Exception: {0}", exe.Message),exe );
							bstatus=false;
						}
						if (bstatus) {
							LogMessage(FileLogging.LogLevel.Normal, string.Format("Get {0} to {1}, size: {2}", item.FullName, item.Name, item.Size) );
						}
					}
				

		      // filesizebased state file transfer

				if (bstatus) {
				    if (ParentJob.WithCheck) {
						// Compares the downloaded local length with the size the server listed,
						// using LocalDir, a backslash and the remote name as the path. Example:
						// 1024 bytes on the server against 1000 locally fails the file and skips
						// the server delete.
						System.IO.FileInfo f1 = new System.IO.FileInfo ( TransferGroup.LocalDir + "\\" + item.Name);
						if (f1.Length != item.Size) {
						    LogMessage(FileLogging.LogLevel.Error, string.Format("File retrieved does not have the same length. {0} On Server {1}, Local {2}", 
							item.Name, item.Size, f1.Length) );
								bstatus = false;
					} else {
						    LogMessage(FileLogging.LogLevel.Verbose, "SizeCheck: Local Size and Server Size are equal."); 
						}
				    } else {
					    LogMessage(FileLogging.LogLevel.Verbose, "SizeCheck Skipped. WithCheck = false"); 
				    }
				}

				if (bstatus) {
				    // The remote source is deleted only after a successful download and size
				    // check. A delete failure is logged but the file still counts as successful.
				    if (TransferGroup.Delete == true) {
					    try {
						LogMessage(FileLogging.LogLevel.Normal, "Delete " + item.Name + " from server"); 
						item.Delete();
					    } catch  (System.Exception exde) {
					    LogMessage(FileLogging.LogLevel.Normal, string.Format("Delete {0} from server failed: {1}", item.Name, exde.Message) ); 

					    }
				    }
				}
				} // only if file is not a 0-size file
				
				// Every listed file gets exactly one entry: 0 if all its stages passed, 1 if it
				// was skipped or any stage failed.
				if (bstatus) {
					objStatusFile.LogStatus(item.Name, 0, StatusFile.Direction.Get);
				} else {
					objStatusFile.LogStatus(item.Name, 1, StatusFile.Direction.Get);
					bAnyFileFailed = true;
				}

		      } // for each file

			// stats resetten
			ResetStats();
		      
			} // if files null
		} else {
		    // Reached when connecting, login, session setup or the remote listing failed, so no
		    // file was handled.
		    objStatusFile.LogStatus("ALL", 2, StatusFile.Direction.Get );
		} // if bstatus



		    // Release lock
		      //
		      if ( bFileLocked ) {
			
		      // Runs whenever the lock was taken, whatever happened to the files.
		      try {
			  RemoveLockFile(mySftpSession.SFtpClient, sRemoteDir );
		      } catch (System.Exception exl ) {
			  LogMessage(FileLogging.LogLevel.Error, "Could not remove lockfile." + exl.Message );
		      }
		      }

	      } else{
		  //
		  //
		  //   Outgoing direction
		  //
		  //
		    int iProblems=0;
		    // Outgoing files come from LocalDir matched against Mask. This listing runs even after
		    // a failed connection; bstatus then stays false and the else branch records "ALL".
		    System.IO.DirectoryInfo dirh = new System.IO.DirectoryInfo(TransferGroup.LocalDir);
		    System.IO.FileInfo[] filesh = null;
		    try {
			filesh = dirh.GetFiles(TransferGroup.Mask);
		    } catch (System.Exception exdir) {
			bstatus=false;
			LogMessage(FileLogging.LogLevel.Normal, "Directory Exception: " + exdir.Message,exdir );
		    }

		    if (bstatus) {
			// An empty match list takes no lock, uploads nothing and writes no status entry.
			if (filesh.Length !=0) {
			    if (ParentJob.WithLock) {
				try {
					PutLockFile(mySftpSession.SFtpClient, transferGroup.RemoteDir );
					bFileLocked = true;
				} catch ( Exception ex ) {
					LogMessage(FileLogging.LogLevel.Normal, "Warning: Could not create lock file. Proceding without lock.");
					LogMessage(FileLogging.LogLevel.Normal, string.Format("Warning: Message {0}", ex.Message ),ex );
					bFileLocked = false;
				}
			    }

			    foreach( System.IO.FileInfo item in filesh) {
				// Stops after three failed files. iProblems grows by one per failure, so if the
				// first three files fail it reaches 3 and the fourth iteration breaks before
				// uploading.
				if ( iProblems > 2) {
				    break;
				}
				bstatus=true;

				    //
				    // put file
				    //
				    string sremotefilename=string.Empty;

				    try {

					// Outgoing /  bstatus=true /   send binary file          
					sremotefilename = transferGroup.RemoteDir + @"/" + item.Name;
					Xceed.FileSystem.DiskFile lokal = new Xceed.FileSystem.DiskFile ( transferGroup.LocalDir + @"\" + item.Name);
					Xceed.SSH.Client.SFtpFile remote = new Xceed.SSH.Client.SFtpFile (mySftpSession, sremotefilename); 
					// Overwrites any remote file with the same name.
					lokal.CopyTo (remote, true);
					LogMessage(FileLogging.LogLevel.Normal, string.Format("PUT {0} to {1}, Size: {2}", item.FullName, item.Name, item.Length) );
				    } catch (System.Exception exgr ) {
					LogMessage(FileLogging.LogLevel.Error, string.Format("Error: sftp to file {0} failed: {1} ", sremotefilename, exgr.Message) ); 
						// Logs up to two levels of inner exceptions, each with its stack trace.
						if (exgr.InnerException != null) {
							LogMessage(FileLogging.LogLevel.Error, exgr.InnerException.Message ); 
							LogMessage(FileLogging.LogLevel.Error, exgr.InnerException.StackTrace.ToString() ); 
							if (exgr.InnerException.InnerException != null) {
								LogMessage(FileLogging.LogLevel.Error, exgr.InnerException.InnerException.Message ); 
								LogMessage(FileLogging.LogLevel.Error, exgr.InnerException.InnerException.StackTrace.ToString() ); 
							}
						}
					bstatus=false;
				    }

				    //
				    if (bstatus) {
					// The local source is removed only after a successful upload. Unlike the
					// incoming direction, a failed delete fails the file here.
					if (TransferGroup.Delete == true) {
					    LogMessage(FileLogging.LogLevel.Normal, string.Format("Deleting {0} ", item.FullName) ); 
					    try {
						File.Delete(item.FullName );
					    } catch (Exception eex) {
					      LogMessage(FileLogging.LogLevel.Error, string.Format("Delete of {0} failed: {1}", item.FullName, eex.Message) ); 
						bstatus=false;
					    }
					}
				    }

				    if (bstatus) {
					if ( ParentJob.WithLock ) {
					    // With WithLock set, each uploaded file is then renamed on the server to
					    // its name plus ".LORROLIO". A failed rename fails the file.
					    if (!this.LockingMechanismRename_ReleaseLock( mySftpSession.SFtpClient, sRemoteDir, item.Name)) {
						bstatus=false;
					    }
					}
				    }

				    //
				    if (bstatus) {
					objStatusFile.LogStatus(item.Name, 0 , StatusFile.Direction.Put);
				    } else {
					objStatusFile.LogStatus(item.Name, 1 , StatusFile.Direction.Put);
					bAnyFileFailed = true;
				    }
				    //
				    if (!bstatus) {
					iProblems ++;
				    }
				}
			}
		    } else {
			objStatusFile.LogStatus("ALL", 2 , StatusFile.Direction.Put);
		    }

				 // A failure to remove the lock adds an "ALL" entry with code 4 on top of the
				 // per-file entries.
				 if ( bFileLocked ) {
				     try {
					 RemoveLockFile(mySftpSession.SFtpClient, sRemoteDir );
				     } catch (System.Exception exlock ) {
					 LogMessage(FileLogging.LogLevel.Error, "Could not remove lockfile." + exlock.Message,exlock );
					 objStatusFile.LogStatus("ALL", 4 , StatusFile.Direction.Put);
				     }
				 }
	      } // outgoing

	      //
	      //
	      //    Clean everything up again
	      //
	      //
		if(mySftpSession != null)
			mySftpSession.Dispose();
	      
	      
	      // The SFTP session is disposed before the SSH connection it runs over is closed.
	      if (mySshClient != null)
		mySshClient.Disconnect();

	      // Closes whichever trace writer is attached, from XceedLogging or from the TraceFile
	      // setting, and detaches it.
	      if(mySshClient.TraceWriter != null)
	      {
		mySshClient.TraceWriter.Close();
		mySshClient.TraceWriter.Dispose();
		mySshClient.TraceWriter = null;
	      }

	      if (TransferGroup.Direction == TransferDirection.Incoming){
			LogMessage(FileLogging.LogLevel.Normal,"SFtp Jobstep incoming (receiving) finished.");
	      } else {
			LogMessage(FileLogging.LogLevel.Normal,"SFtp Jobstep outgoing (sending) finished.");
	      }
	      return bstatus && !bAnyFileFailed;

	    }

	    public static void KeyBoardInteractiveAuthenticationBRIVANIX(string userName, string name, string instruction,
			string languageTag, KeyboardInteractiveRequest[] requests)
	    {
		if (requests.Length != 0)
		{
		  // Answers only the first prompt of each round, and only when its text contains PASS in
		  // any case. Other prompts get no response.
		  if (requests[0].Prompt.ToUpper().Contains("PASS"))
		  {
		      requests[0].Response = ACASFTPTransferGroupExecutor.GlobPassword;
		  }
		}
	    }

	    /// <summary>
	    /// locking mechanism - simple rename (ftp)
	    /// ftp rename, check if rename from remote_file to remote_file.LORROLIO worked
	    /// </summary>
	    /// <param name="sRemoteDir"></param>
	    /// <param name="sfname"></param>
	    /// <returns></returns>
	    private bool LockingMechanismRename_ReleaseLock(Xceed.SSH.Client.SFtpClient sftpClient, string sRemoteDir, string sfName )
	    {
	      string lockname;
	      bool bstatus = true;

	      // Joins folder and names with a slash, as the upload does. Example: folder /in and file
	      // a.txt rename /in/a.txt to /in/a.txt.LORROLIO. Returns false after logging when the
	      // server rejects the rename.
	      lockname = sfName + ".LORROLIO";
	      string from_name = sRemoteDir + @"/" + sfName;
	      string to_name   = sRemoteDir + @"/" + lockname;
	      
	      try {
		sftpClient.RenameItem( from_name, to_name );
	      } catch (Exception ex) {
		LogMessage(FileLogging.LogLevel.Error, "Locking rename failed:" + ex.Message, ex );
		bstatus = false;
	      }
	      return bstatus;
	    }

	    /// <summary>
	    /// Might need to be implemented to suit sfTP server needs
	    /// </summary>
	    /// <param name="clt"></param>
	    /// <param name="sRemoteDir"></param>
	    private void PutLockFile(Xceed.SSH.Client.SFtpClient clt, string sRemoteDir ) {
	    }

	    private void RemoveLockFile(Xceed.SSH.Client.SFtpClient clt, string sRemoteDir )
	    {
	    }

	    private void ResetStats() {
            }
	} 

}
