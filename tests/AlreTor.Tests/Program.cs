/*
 * Test runner for AlreTor: each test prints PASS or FAIL and the exit code is the number of
 * failures. The COPY job test starts alretor.exe itself, so it needs a display (xvfb-run).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlreTor;

/// <summary>
/// Runs each test in turn through Run, which turns any exception into a FAIL line and one more
/// failure. Check is the only assertion and throws, so the first unmet expectation ends its test.
/// Tests that start alretor.exe or SshExec work in their own processes, while the status-file and
/// parsing tests use GlobalData and StatusFile inside this one.
/// </summary>
static class Program
{
   /// <summary>
   /// Number of tests that threw. Main returns it as the exit code, so 0 means every test passed
   /// and three failing tests give 3.
   /// </summary>
   static int failures;

   static int Main()
   {
      // The tests run one after another in this order. A failing one does not stop the rest, since
      // Run catches its exception and goes on.
      Run( "CopyJobMovesFilesAndRenewsStatusFile", CopyJobMovesFilesAndRenewsStatusFile );
      Run( "DialUpJobDialsRunsAndHangsUp", DialUpJobDialsRunsAndHangsUp );
      Run( "DialUpJobWithUnknownEntryMovesNothing", DialUpJobWithUnknownEntryMovesNothing );
      Run( "BrokenJobListEndsBeforeAnyJob", BrokenJobListEndsBeforeAnyJob );
      Run( "AzureBlobJobUploadsThenDownloads", AzureBlobJobUploadsThenDownloads );
      Run( "AmazonS3JobDownloadsMatchingKeysAndDeletesThem", AmazonS3JobDownloadsMatchingKeysAndDeletesThem );
      Run( "FtpAndSftpJobsStopAtTheLicenceCheck", FtpAndSftpJobsStopAtTheLicenceCheck );
      Run( "StatusFileKeepsOrRenewsAndLogsEntries", StatusFileKeepsOrRenewsAndLogsEntries );
      Run( "JobListParsingAppliesDefaults", JobListParsingAppliesDefaults );
      Run( "ArgumentsParseSwitchForms", ArgumentsParseSwitchForms );
      Run( "ProxyClientTakesEmbeddedPortAndChecksRange", ProxyClientTakesEmbeddedPortAndChecksRange );
      Run( "SshExampleRunsCommandOnLocalServer", SshExampleRunsCommandOnLocalServer );
      Run( "SshCiphersMacsAndKeyExchangesWorkWithTheServer", SshCiphersMacsAndKeyExchangesWorkWithTheServer );
      Run( "SshConnectionEndsAtRejectedHostKeyWrongPasswordOrNoSshServer", SshConnectionEndsAtRejectedHostKeyWrongPasswordOrNoSshServer );
      Run( "ArcFourGivesTheRc4Keystream", ArcFourGivesTheRc4Keystream );
      Run( "EcdhTakesCompressedPointsAndRefusesInfinity", EcdhTakesCompressedPointsAndRefusesInfinity );
      Run( "SshPayloadsAndIdentificationStringsKeepTheirBytes", SshPayloadsAndIdentificationStringsKeepTheirBytes );
      Run( "CombinedAlgorithmListMovesEachListsOwnEntry", CombinedAlgorithmListMovesEachListsOwnEntry );
      Console.WriteLine( failures == 0 ? "All tests passed." : failures + " test(s) failed." );
      return failures;
   }

   /// <summary>
   /// Catches any exception, whether from Check or from the code under test, and prints it with
   /// ToString, so a FAIL line carries the type, message and stack trace.
   /// </summary>
   static void Run( string name, Action test )
   {
      try
      {
         test();
         Console.WriteLine( "PASS " + name );
      }
      catch( Exception ex )
      {
         failures++;
         Console.WriteLine( "FAIL " + name + ": " + ex );
      }
   }

   /// <summary>
   /// Throws a plain Exception whose message is "expected " followed by the description, such as
   /// "expected a.txt copied into localdir", which Run prints after the test name.
   /// </summary>
   static void Check( bool condition, string what )
   {
      if( !condition )
         throw new Exception( "expected " + what );
   }

   static string NewFolder()
   {
      // Each call gives a new folder under the temp path, named with a GUID in "N" form (32 hex
      // digits without hyphens), so tests do not share files, even when run again.
      string folder = Path.Combine( Path.GetTempPath(), "alretor-test-" + Guid.NewGuid().ToString( "N" ) );
      Directory.CreateDirectory( folder );
      return folder;
   }

   /// <summary>
   /// Template for string.Format: {0} is the test folder, {1} the deleteprevious value and {2} the
   /// show value. The attributes use single quotes so the verbatim string needs no escaping; a
   /// literal brace added here would have to be doubled for Format. copyjob's paths all sit under
   /// {0}; plain is an SCP job with a proxy port and no groups.
   /// </summary>
   const string JobList = @"<config>
  <configuration>
    <defaultlogfile name='{0}/alretor.log' />
    <statusfile name='{0}/status.txt' deleteprevious='{1}' />
    <userinterface show='{2}' />
  </configuration>
  <joblist>
    <job name='copyjob' type='COPY' url='{0}/remote'>
      <incoming><transfergroups>
        <transfergroup remotedir='in' localdir='{0}/local' mask='*.txt' />
      </transfergroups></incoming>
      <outgoing><transfergroups>
        <transfergroup remotedir='out' localdir='{0}/send' mask='*.txt' representationtype='BINARY' skipzerobytes='no' bucketname='b1' />
      </transfergroups></outgoing>
    </job>
    <job name='plain' type='SCP' url='host' proxyport='3128' />
  </joblist>
</config>";

   static string WriteJobList( string folder, string deletePrevious, string showUserInterface )
   {
      string file = Path.Combine( folder, "jobs.xml" );
      // Writes or overwrites jobs.xml in the folder and returns its full path, ready for /xml= or
      // for LoadFromXml.
      File.WriteAllText( file, string.Format( JobList, folder, deletePrevious, showUserInterface ) );
      return file;
   }

   // The job through the program as it starts: alretor.exe without a user interface, which exits
   // once the job has run.
   static void CopyJobMovesFilesAndRenewsStatusFile()
   {
      string folder = NewFolder();
      // The job reads from url/in and writes to url/out, with local and send as its local folders,
      // so all four must exist before the run.
      foreach( string sub in new[] { "remote/in", "remote/out", "local", "send" } )
         Directory.CreateDirectory( Path.Combine( folder, sub ) );
      File.WriteAllText( Path.Combine( folder, "remote/in/a.txt" ), "incoming" );
      // b.dat sits beside a.txt to show the *.txt mask at work.
      File.WriteAllText( Path.Combine( folder, "remote/in/b.dat" ), "not matched" );
      File.WriteAllText( Path.Combine( folder, "send/c.txt" ), "outgoing" );
      // With deleteprevious='true' in the list, this old content is expected to be gone after the
      // run.
      File.WriteAllText( Path.Combine( folder, "status.txt" ), "old entry" );
      // The list itself has show='true'; RunAlreTor appends /UI=false to the command line.
      string jobList = WriteJobList( folder, "true", "true" );

      RunAlreTor( folder, jobList, "copyjob" );

      Check( File.ReadAllText( Path.Combine( folder, "local/a.txt" ) ) == "incoming", "a.txt copied into localdir" );
      Check( !File.Exists( Path.Combine( folder, "local/b.dat" ) ), "b.dat left out by the mask" );
      Check( File.ReadAllText( Path.Combine( folder, "remote/out/c.txt" ) ) == "outgoing", "c.txt copied to url/remotedir" );
      Check( File.ReadAllText( Path.Combine( folder, "status.txt" ) ) == string.Empty, "status file renewed empty" );
   }

   // The COPY job behind initialconnection='office', with the stand-in device's phonebook
   // rasphone.pbk in the folder the program starts in. The jobs run with /loglevel=2, as the
   // dial's messages are verbose ones.
   static string WriteDialUpJob( string folder, string phonebook )
   {
      // Same layout as the plain COPY test, with a.txt's content changed so that its arrival shows
      // the job ran after the dial.
      foreach( string sub in new[] { "remote/in", "remote/out", "local", "send" } )
         Directory.CreateDirectory( Path.Combine( folder, sub ) );
      File.WriteAllText( Path.Combine( folder, "remote/in/a.txt" ), "dialled" );
      // RasEntry.GetEntry opens "rasphone.pbk" by a relative path, so the file is found because
      // RunAlreTor starts the process with this folder as its working directory.
      File.WriteAllText( Path.Combine( folder, "rasphone.pbk" ), phonebook );
      string jobList = WriteJobList( folder, "true", "true" );
      // Adds the attribute by plain text replacement, which relies on "type='COPY'" appearing
      // exactly once in JobList, on copyjob; the plain job (type SCP) stays as it was.
      File.WriteAllText( jobList, File.ReadAllText( jobList ).Replace( "type='COPY'", "type='COPY' initialconnection='office'" ) );
      return jobList;
   }

   static void DialUpJobDialsRunsAndHangsUp()
   {
      string folder = NewFolder();
      // Traced through GetEntry: "[home]" sets the section to home, so "PhoneNumber=111" is passed
      // over; "[office]" switches the section and "PhoneNumber=555 0100" gives the number. On the
      // command line the job becomes "/job=copyjob /loglevel=2 /UI=false".
      RunAlreTor( folder, WriteDialUpJob( folder, "[home]\r\nPhoneNumber=111\r\n[office]\r\nPhoneNumber=555 0100\r\n" ), "copyjob /loglevel=2" );

      Check( File.ReadAllText( Path.Combine( folder, "local/a.txt" ) ) == "dialled", "a.txt copied once connected" );
      // Joins every .log file in the folder, so the check does not hang on the log file's exact
      // name.
      string log = string.Concat( Directory.GetFiles( folder, "*.log" ).Select( File.ReadAllText ) );
      int dial = log.IndexOf( "Dialing office at 555 0100." ), open = log.IndexOf( "Dialup connection now open" ), closed = log.IndexOf( "Dialup connection clossed." );
      // IndexOf gives -1 for a missing message, so the three comparisons need all three messages
      // present in this order: a missing open makes dial < open false, and a missing closed makes
      // open < closed false, since open is then above dial and so at least 1.
      Check( dial >= 0 && dial < open && open < closed, "the dial, the connection and the hang-up logged in turn: " + log );
   }

   static void DialUpJobWithUnknownEntryMovesNothing()
   {
      string folder = NewFolder();
      // With only [home] in the phonebook, GetEntry reads to the end and throws a RasException.
      // DialEntry then raises Error and returns before DialNotify1, so no "Dialing" text comes
      // from it.
      RunAlreTor( folder, WriteDialUpJob( folder, "[home]\r\nPhoneNumber=111\r\n" ), "copyjob /loglevel=2" );

      // local exists from WriteDialUpJob, so GetFiles returns an empty array instead of failing
      // when nothing was copied.
      Check( Directory.GetFiles( Path.Combine( folder, "local" ) ).Length == 0, "nothing copied without the entry" );
      string log = string.Concat( Directory.GetFiles( folder, "*.log" ).Select( File.ReadAllText ) );
      Check( log.Contains( "The RasEntry office for job copyjob could not be found." ) && !log.Contains( "Dialing" ), "the missing entry logged and nothing dialled" );
   }

   // A job list that cannot be read ends the start with the window's countdown, before the job
   // timer would load a job from it.
   static void BrokenJobListEndsBeforeAnyJob()
   {
      string folder = NewFolder();
      string jobList = Path.Combine( folder, "jobs.xml" );
      // An unclosed configuration element, so the file is not a well-formed XML document.
      File.WriteAllText( jobList, "<config><configuration>" );
      // The job text carries a switch of its own, giving "/xml=... /job=copyjob /UI=true
      // /UI=false" on the command line; exit code 0 is expected.
      string errors = RunAlreTor( folder, jobList, "copyjob /UI=true" );
      // "Unhandled exception" is the prefix UnhandledExceptionManager.Report writes to standard
      // error. Its absence shows that handler reported no uncaught exception.
      Check( !errors.Contains( "Unhandled exception" ), "no job loaded from the broken list: " + errors );
   }

   // Starts alretor.exe as a user would, without a user interface, so it exits once the job ran.
   // Returns what it wrote to standard error.
   static string RunAlreTor( string folder, string jobList, string job, int exitCode = 0, string error = "" )
   {
      // The AlreTor assembly is the program itself, found through GlobalData, so no path to the
      // executable has to be configured.
      string exe = typeof( GlobalData ).Assembly.Location;
      // Mono.Runtime exists only under Mono. There the assembly is started through the mono
      // command with its path quoted; elsewhere it runs directly.
      bool onMono = Type.GetType( "Mono.Runtime" ) != null;
      // The job value goes in unquoted, so any switches written after the job name reach the
      // program as separate arguments. /UI=false comes last on every run.
      string arguments = string.Format( "/xml={0} /job={1} /UI=false", jobList, job );
      var start = new ProcessStartInfo( onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments )
      {
         UseShellExecute = false,
         RedirectStandardError = true,
         WorkingDirectory = folder,
      };
      using( Process process = Process.Start( start ) )
      {
         // Standard error is read to its end before waiting, so the child cannot stall on a full
         // pipe while this side waits for it to exit.
         string errors = process.StandardError.ReadToEnd();
         Check( process.WaitForExit( 60000 ), "alretor.exe to end within 60 s" );
         // The default error "" is contained in any string, so by default only the exit code is
         // checked.
         Check( process.ExitCode == exitCode && errors.Contains( error ), "exit code " + exitCode + ", got " + process.ExitCode + ": " + errors );
         return errors;
      }
   }

   /// <summary>
   /// {0} is the folder, {1} the job type, {2} the access key and {3} the bucket. Both groups use
   /// remotedir 'box' and the same bucket; only the incoming group has delete='true'.
   /// </summary>
   const string CloudJobList = @"<config>
  <joblist>
    <job name='cloud' type='{1}' accesskey='{2}' secretkey='S3RVER' regionendpoint='us-east-1'>
      <incoming><transfergroups>
        <transfergroup remotedir='box' localdir='{0}/local' mask='*.txt' bucketname='{3}' delete='true' />
      </transfergroups></incoming>
      <outgoing><transfergroups>
        <transfergroup remotedir='box' localdir='{0}/send' mask='*.txt' bucketname='{3}' />
      </transfergroups></outgoing>
    </job>
  </joblist>
</config>";

   static string WriteCloudJobList( string folder, string type, string accessKey, string bucket )
   {
      // Only the local folders are made, because the remote side is the cloud service.
      Directory.CreateDirectory( Path.Combine( folder, "local" ) );
      Directory.CreateDirectory( Path.Combine( folder, "send" ) );
      string file = Path.Combine( folder, "jobs.xml" );
      File.WriteAllText( file, string.Format( CloudJobList, folder, type, accessKey, bucket ) );
      return file;
   }

   // Against Azurite on 127.0.0.1:10000. The first run finds no container for the incoming group
   // and uploads into a new one; the second run downloads what the first sent.
   static void AzureBlobJobUploadsThenDownloads()
   {
      string folder = NewFolder();
      // Gives a fresh container for each run, "alretor" plus 8 lowercase hex digits, 15 characters
      // in all, which fits Azure's rule of lowercase container names. The first run therefore
      // finds no container.
      string bucket = "alretor" + Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
      // "UseDevelopmentStorage=true" is the Azure Storage connection string for the local
      // emulator; here it is passed as the job's access key.
      string jobList = WriteCloudJobList( folder, "AZBS", "UseDevelopmentStorage=true", bucket );
      File.WriteAllText( Path.Combine( folder, "send/a.txt" ), "blocked" );
      File.WriteAllText( Path.Combine( folder, "send/c.txt" ), "to azure" );
      // skip.dat is outside the *.txt mask.
      File.WriteAllText( Path.Combine( folder, "send/skip.dat" ), "not matched" );

      RunAlreTor( folder, jobList, "cloud" );
      var container = new Azure.Storage.Blobs.BlobServiceClient( "UseDevelopmentStorage=true" ).GetBlobContainerClient( bucket );
      // The Blob service lists blobs in name order, so the sequence check needs a.txt before
      // c.txt. Each name carries the remotedir as a "box/" prefix.
      Check( container.GetBlobs().Select( b => b.Name ).SequenceEqual( new[] { "box/a.txt", "box/c.txt" } ), "only the *.txt files uploaded" );
      Check( container.GetBlobClient( "box/c.txt" ).GetProperties().Value.ContentType == "text/plain", "the content type from the file name" );
      Check( !File.Exists( Path.Combine( folder, "local/c.txt" ) ), "nothing downloaded before the container existed" );

      // A folder in the way of a.txt fails that download alone.
      Directory.CreateDirectory( Path.Combine( folder, "local/a.txt" ) );
      RunAlreTor( folder, jobList, "cloud" );
      Check( File.ReadAllText( Path.Combine( folder, "local/c.txt" ) ) == "to azure", "c.txt downloaded into localdir after a.txt failed" );
   }

   // Against s3rver on 127.0.0.1:4568 (AWS_ENDPOINT_URL_S3 points the job there). s3rver keeps
   // aws-chunked uploads as they arrive, so the keys are put here with chunk encoding off.
   static void AmazonS3JobDownloadsMatchingKeysAndDeletesThem()
   {
      string folder = NewFolder();
      string jobList = WriteCloudJobList( folder, "AWS3", "S3RVER", "alretor" );
      // ForcePathStyle puts the bucket name in the URL path instead of the host name, which a
      // server reached at a bare address and port needs.
      var config = new Amazon.S3.AmazonS3Config { ServiceURL = Environment.GetEnvironmentVariable( "AWS_ENDPOINT_URL_S3" ), ForcePathStyle = true };
      var s3 = new Amazon.S3.AmazonS3Client( "S3RVER", "S3RVER", config );
      foreach( string key in new[] { "box/d.txt", "box/x.dat" } )
         s3.PutObject( new Amazon.S3.Model.PutObjectRequest { BucketName = "alretor", Key = key, ContentBody = "from " + key, UseChunkEncoding = false } );

      RunAlreTor( folder, jobList, "cloud" );
      Check( File.ReadAllText( Path.Combine( folder, "local/d.txt" ) ) == "from box/d.txt", "d.txt downloaded into localdir" );
      Check( !File.Exists( Path.Combine( folder, "local/x.dat" ) ), "x.dat left out by the mask" );
      // Listing under the "box/" prefix shows what is left after the incoming group's
      // delete='true'.
      var keys = s3.ListObjectsV2( new Amazon.S3.Model.ListObjectsV2Request { BucketName = "alretor", Prefix = "box/" } ).S3Objects.Select( o => o.Key ).ToArray();
      Check( keys.SequenceEqual( new[] { "box/x.dat" } ), "d.txt deleted from the bucket after download, x.dat kept: " + string.Join( ",", keys ) );
   }

   // The vendor licence check of the FTP and SFTP components stays in force: no key is valid, so
   // each job ends at the first component it creates, before any connection, and moves nothing.
   static void FtpAndSftpJobsStopAtTheLicenceCheck()
   {
      foreach( string type in new[] { "FTP", "SFTP" } )
      {
         string folder = NewFolder();
         // The access key and bucket are empty; the cloud layout is reused for its local and send
         // folders and its two groups.
         string jobList = WriteCloudJobList( folder, type, "", "" );
         File.WriteAllText( Path.Combine( folder, "send/e.txt" ), "stays" );
         // Exit code 1 and the name LicenseException on standard error are expected, showing that
         // the refused licence ended the process.
         RunAlreTor( folder, jobList, "cloud", 1, "LicenseException" );
         // Only local is checked; e.txt in send gives the outgoing group a file it could take.
         Check( Directory.GetFiles( Path.Combine( folder, "local" ) ).Length == 0, type + " to bring nothing" );
      }
   }

   static void StatusFileKeepsOrRenewsAndLogsEntries()
   {
      string folder = NewFolder();
      string status = Path.Combine( folder, "status.txt" );
      // The old entry ends with NewLine, so ReadAllLines counts it as exactly one line before the
      // two new entries.
      File.WriteAllText( status, "old entry" + Environment.NewLine );

      // GetInstance gives one shared object in this process, so the second LoadFromXml below acts
      // on the same data that is loaded here.
      GlobalData data = GlobalData.GetInstance();
      // "FALSE" and "False" check that these boolean attributes are read without regard to case.
      data.LoadFromXml( WriteJobList( folder, "FALSE", "False" ) );
      Check( !data.HasUserInterface, "show='False' to hide the user interface" );
      Check( data.KeepLogHistory, "keeploghistory to default to true" );
      Check( File.ReadAllText( status ).StartsWith( "old entry" ), "deleteprevious='FALSE' to keep the old entries" );

      StatusFile statusFile = StatusFile.GetInstance();
      // LogStatus takes a name, a code and a direction; one Get and one Put entry show both
      // directions' numbers.
      statusFile.LogStatus( "a.txt", 0, StatusFile.Direction.Get );
      statusFile.LogStatus( "ALL", 2, StatusFile.Direction.Put );
      string[] lines = File.ReadAllLines( status );
      Check( lines.Length == 3, "two entries after the old one, got " + lines.Length );
      // lines[0] is the old entry. The first new line is expected to end ",a.txt,0,2" and the
      // second ",ALL,2,1".
      Check( lines[ 1 ].EndsWith( ",a.txt,0,2" ) && lines[ 2 ].EndsWith( ",ALL,2,1" ), "name,code,direction with Get=2 and Put=1: " + string.Join( " | ", lines ) );
      // The time stamp is the text before the first comma of the line.
      Check( DateTime.TryParse( lines[ 1 ].Split( ',' )[ 0 ], out _ ), "a sortable time stamp first" );

      // A second list without a name disables the status file; nothing more is written.
      File.WriteAllText( Path.Combine( folder, "empty.xml" ), "<config><configuration><statusfile name='' /></configuration></config>" );
      data.LoadFromXml( Path.Combine( folder, "empty.xml" ) );
      statusFile.LogStatus( "b.txt", 1, StatusFile.Direction.Get );
      Check( File.ReadAllLines( status ).Length == 3, "no entry while the status file is disabled" );
      Check( data.HasUserInterface, "a missing userinterface element to show the interface" );
   }

   static void JobListParsingAppliesDefaults()
   {
      // Parses the list inside this process through FillFromXml; no alretor.exe is started here.
      string jobList = WriteJobList( NewFolder(), "true", "true" );

      // FillFromXml looks the job up by Name, so Name is set first. For a name not in the list it
      // is expected to return false, as the last check shows.
      var job = new AlreTorJob { Name = "copyjob" };
      Check( job.FillFromXml( jobList ), "copyjob to be found" );
      Check( job.TransferType == AlreTorJob.AlreTorType.COPY && job.Port == 21, "type COPY and port 21 when none is given" );
      Check( job.PassiveTransfer && job.WithCheck && !job.WithLock, "passive transfer and size check on, lock off by default" );

      AlreTorGroup incoming = job.IncomingTransferCollection.Single();
      Check( incoming.Direction == TransferDirection.Incoming && incoming.RemoteDir == "in" && incoming.Mask == "*.txt", "incoming group read" );
      Check( incoming.SkipZeroBytes && !incoming.Delete && incoming.BucketName == string.Empty, "skipzerobytes true, delete false, bucket empty by default" );
      Check( incoming.RepresentationType == Xceed.Ftp.RepresentationType.Ascii, "ascii when no representation type is given" );

      AlreTorGroup outgoing = job.OutgoingTransferCollection.Single();
      Check( outgoing.Direction == TransferDirection.Outgoing, "outgoing group direction" );
      Check( outgoing.RepresentationType == Xceed.Ftp.RepresentationType.Binary, "BINARY in any case to give binary" );
      Check( !outgoing.SkipZeroBytes && outgoing.BucketName == "b1", "skipzerobytes='no' to turn it off" );

      var plain = new AlreTorJob { Name = "plain" };
      plain.FillFromXml( jobList );
      Check( plain.TransferType == AlreTorJob.AlreTorType.UNKNOWN, "an unknown type to read as UNKNOWN" );
      Check( plain.ProxyPort == 3128 && job.ProxyPort == 0, "the proxy port as given, 0 when none is" );
      Check( plain.IncomingTransferCollection.Count == 0 && plain.OutgoingTransferCollection.Count == 0, "no groups for a job without any" );
      Check( !new AlreTorJob { Name = "missing" }.FillFromXml( jobList ), "false for a job name not in the list" );
   }

   static void ArgumentsParseSwitchForms()
   {
      // Five tokens: "/xml=jobs.xml" and "-job:'copy job'" hold their values, "--keeplog" has none
      // because "/UI" follows it, and "/UI" takes "false" from the next token. The quoted value is
      // a single array element here, as no shell splits it.
      var arguments = new Arguments( new[] { "/xml=jobs.xml", "-job:'copy job'", "--keeplog", "/UI", "false" } );
      Check( arguments[ "xml" ] == "jobs.xml", "/xml=value" );
      Check( arguments[ "job" ] == "copy job", "-job:'value' without the quotes" );
      Check( arguments[ "keeplog" ] == "true", "a bare switch followed by another switch to read true" );
      Check( arguments[ "UI" ] == "false", "a value after a space" );
      Check( arguments[ "loglevel" ] == null, "null for a switch not given" );
   }

   /// <summary>
   /// The smallest ProxyClient subclass, there only to reach the base constructor's handling of
   /// host name and port. Handshake is not called in these checks.
   /// </summary>
   class TestProxy : Xceed.SSH.Core.ProxyClient
   {
      public TestProxy( string hostName, int port ) : base( hostName, port ) { }

      public override byte[] Handshake( Stream socketStream, string hostName, int port ) => null;
   }

   static void ProxyClientTakesEmbeddedPortAndChecksRange()
   {
      // The host name carries ":8080" while 1080 is passed, so the two ports differ and the check
      // shows which one is kept.
      var proxy = new TestProxy( "proxy.local:8080", 1080 );
      Check( proxy.HostName == "proxy.local" && proxy.Port == 8080, "the port after the colon to win" );
      Check( new TestProxy( "127.0.0.1", 3128 ).Address.Port == 3128, "a literal address kept with its port" );
      // ArgumentOutOfRangeException derives from ArgumentException, so Throws<ArgumentException>
      // also passes on an out-of-range refusal. Only the 70000 case tells the two apart.
      Check( Throws<ArgumentException>( () => new TestProxy( "host:+80", 80 ) ), "a signed embedded port to be refused" );
      Check( Throws<ArgumentOutOfRangeException>( () => new TestProxy( "host", 70000 ) ), "a port above 65535 to be refused" );
      Check( Throws<ArgumentException>( () => new TestProxy( "", 80 ) ), "an empty host name to be refused" );
   }

   /// <summary>
   /// The SSH tests take user, password, port and fingerprint from environment variables; an unset
   /// variable gives null here.
   /// </summary>
   static readonly string SshUser = Environment.GetEnvironmentVariable( "ALRETOR_SSH_USER" );
   static readonly string SshPassword = Environment.GetEnvironmentVariable( "ALRETOR_SSH_PASSWORD" );
   /// <summary>
   /// Read each time it is used. int.Parse throws when ALRETOR_SSH_PORT is unset, which fails only
   /// the test that asked, through Run.
   /// </summary>
   static int SshPort => int.Parse( Environment.GetEnvironmentVariable( "ALRETOR_SSH_PORT" ) );

   // The example as its README command runs it, against the OpenSSH server tests/run.sh starts.
   static void SshExampleRunsCommandOnLocalServer()
   {
      string exe = typeof( SshExec ).Assembly.Location;
      // Arguments in order: host, port, user, password and the command in double quotes, so that
      // it stays one argument. Started through mono in every case, unlike RunAlreTor.
      var start = new ProcessStartInfo( "mono", string.Format( "\"{0}\" 127.0.0.1 {1} {2} {3} \"echo from-ssh; id -un\"", exe, SshPort, SshUser, SshPassword ) )
      {
         UseShellExecute = false,
         RedirectStandardOutput = true,
      };
      using( Process process = Process.Start( start ) )
      {
         // Standard output is read to its end before waiting, for the same reason as standard
         // error in RunAlreTor.
         string output = process.StandardOutput.ReadToEnd();
         Check( process.WaitForExit( 60000 ) && process.ExitCode == 0, "SshExec to end with exit code 0: " + output );
         // The first line expected is "Host key ecdsa-sha2-nistp256 " followed by the fingerprint
         // from ALRETOR_SSH_FINGERPRINT.
         Check( output.StartsWith( "Host key ecdsa-sha2-nistp256 " + Environment.GetEnvironmentVariable( "ALRETOR_SSH_FINGERPRINT" ) + Environment.NewLine ), "the host key's fingerprint first: " + output );
         // The command's output is compared with "\n" line ends, as the remote shell writes them.
         Check( output.EndsWith( "from-ssh\n" + SshUser + "\n" ), "the command's output, as the test user: " + output );
      }
      // A command with a non-ASCII character reaches the server as written.
      var written = new StringWriter();
      // Runs inside this process, with a callback that accepts any host key fingerprint by
      // returning true.
      SshExec.Run( "127.0.0.1", SshPort, SshUser, SshPassword, "echo caf\u00e9", written, fingerprint => true );
      Check( written.ToString().EndsWith( "caf\u00e9\n" ), "the UTF-8 command echoed back: " + written );
   }

   // Each a server restricted to algorithms the default server choice does not reach: AES-GCM,
   // AES-CBC with encrypt-then-MAC, 3DES with HMAC-SHA2-512, Diffie-Hellman group exchange with
   // an RSA host key.
   static void SshCiphersMacsAndKeyExchangesWorkWithTheServer()
   {
      string config = Environment.GetEnvironmentVariable( "ALRETOR_SSHD_CONFIG" );
      string rsaKey = Path.Combine( NewFolder(), "host_rsa" );
      // Makes an RSA host key with an empty passphrase (-N "") for the last option set, which
      // serves rsa-sha2-512 from that key. The wait lets the key file exist before any sshd
      // starts.
      Process.Start( new ProcessStartInfo( "ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f " + rsaKey ) { UseShellExecute = false } ).WaitForExit();
      foreach( string options in new[] { "-o Ciphers=aes256-gcm@openssh.com", "-o Ciphers=aes192-cbc -o MACs=hmac-sha2-256-etm@openssh.com",
         "-o Ciphers=3des-cbc -o MACs=hmac-sha2-512", "-o KexAlgorithms=diffie-hellman-group-exchange-sha256 -o HostKeyAlgorithms=rsa-sha2-512 -o HostKey=" + rsaKey } )
      {
         // Binding to port 0 lets the system choose a free port. The listener is stopped at once
         // so that sshd can take that port.
         var listener = new System.Net.Sockets.TcpListener( System.Net.IPAddress.Loopback, 0 );
         listener.Start();
         int port = ( (System.Net.IPEndPoint)listener.LocalEndpoint ).Port;
         listener.Stop();
         // -D keeps sshd in the foreground, so the started process is the server itself and Kill
         // below ends it. PidFile=none writes no pid file, and each set's options follow the
         // shared config file.
         using( Process sshd = Process.Start( new ProcessStartInfo( "/usr/sbin/sshd", string.Format( "-D -f {0} -o Port={1} -o PidFile=none {2}", config, port, options ) ) { UseShellExecute = false } ) )
         {
            try
            {
               var output = new StringWriter();
               // sshd may not listen yet at the first attempt. A SocketException is retried 20
               // times after 100 ms pauses, about 2 s in all; at the 21st attempt (tries 20) the
               // filter is false and the exception fails the test.
               for( int tries = 0; ; tries++ )
               {
                  try
                  {
                     SshExec.Run( "127.0.0.1", port, SshUser, SshPassword, "echo ok", output, fingerprint => true );
                     break;
                  }
                  catch( System.Net.Sockets.SocketException ) when( tries < 20 )
                  {
                     System.Threading.Thread.Sleep( 100 );
                  }
               }
               // output collects across all attempts, and only its end is checked.
               Check( output.ToString().EndsWith( "ok\n" ), options + " to run the command: " + output );
            }
            finally
            {
               // Runs even when Check throws, so no sshd is left running after a failed option
               // set.
               sshd.Kill();
            }
         }
      }
   }

   static void SshConnectionEndsAtRejectedHostKeyWrongPasswordOrNoSshServer()
   {
      // One writer is shared by the three attempts, so the check after them covers them all.
      var output = new StringWriter();
      // A callback that returns false rejects the host key.
      Check( Throws<Xceed.SSH.Protocols.RejectedSSHHostKeyException>( () => SshExec.Run( "127.0.0.1", SshPort, SshUser, SshPassword, "echo no", output, fingerprint => false ) ),
         "a host key the caller rejects to end the connection" );
      Check( Throws<Xceed.SSH.Protocols.SSHAuthenticationFailedException>( () => SshExec.Run( "127.0.0.1", SshPort, SshUser, "wrong", "echo no", output, fingerprint => true ) ),
         "a wrong password to fail authentication" );
      // "no" followed by a line end would be the echo's output from any of the runs.
      Check( !output.ToString().Contains( "no" + Environment.NewLine ), "no command run: " + output );

      // A server that answers with something other than an SSH identification string.
      var listener = new System.Net.Sockets.TcpListener( System.Net.IPAddress.Loopback, 0 );
      listener.Start();
      // The accepted client gets an FTP-style greeting and is then closed, so SshExec reads a line
      // that is not an SSH identification string.
      listener.BeginAcceptTcpClient( result =>
      {
         using( var client = listener.EndAcceptTcpClient( result ) )
         {
            byte[] greeting = System.Text.Encoding.ASCII.GetBytes( "220 FTP server ready\r\n" );
            client.GetStream().Write( greeting, 0, greeting.Length );
         }
      }, null );
      // The listener was started above, so LocalEndpoint holds the port the system chose.
      int port = ( (System.Net.IPEndPoint)listener.LocalEndpoint ).Port;
      Check( Throws<Xceed.SSH.Protocols.SSHIdentificationStringException>( () => SshExec.Run( "127.0.0.1", port, SshUser, SshPassword, "echo no", output, fingerprint => true ) ),
         "a server without an SSH identification string to be refused" );
      listener.Stop();
   }

   // RC4's published test vector: key "Key", plaintext "Plaintext".
   static void ArcFourGivesTheRc4Keystream()
   {
      // RC4 uses no IV; the eight zero bytes fill the IV parameter that CreateEncryptor takes
      // beside the key.
      var cipher = new Xceed.SSH.Protocols.ArcFourEncryptionAlgorithm().EncryptionAlgorithm.CreateEncryptor( System.Text.Encoding.ASCII.GetBytes( "Key" ), new byte[ 8 ] );
      byte[] plain = System.Text.Encoding.ASCII.GetBytes( "Plaintext" );
      // BitConverter.ToString writes each byte as two hex digits joined by hyphens, which is the
      // form of the expected text.
      Check( BitConverter.ToString( cipher.TransformFinalBlock( plain, 0, plain.Length ) ) == "BB-F3-16-E8-D9-40-AF-0A-D3", "the RC4 ciphertext" );
   }

   // Each side of a NIST P-256 exchange reaches the same secret from the other's point, sent
   // compressed (header 2 or 3 and X alone); the point at infinity is no public key.
   static void EcdhTakesCompressedPointsAndRefusesInfinity()
   {
      var exchange = new Xceed.SSH.Protocols.EllipticCurveDiffieHellmanKeyExchange( new Xceed.SSH.Protocols.EllipticCurveNistP256() );
      var random = new System.Security.Cryptography.RNGCryptoServiceProvider();
      // The indexing below treats each point as the uncompressed encoding: a 0x04 byte, then X and
      // Y of 32 bytes each, 65 bytes in all.
      exchange.GenerateKeyPair( random, out byte[] clientPoint, out var clientData );
      // Four server keys make it likely that both compressed headers are met: each key's Y is even
      // or odd with chance 1/2, and all four alike has chance 2/16 = 1/8.
      for( int tries = 0; tries < 4; tries++ )
      {
         exchange.GenerateKeyPair( random, out byte[] serverPoint, out var serverData );
         byte[] compressed = new byte[ 33 ];
         // Header 2 for an even Y and 3 for an odd one. serverPoint[64] is Y's last byte; a last
         // byte of 0x5B, for example, is odd and gives 3.
         compressed[ 0 ] = (byte)( 2 + ( serverPoint[ 64 ] & 1 ) );
         // X is bytes 1 to 32 of the uncompressed point.
         Array.Copy( serverPoint, 1, compressed, 1, 32 );
         // The client side uses the compressed point and the server side the client's full point,
         // so equal secrets show the compressed point was rebuilt to the same point.
         exchange.ComputeSharedSecret( clientPoint, compressed, 0, compressed.Length, clientData, out byte[] clientSecret );
         exchange.ComputeSharedSecret( serverPoint, clientPoint, 0, clientPoint.Length, serverData, out byte[] serverSecret );
         Check( clientSecret.SequenceEqual( serverSecret ), "the same secret from the compressed point" );
      }
      // A single zero byte is the SEC 1 encoding of the point at infinity.
      Check( Throws<Xceed.SSH.Protocols.SSHKeyExchangeException>( () => exchange.ComputeSharedSecret( clientPoint, new byte[ 1 ], 0, 1, clientData, out _ ) ),
         "the point at infinity to be refused" );
   }

   static void SshPayloadsAndIdentificationStringsKeepTheirBytes()
   {
      var request = new Xceed.SSH.Protocols.GlobalRequestPayload { RequestName = "tcpip-forward", WantReply = true };
      // Nine data bytes go into the request's data stream before its size is asked for.
      request.Data.Write( new byte[] { 0, 0, 0, 1, 48, 0, 0, 0, 22 }, 0, 9 );
      var packet = new MemoryStream();
      int count = 0;
      request.Write( packet, ref count );
      // Compares GetCurrentSize with the bytes Write actually put into the stream.
      Check( request.GetCurrentSize() == packet.Length, "the global request's size to count its data" );

      Check( System.Text.Encoding.ASCII.GetString( new Xceed.SSH.Protocols.SSHIdentificationString { Comments = "Debian" }.RawComments ) == "Debian", "the raw comments without their space" );

      // A server may send other lines before its identification string.
      byte[] received = System.Text.Encoding.ASCII.GetBytes( "Welcome\r\nSSH-2.0-OpenSSH_9.2 Debian\r\nnext packet" );
      var reader = new Xceed.SSH.Protocols.SSHIdentificationStringByteReader( null );
      long consumed = reader.ProcessBytes( received, 0, received.Length, 0 );
      // Trace: "Welcome\r\n" is 9 bytes and "SSH-2.0-OpenSSH_9.2 Debian\r\n" is 28, so 37 of the
      // 48 bytes are expected to be consumed. "next packet" (11 bytes) is left over.
      Check( consumed == received.Length - "next packet".Length, "the bytes up to the line's end consumed, got " + consumed );
      // "SSH-2.0-" is left out: the protocol version and its dashes come before the software
      // version.
      Check( reader.SoftwareVersionAndComments == "OpenSSH_9.2 Debian", "software version and comments after the banner: " + reader.SoftwareVersionAndComments );
   }

   // One edit of a combined list reaches each list at that list's own position of the name.
   static void CombinedAlgorithmListMovesEachListsOwnEntry()
   {
      // first holds three names and second two, with 3des-cbc last in each.
      var first = new Xceed.SSH.Core.SSHAlgorithmList( "aes128-ctr", "aes256-ctr", "3des-cbc" );
      var second = new Xceed.SSH.Core.SSHAlgorithmList( "aes256-ctr", "3des-cbc" );
      // The combined list is built from four lists: first given three times and second once.
      var both = new Xceed.SSH.Core.SSHAlgorithmList( first, first, first, second );
      // The check expects Insert of a name already present to move it rather than add it again: in
      // first from index 2 to 0 and in second from index 1 to 0, so the counts stay three and two.
      both.Insert( 0, "3des-cbc" );
      Check( first.SequenceEqual( new[] { "3des-cbc", "aes128-ctr", "aes256-ctr" } ) && second.SequenceEqual( new[] { "3des-cbc", "aes256-ctr" } ),
         "3des-cbc first in both lists: " + string.Join( ",", first ) + " / " + string.Join( ",", second ) );
   }

   /// <summary>
   /// True when action throws T or a type derived from it, false when action returns normally. Any
   /// other exception passes through and fails the test via Run.
   /// </summary>
   static bool Throws<T>( Action action ) where T : Exception
   {
      try
      {
         action();
      }
      catch( T )
      {
         return true;
      }
      return false;
   }
}
