namespace dalviLio
{
    /// <summary>
    /// A class to handle arguments for the program.
    /// </summary>
    public class ProgramArgs
    {
        /// <summary>
        /// Strings start as empty rather than null because callers compare them with "" and call
        /// ToLower and Path methods on them without null checks.
        /// </summary>
        public bool bShowHelp;
        public bool bSubDirs;
        public bool bNoSubDirs;
        public bool bSHA512;
        public bool XML;
        public string sSourcePath = "";
        public string sDestinationPath = "";
        public string sReportPath = "";
        public string sign = "";         // Used to indicate a filename with certificate for signing.
        public string signPW = "";       // Used with with sign to programatically sign the PDF.
        public string tag = "";          // A tag used to group data and to decorate the signed document.
        public bool usesSourceSFTP;
        public string sourceSFTPAddress = "";
        /// <summary>
        /// 22 is the standard SSH port, used unless another port is assigned.
        /// </summary>
        public int    sourceSFTPPort = 22;
        public string sourceSFTPUserName = "";
        public string sourceSFTPUserPW = "";
        public string sourceSFTPCredentialFile = "";
        public bool usesDestinationSFTP;
        public string destinationSFTPAddress = "";
        public int    destinationSFTPPort = 22;
        public string destinationSFTPUserName = "";
        public string destinationSFTPUserPW = "";
        public string destinationSFTPCredentialFile = "";
        public bool usesReportSFTP;
        public bool renameSituation;
        public string reportSFTPAddress = "";
        public int    reportSFTPPort = 22;
        public string reportSFTPUserName = "";
        public string reportSFTPUserPW = "";
        public string reportSFTPCredentialFile = "";
    }
}
