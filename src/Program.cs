using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using System.Security.Cryptography;
using System.Reflection;
using Mono.Options;
using System.Security.Cryptography.X509Certificates;
using SOCLicenseClassLibrary;
using System.Linq;

namespace dalviLio
{
    /// <summary>
    /// Program entry point class.
    /// </summary>
    public class Program
    {
        // A couple of global variables spread across the application that is put here avoid the risk of being forgotten or placed in the wrong place.
        public static int filesCopied = 0;
        /// <summary>
        /// Incremented only by CopyFilesAndAttributesOneFile and written into the summary by
        /// CopyFilesAndAttributes.
        /// </summary>
        public static int directoriesCopied = 0;
        public static bool argsWritePDF = false;    // True when a report filename is given as the fourth original argument
        public static bool use10xxArgs = false;     // True when the "more modern" arguments are in use
        public static bool appStatus = true;        // This variable indicates if failures have occured
        public static OptionSet osArgsOptions = new OptionSet();
        /// <summary>
        /// Shared by every static method. ManageArguments fills it, so it must run before anything
        /// reads these fields.
        /// </summary>
        public static ProgramArgs pa = new ProgramArgs();
        /// <summary>
        /// A program status variable initiated to 255 to not mix with existing defined values,
        /// which also exposes lacking program logic if not being changed from this value. 
        /// </summary>
        public static byte applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_GENERALERRORCODE;
        /// <summary>
        /// A List of strings of summary texts to be added to the top of the complementing report.
        /// </summary>
        public static List<ResultListEntry> resultSummaryList = new List<ResultListEntry>();
        /// <summary>
        /// A List of strings of details results texts to be added to the detail field i the complementing report.
        /// </summary>
        public static List<ResultListEntry> resultDetailList = new List<ResultListEntry>();
        /// <summary>
        /// A List of strings of files transfered texts to be added to the body in the complementing report.
        /// </summary>
        public static List<ResultListEntry> resultFileList = new List<ResultListEntry>();
        // Create sourceSFTP, destinationSFTP and reportSFTP sessions
        private static SftpClient sourceSFTP;
        private static SftpClient destinationSFTP;
        private static SftpClient reportSFTP;
        // The license of the application
        public static SOCLicenseClassLibrary.License license;

        /// <summary>
        /// Handles the logic for the application.
        /// </summary>
        /// <param name="arguments">All arguments, errors aside.</param>
        /// <returns>A standard ERRORLEVEL for either success or a correct error.</returns>
        private static int Main(string[] arguments)
        {
            // Temporary variables
            string sourcePath;
            List<string> filesToCopy = new List<string>();

            try
            {
                // The "u" format gives a sortable UTC stamp of the form yyyy-MM-dd HH:mm:ssZ.
                resultSummaryList.Add(new ResultListEntry("DalviLio program started on (UTC): " + DateTime.UtcNow.ToString("u"), Constants.FONTSIZE_STANDARD));
                resultSummaryList.Add(new ResultListEntry("User: " + Environment.UserDomainName + "\\" + Environment.UserName, Constants.FONTSIZE_STANDARD));

                // Fetch the needed arguments and validate contents
                ManageArguments(arguments);

                // Validate if the application is licensed
                string path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "license.lic");
                // The license file is looked for beside the executable. CodeBase is a file URI,
                // which is why it goes through Uri.LocalPath first. The instance built here is
                // replaced by the one Load returns.
                license = new SOCLicenseClassLibrary.License("<license-password>", path);
                license = license.Load(path);

                // A missing or different product name only changes the report text to the demo
                // wording. The run continues in every branch.
                if (license.Vars.ContainsKey("Product name"))
                {
                    if (license.Vars["Product name"].ToString() == "DalviLio")
                        resultSummaryList.Add(new ResultListEntry("DalviLio license: " + license.LicenceId + "\n" + "License given to: " + license.Vars["Customer name"] + " on " + license.Vars["License date"], 10f));
                    else
                        resultSummaryList.Add(new ResultListEntry("DalviLio license: Demo version\n" + "License given to: DEMO (Not licensed)", 10f));
                }
                else
                    resultSummaryList.Add(new ResultListEntry("DalviLio license: Demo version\n" + "License given to: DEMO (Not licensed)", 10f));

                // Help mode covers the no-argument case and a rejected SHA512 combination, and it
                // skips all copying and reporting.
                if (pa.bShowHelp == false)
                {
                    // The different scenarios

                    if (pa.bSHA512 == true)
                    {
                        // StartSFTPSessions has not run yet, so sourceSFTP is still null here and
                        // the hash is read from the local path.
                        string hash = Program.GetSHA512OneFile(pa.sSourcePath, sourceSFTP);
                        Console.WriteLine(hash);
                        resultFileList.Add(new ResultListEntry(pa.sSourcePath, Constants.FONTSIZE_STANDARD));
                        resultFileList.Add(new ResultListEntry(hash, Constants.FONTSIZE_SMALL));
                    }
                    else
                    {
                        // Keeps only the directory part of the source pattern, e.g. C:\temp\*.*
                        // gives C:\temp. Its length is later cut from each listed path to get the
                        // part relative to the source.
                        sourcePath = Path.GetDirectoryName(pa.sSourcePath);
                        string destinationPath = pa.sDestinationPath;

                        // Populate the filestocopy list with optional sub-directories
                        filesToCopy = PopulateFileList(sourcePath, pa.sSourcePath);

                        // Must run before StartSFTPSessions, because it sets the uses...SFTP flags
                        // and strips the scheme from the source and destination addresses the
                        // sessions connect to.
                        CheckForSFTP(filesToCopy, destinationPath, pa.sReportPath);
                        StartSFTPSessions();

                        // In a rename the destination path names the target file, so only the
                        // first listed source file is copied. An empty match list makes
                        // filesToCopy[0] throw, and Main's catch reports it.
                        if (!pa.renameSituation)
                        {
                            // Check destinationfiles exists
                            CheckDestinationFiles(filesToCopy, sourcePath, destinationPath);

                            // Copy the files and attributes
                            CopyFilesAndAttributes(filesToCopy, sourcePath, destinationPath);

                            // Check using SHA512
                            CheckUsingSHA512(sourcePath, filesToCopy, destinationPath);
                        }
                        else
                        {
                            // Only the destination file name is checked here, since the target is
                            // a file rather than a directory.
                            CheckDestinationFiles(new List<String>() { Path.GetFileName(pa.sDestinationPath) }, sourcePath, destinationPath);
                            CopyFilesAndAttributesOneFile(filesToCopy[0], sourcePath, destinationPath, false);

                            // Check using SHA512
                            CheckUsingSHA512(sourcePath, filesToCopy, destinationPath);
                        }
                    }
                    // Don't even forget the report...
                    resultSummaryList.Add(new ResultListEntry(String.Format("Result verified using SHA512 checksum algorithm: {0}", appStatus == true ? "OK" : "NOT OK"), Constants.FONTSIZE_STANDARD));

                    resultSummaryList.Add(new ResultListEntry("DalviLio program terminated on (UTC): " + DateTime.UtcNow.ToString("u"), Constants.FONTSIZE_STANDARD));

                    // sReportPath defaults to an empty string, so a PDF is produced only when a
                    // report path was given.
                    if (pa.sReportPath != "")
                    {
                        // Generate the PDF/A (or also the signed PDF/A)
                        SOCPDF socPDF = new SOCPDF();
                        socPDF.GeneratePDF(pa.sReportPath, resultSummaryList, resultDetailList, resultFileList, pa);
                    }
                }

                // Only a run in which no step set a code ends with 0.
                if (applicationExitCode == (byte)APPLICATION_EXIT_CODES.APPERROR_GENERALERRORCODE)
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_NOERROR;

                EndSFTPSession();
                return applicationExitCode;

            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                // Returns the code set by the step that failed. A failure before any step sets one
                // leaves 255.
                return applicationExitCode;
            }
        }

        /// <summary>
        /// Renders the correct string if SFTP is being used and enables sessions for source, destination and report.
        /// </summary>
        /// <param name="filesToCopy">List of files to be copied.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="sReportPath">The report (PDF) to be generated.</param>
        private static void CheckForSFTP(List<string> filesToCopy, string destinationPath, string sReportPath)
        {
            // sSourcePath preceded by "sftp://", a period and a path
            // sDestinationPath preceded by "sftp://", a period and a path
            foreach (var item in filesToCopy)
            {
                // A source file indicated a SFTP
                if (item.ToLower().StartsWith("sftp"))
                {
                    // One SFTP entry is enough to mark the source as SFTP, so the scan stops at
                    // the first. Matching ignores case.
                    pa.usesSourceSFTP = true;
                    break;
                }
            }

            // The addresses default to empty strings, so these checks are false unless an address
            // was assigned.
            if (pa.sourceSFTPAddress.ToLower().StartsWith("sftp"))
            {
                pa.usesSourceSFTP = true;
                stripSFTPFromAdress(ref pa.sourceSFTPAddress);
            }

            // A destination file indicated a SFTP
            if (pa.destinationSFTPAddress.ToLower().StartsWith("sftp"))
            {
                pa.usesDestinationSFTP = true;
                stripSFTPFromAdress(ref pa.destinationSFTPAddress);
            }

            // A report file indicated a SFTP
            if (pa.reportSFTPAddress.ToLower().StartsWith("sftp"))
            {
                pa.usesReportSFTP = true;
            }
        }

        private static void stripSFTPFromAdress(ref string address)
        {
            if (address.ToLower().StartsWith("sftp://"))
                address = address.Substring(7);              // Ditch the first seven characters "sftp://"
        }

        /// <summary>
        /// Starts SFTP sessions based on availability of arguments, if no argument then a local session is used.
        /// </summary>
        private static void StartSFTPSessions()
        {
            // Start the cavalry
            if (pa.usesSourceSFTP == true)
            {
                // Only password authentication is offered. Connect throws if the server rejects
                // it, and Main's catch reports that.
                List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
                methods.Add(new PasswordAuthenticationMethod(pa.sourceSFTPUserName, pa.sourceSFTPUserPW));
                sourceSFTP = new SftpClient(new ConnectionInfo(pa.sourceSFTPAddress, pa.sourceSFTPPort, pa.sourceSFTPUserName, methods.ToArray()));
                sourceSFTP.Connect();
            }

            if (pa.usesDestinationSFTP == true)
            {
                List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
                methods.Add(new PasswordAuthenticationMethod(pa.destinationSFTPUserName, pa.destinationSFTPUserPW));
                destinationSFTP = new SftpClient(new ConnectionInfo(pa.destinationSFTPAddress, pa.destinationSFTPPort, pa.destinationSFTPUserName, methods.ToArray()));
                destinationSFTP.Connect();
            }

            if (pa.usesReportSFTP == true)
            {
                List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
                methods.Add(new PasswordAuthenticationMethod(pa.reportSFTPUserName, pa.reportSFTPUserPW));
                reportSFTP = new SftpClient(new ConnectionInfo(pa.reportSFTPAddress, pa.reportSFTPPort, pa.reportSFTPUserName, methods.ToArray()));
                reportSFTP.Connect();
            }
        }

        /// <summary>
        /// Ends SFTP previously established sessions.
        /// </summary>
        private static void EndSFTPSession()
        {
            // Each client is created only when its flag is set, so the same flags guard the
            // disconnects to avoid touching a null client.
            if (pa.usesReportSFTP == true)
                reportSFTP.Disconnect();

            if (pa.usesDestinationSFTP == true)
                destinationSFTP.Disconnect();

            if (pa.usesSourceSFTP == true)
                sourceSFTP.Disconnect();
        }

        /// <summary>
        /// Makes it easy to call a function which takes a filename or a stream and returns a string of the SHA512 checksum.
        /// </summary>
        /// <param name="sourcePath">The file which needs to calculate a SHA512 file checksum.</param>
        /// <param name="sftpClient">The object handle to the sftpClient. If null then no sftpClient was used.</param>
        /// <returns>A hex string of the file checksum with a prepended "0x".</returns>
        public static string GetSHA512OneFile(string sourcePath, SftpClient sftpClient = null)
        {
            // Temporary variables
            // The result is "0x" followed by two hex digits per byte. For SHA512's 64 bytes that
            // is 130 characters in all.
            string hash = "0x";
            Byte[] hashByteArray = null;

            if (sftpClient != null)
            {
                // Instead of using sftp.ReadAllBytes(file) and ComputeHash(Stream inputStream) this code is proven to work and doesn't use too much memory.
                using (MemoryStream ms = new MemoryStream())
                {
                    // After DownloadFile the stream position is at the end, so hashing
                    // ms.ToArray() rather than the stream covers the whole downloaded content.
                    sftpClient.DownloadFile(sourcePath, ms, null);
                    using (SHA512 shaM = SHA512.Create())
                    {
                        hashByteArray = shaM.ComputeHash(ms.ToArray());
                    }
                    ms.Close();
                }
            }
            else
            {
                // Instead of using a byte array like in the sftp context (which used too much memery), this alternative works.
                using (FileStream fs = File.OpenRead(sourcePath))
                {
                    using (SHA512 shaM = SHA512.Create())
                    {
                        hashByteArray = shaM.ComputeHash(fs);
                    }
                    fs.Close();
                }
            }

            for (int i = 0; i < hashByteArray.Length; i++)
            {
                // "{0:X}" writes one digit for bytes below 16, so PadLeft restores two, e.g. 0x0A
                // gives "0A" instead of "A". This keeps every byte at a fixed width.
                hash += string.Format("{0:X}", hashByteArray[i]).PadLeft(2, '0');
            }

            return hash;
        }

        /// <summary>
        /// A wrapper method for Microsoft's SHA512 with the purpose of checking the Source vs. Destination checksums.
        /// </summary>
        /// <param name="sourcePath">The ultimate source directory.</param>
        /// <param name="sourceFiles">A list of all source files.</param>
        /// <param name="destination">The destination directory.</param>
        private static void CheckUsingSHA512(string sourcePath, List<string> sourceFiles, string destination)
        {
            // Temporary string variables
            string hashSource;
            string hashDestination = "0x";

            foreach (var file in sourceFiles)
            {
                // Entries ending in a directory separator are directories added by PopulateFileList and have
                // no content to hash.
                if (file.Substring(file.Length - 1) != Path.DirectorySeparatorChar.ToString())
                {
                    // SHA512 - Calculate checksum of source and destination
                    hashSource = Program.GetSHA512OneFile(file, sourceSFTP);
                    // Maps a source file into the destination by cutting the source directory
                    // prefix, e.g. source C:\temp, file C:\temp\a.txt and destination C:\out
                    // give C:\out\a.txt.
                    if (!pa.renameSituation)
                        hashDestination = Program.GetSHA512OneFile(destination + file.Substring(sourcePath.Length), destinationSFTP);
                    else
                        hashDestination = Program.GetSHA512OneFile(destination, destinationSFTP);

                    // SHA512 - Compare checksums
                    if (hashSource != hashDestination)
                    {
                        // Update the resultFileList with new information.
                        applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_SHA512NOTSAME;
                        // A mismatch marks the run as failed but does not stop the loop, so
                        // every remaining file is still verified.
                        appStatus = false;

                        // A mismatch adds five rows: source, source hash, destination,
                        // destination hash and the message. Hashes use the smaller 6 point
                        // size.
                        resultFileList.Add(new ResultListEntry(file, Constants.FONTSIZE_STANDARD));
                        resultFileList.Add(new ResultListEntry(hashSource, Constants.FONTSIZE_SMALL));
                        if (pa.renameSituation)
                            resultFileList.Add(new ResultListEntry(destination, Constants.FONTSIZE_STANDARD));
                        else
                            resultFileList.Add(new ResultListEntry(destination + file.Substring(sourcePath.Length), Constants.FONTSIZE_STANDARD));
                        resultFileList.Add(new ResultListEntry(hashDestination, Constants.FONTSIZE_SMALL));
                        resultFileList.Add(new ResultListEntry("File SHA512 is NOT equivilant!", Constants.FONTSIZE_STANDARD));

                        // Skips the success rows below so a failed file is not also listed as
                        // verified.
                        continue;
                    }

                    // Update the resultFileList with new information.
                    // The hash follows its file, as the XML attachment reads the list in pairs.
                    resultFileList.Add(new ResultListEntry(file, Constants.FONTSIZE_STANDARD));
                    resultFileList.Add(new ResultListEntry(hashSource, Constants.FONTSIZE_SMALL));
                    if (pa.renameSituation)
                        resultFileList.Add(new ResultListEntry(destination, Constants.FONTSIZE_STANDARD));
                }
            }
        }

        /// <summary>
        /// A check if the destination is already existing before things are actually copied.
        /// </summary>
        /// <param name="filesToCopy">List of files to be copied.</param>
        /// <param name="sourceDirectory">The directory of the source file.</param>
        /// <param name="destination">The directory of the destination file.</param>
        private static void CheckDestinationFiles(List<string> filesToCopy, string sourceDirectory, string destination)
        {
            foreach (var item in filesToCopy)
            {
                // The path that the copy writes, or the target itself in a rename.
                string target = pa.renameSituation ? destination : destination + item.Substring(sourceDirectory.Length);
                // A trailing directory separator marks a directory entry, as built by PopulateFileList.
                if (item.Substring(item.Length - 1) == Path.DirectorySeparatorChar.ToString())
                {
                    // Directories
                    if (pa.usesDestinationSFTP == true)
                    {
                        if (destinationSFTP.Exists(target))
                        {
                            applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONSUBDIREXISTS;
                            appStatus = false;
                            // Throwing here stops the run before CopyFilesAndAttributes, so
                            // nothing has been copied yet.
                            throw new Exception(String.Format("Destination sub-directory {0} allready exists! The directory was not created!", destination));
                        }
                    }
                    else
                    {
                        // Otherwise it is a local destination
                        if (Directory.Exists(destination + item.Substring(sourceDirectory.Length)))
                        {
                            applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONSUBDIREXISTS;
                            appStatus = false;
                            throw new Exception(String.Format("Destination sub-directory {0} allready exists! The directory was not created!", destination));
                        }
                    }
                }
                else
                {
                    if (pa.usesDestinationSFTP == true)
                    {
                        if (destinationSFTP.Exists(target))
                        {
                            applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONFILEEXISTS;
                            appStatus = false;
                            throw new Exception(String.Format("Destination file {0} allready exists! The file was not created!", destination));
                        }
                    }
                    else
                    {
                        // Files
                        if (File.Exists(target))
                        {
                            // Unlike the other branches this does not throw. The file is recorded
                            // as not copied and the loop goes on.
                            applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONFILEEXISTS;
                            appStatus = false;
                            resultFileList.Add(new ResultListEntry(item, Constants.FONTSIZE_STANDARD));
                            resultFileList.Add(new ResultListEntry("Destination file already exists - the file was not copied!", Constants.FONTSIZE_SMALL));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method which handles the file and direvtory copying as well as copying the attributes from the sources.
        /// </summary>
        /// <param name="filesToCopy">A list of files which should be copied.</param>
        /// <param name="source">The full source directory.</param>
        /// <param name="destination">The full destination directory.</param>
        private static void CopyFilesAndAttributes(List<string> filesToCopy, string source, string destination)
        {
            foreach (var file in filesToCopy)
            {
                // PopulateFileList lists each directory before its contents, so directories are
                // created before the files placed in them.
                CopyFilesAndAttributesOneFile(file, source, destination);
            }

            // Only after all files been copied then the directory attributes can be set
            var dirItems = filesToCopy.FindAll(lastChar => lastChar.Substring(lastChar.Length - 1) == Path.DirectorySeparatorChar.ToString());
            // DalviLio sets no directory attributes over SFTP.
            if (pa.usesDestinationSFTP == false)
            {
                foreach (var item in dirItems)
                {
                    SetDirectoryAttributes(item, destination + Path.DirectorySeparatorChar + item.Substring(source.Length));
                }
            }

            resultSummaryList.Add(new ResultListEntry("Total number of files copied: " + filesCopied, Constants.FONTSIZE_STANDARD));
            resultSummaryList.Add(new ResultListEntry("Total number of subdirectories copied: " + directoriesCopied, Constants.FONTSIZE_STANDARD));
        }

        /// <summary>
        /// Copy a file including all attributes.
        /// </summary>
        /// <param name="sourceFile">The fully qualified source file.</param>
        /// <param name="source">The source directory.</param>
        /// <param name="destination">The fully qualified destination file.</param>
        private static void CopyFilesAndAttributesOneFile(string sourceFile, string source, string destination, bool sameFileName = true)
        {
            string destinationFile;
            // The branch is chosen by the pair of source and destination SFTP flags.
            if (pa.usesSourceSFTP == true && pa.usesDestinationSFTP == true)
            {
                // Source SFTP, Destination SFTP
                if (sourceFile.Substring(sourceFile.Length - 1) == Path.DirectorySeparatorChar.ToString())
                {
                    // Creating a directory is not supported here
                }
                else
                {
                    // Copying a file is not supported here
                }
            }
            else if (pa.usesSourceSFTP == false && pa.usesDestinationSFTP == true)
            {
                // Source Local, Destination SFTP
                int sourceLength = source.Length;
                if (sourceFile.Substring(sourceFile.Length - 1) == Path.DirectorySeparatorChar.ToString())
                {
                    // Create the directory on the SFTP destination
                    var destPath = destination + Path.DirectorySeparatorChar + sourceFile.Substring(sourceLength);
                    destinationSFTP.CreateDirectory(destPath);
                    directoriesCopied++;

                    // Currently DALVILIO doesn't set directory attributes for SFTP.
                }
                else
                {
                    // Copy a local file to SFTP
                    if (sameFileName == true)
                        destinationFile = destination + Path.DirectorySeparatorChar + sourceFile.Substring(sourceLength);
                    else
                        destinationFile = pa.sDestinationPath;
                    using (var fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                    {
                        destinationSFTP.UploadFile(fs, destinationFile);
                        fs.Close();
                    }
                    filesCopied++;
                }
            }
            if (pa.usesSourceSFTP == true && pa.usesDestinationSFTP == false)
            {
                // Source SFTP, Destination Local
                if (sourceFile.Substring(sourceFile.Length - 1) == Path.DirectorySeparatorChar.ToString())
                {
                    // Creating a directory is not supported here
                }
                else
                {
                    // Copy one file SFTP - can't be done!
                }

                return;
            }
            else if (pa.usesSourceSFTP == false && pa.usesDestinationSFTP == false)
            {
                // Source Local, Destination Local
                int sourceLength = source.Length;
                if (sourceFile.Substring(sourceFile.Length - 1) == Path.DirectorySeparatorChar.ToString())
                {
                    // CreateDirectory also creates missing parent directories and does not fail
                    // when the directory already exists.
                    Directory.CreateDirectory(destination + Path.DirectorySeparatorChar + sourceFile.Substring(sourceLength));
                    directoriesCopied++;
                    return;
                }
                // Copy the file and remove readonly attribute
                if (sameFileName == true)
                    destinationFile = destination + Path.DirectorySeparatorChar + sourceFile.Substring(sourceLength);
                else
                    destinationFile = pa.sDestinationPath;
                // This File.Copy overload does not overwrite, so an existing destination file
                // throws here.
                File.Copy(sourceFile, destinationFile);
                // File.Copy carries over a read-only attribute, which would make the following
                // access control and timestamp changes fail, so attributes are cleared first.
                File.SetAttributes(destinationFile, FileAttributes.Normal);
                // Access control exists on Windows only.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    File.SetAccessControl(destinationFile, File.GetAccessControl(sourceFile));

                // Set the file attributes using the original source file as origin.
                File.SetCreationTimeUtc(destinationFile, File.GetCreationTimeUtc(sourceFile));
                File.SetLastAccessTimeUtc(destinationFile, File.GetLastAccessTimeUtc(sourceFile));
                File.SetLastWriteTimeUtc(destinationFile, File.GetLastWriteTimeUtc(sourceFile));
                // The source attributes, read-only included, are restored last, after every other
                // change has been made.
                File.SetAttributes(destinationFile, File.GetAttributes(sourceFile));
                filesCopied++;
            }
        }
        /// <summary>
        /// Set directory attributes and timestamps from the source folder.
        /// </summary>
        /// <param name="sourceDirectory">The source directory path.</param>
        /// <param name="destinationDirectory">The destination directory path.</param>
        private static void SetDirectoryAttributes(string sourceDirectory, string destinationDirectory)
        {
            // Both directories must already exist, or these calls throw.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Directory.SetAccessControl(destinationDirectory, Directory.GetAccessControl(sourceDirectory));

            // Set the directory attributes using the original source directory as origin.
            Directory.SetCreationTimeUtc(destinationDirectory, Directory.GetCreationTimeUtc(sourceDirectory));
            Directory.SetLastAccessTimeUtc(destinationDirectory, Directory.GetLastAccessTimeUtc(sourceDirectory));
            Directory.SetLastWriteTimeUtc(destinationDirectory, Directory.GetLastWriteTimeUtc(sourceDirectory));
        }

        /// <summary>
        /// A method to populate the filelist with based on a source path along with an inclusion of subdirectories.
        /// </summary>
        /// <param name="sourcePath">The root path from which the entire file structure should be copied.</param>
        /// <param name="sourceFiles">The path of the files being copied.</param>
        /// <returns>A filled list of all files ready to be copied.</returns>
        private static List<string> PopulateFileList(string sourcePath, string sourceFiles)
        {
            List<string> filesToCopy = new List<string>();

            // The file-name part of the source is the search pattern, e.g. C:\temp\*.txt searches
            // C:\temp for *.txt. No match gives an empty list.
            string[] files = Directory.GetFiles(Path.GetDirectoryName(sourceFiles), Path.GetFileName(sourceFiles));
            foreach (string file in files)
            {
                filesToCopy.Add(file);
            }
            if (pa.bSubDirs == true)
            {
                // Subdirectories are listed regardless of the pattern. Each gets a trailing
                // separator so later steps treat it as a directory, and each is added before its
                // own contents.
                string[] dirs = Directory.GetDirectories(Path.GetDirectoryName(sourceFiles));
                foreach (string dir in dirs)
                {
                    filesToCopy.Add(dir + Path.DirectorySeparatorChar);
                    // Recursive call to populate the known subdirectories
                    filesToCopy.AddRange(PopulateFileList(sourcePath, dir + Path.DirectorySeparatorChar + Path.GetFileName(sourceFiles)));
                }
            }
            return filesToCopy;
        }

        /// <summary>
        /// Handles all the arguments for the application DalviLio.
        /// </summary>
        /// <param name="args">The arguments string[] passed from Main().</param>
        private static void ManageArguments(string[] args)
        {
            
            // Each option writes straight into pa while parsing. A flag passes a non-null value
            // when present.
            osArgsOptions.Add("h|?|help", "Display this help screen", v => pa.bShowHelp = v != null)
                .Add("s|S|strue|sTrue|subdirs", "Include sub-directories", v => pa.bSubDirs = v != null)
                .Add("sfalse|sFalse", "Do not include sub-directories", v => pa.bNoSubDirs = v != null)
                .Add("source=|src=", "Source file path", v => pa.sSourcePath = v)
                .Add("destination=|destinationpath=|dest=", "Destination path", v => pa.sDestinationPath = v)
                .Add("report=", "Report path", v => pa.sReportPath = v)
                .Add("SHA512", "Returns a SHA512 hash calculation of the source file. Must be used only with src.", v => pa.bSHA512 = v != null)
                .Add("XML", "Append a XML document with the results to the report.", v => pa.XML = v != null)
                .Add("sign=", "Sign the document with the signature key.", v => pa.sign = v)
                .Add("signPW=", "The password used together with the signature pfx file.", v => pa.signPW = v)
                .Add("tag=", "Decorates the data with a tag. Enables grouping of data.", v => pa.tag = v)
                .Add("destinationSFTPAddress=", "The destination SFTP server, as sftp://HOST. The destination path is then on that server.", v => pa.destinationSFTPAddress = v)
                .Add("destinationSFTPPort=", "The port of the destination SFTP server, 22 unless given.", v => pa.destinationSFTPPort = int.Parse(v))
                .Add("destinationSFTPUserName=", "The user name on the destination SFTP server.", v => pa.destinationSFTPUserName = v)
                .Add("destinationSFTPUserPW=", "The password of that user.", v => pa.destinationSFTPUserPW = v);

            // Parse returns the arguments no option claimed. Any leftover switches the whole
            // command line to the positional format.
            if (osArgsOptions.Parse(args).Count > 0)
            {
                // Original arguments for compatibility

                // In this scenario there are three variations of arguments:
                // C:\temp\*.* C:\deleteme
                // C:\temp\dalviLio.exe.config -sTrue C:\deleteme1
                // C:\temp\dalviLio.exe C:\deleteme3 -sFalse C:\deleteme\raport.pdf
                if (args.Length < 2 || args.Length > 4)
                {
                    // Set error code accordingly
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_ARGSNUMBEROFARGUMENTS;
                    throw new Exception(@"Command requires two arguments; a source file and a destination directory. The third optinal parameter is ""-s"" indicating to include subdirectories. A filename for the documenting PDF/A can be added as a fourth parameter.");
                }

                // Validate existance of destination directory
                if (Directory.Exists(args[1]) == false)
                {
                    // In the positional format the second argument must be an existing directory.
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONDIRNOTEXISTS;
                    throw new Exception("Destination directory does not appear to exist.");
                }

                // Prepare for a too early check to see if destination already exists.
                // Just in case it shall be compared against the proposed report filename.
                if (File.Exists(args[1] + Path.DirectorySeparatorChar + Path.GetFileName(args[0])))
                {
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_DESTINATIONFILEEXISTS;
                    throw new Exception("Destination file already exists.");
                }

                pa.sSourcePath = args[0];
                pa.sDestinationPath = args[1];

                // Check for third argument
                if (args.Length > 2)
                {
                    // Only the text after the first two characters is compared, e.g. "-sTrue"
                    // gives "True". The comparison is case-sensitive, so Boolean.Parse below
                    // always gets a valid value.
                    if (args[2].Substring(2) != "True" && args[2].Substring(2) != "False")
                    {
                        applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_SUBDIRARGNOTTRUEORFALSE;
                        throw new Exception("Third parameter must be either -sTrue or -sFalse.");
                    }
                    pa.bSubDirs = Boolean.Parse(args[2].Substring(2));
                }

                // Check for fourth argument
                if (args.Length > 3)
                {
                    if (File.Exists(args[3]))
                    {
                        applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_REPORTEXISTS;
                        throw new Exception("A file with the proposed PDF file name already exists.");
                    }
                    argsWritePDF = true;
                    pa.sReportPath = args[3];
                }
            }
            else
            {
                // Present help, error code set belows
                if (args.Length == 0)
                {
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_NOARGS;
                    pa.bShowHelp = true;
                }

                // Sanity check for SHA512
                if (pa.bSHA512 == true)
                {
                    // SHA512 mode hashes one source file only, so subdirectories or a destination
                    // turn it into a help request instead.
                    if (pa.bSubDirs == true || pa.sDestinationPath != "")
                    {
                        pa.bShowHelp = true;
                    }
                }
                if (pa.bShowHelp == true)
                {
                    ShowHelp(osArgsOptions);
                }
                if (pa.bSubDirs == true && pa.bNoSubDirs == true)
                {
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_SUBDIRARGTRUEANDFALSE;
                    throw new Exception("The argument -s can not be both true and false.");
                }

                // Check if the report (PDF) already exists
                if (File.Exists(pa.sReportPath))
                {
                    applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_REPORTEXISTS;
                    throw new Exception("A file with the proposed PDF file name already exists.");
                }

                // Check renaming scenario
                if (!Path.GetFileName(pa.sSourcePath).Contains("*") && Path.GetFileName(pa.sSourcePath) != Path.GetFileName(pa.sDestinationPath) && !Directory.Exists(pa.sDestinationPath))
                {
                    // A rename targets one file, so it cannot be combined with subdirectories.
                    if (pa.bSubDirs == true)
                    {
                        applicationExitCode = (byte)APPLICATION_EXIT_CODES.APPERROR_SUBDIRARGNOTNOTALLOWEDWHENRENAME;
                        throw new Exception("Cannot copy subdirs when renaming file.");
                    }
                    pa.renameSituation = true;
                }
            }

            // Recorded for both argument formats, just before returning.
            resultSummaryList.Add(new ResultListEntry($"Command line: DalviLio {string.Join(" ", args)}", Constants.FONTSIZE_STANDARD));
        }
        /// <summary>
        /// Takes an options (a command line argument) argument and replaces the standard error message text for the application.
        /// </summary>
        /// <param name="os">The argument of the type OptionSet which also should include descriptions for each argument.</param>
        static void ShowHelp(OptionSet os)
        {
            Console.WriteLine("Usage: DalviLio [Options]");
            Console.WriteLine("Secure copy of individual files with report generation in PDF/A");
            Console.WriteLine();
            Console.WriteLine("Alternative use: Command requires two to four arguments; a source file and a destination directory." +
                @"The third optinal parameter is ""-s"" indicating to include subdirectories. A filename for the documenting PDF/A can be added as a fourth parameter.");
            Console.WriteLine();
            Console.WriteLine("Options:");
            os.WriteOptionDescriptions(Console.Out);
        }

        /// <summary>
        /// One report line holds the text and the font size the PDF uses for it. The run uses 10
        /// for text and 6 for hashes.
        /// </summary>
        public struct ResultListEntry
        {
            public string text;
            public float fontSize;
            public ResultListEntry (string Text, float FontSize)
            {
                text = Text;
                fontSize = FontSize;
            }
        }
    }
}
