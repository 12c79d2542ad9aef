namespace dalviLio
{
    /// <summary>
    /// Backed by byte, so every code fits the 0 to 255 range of a process exit code.
    /// </summary>
    public enum APPLICATION_EXIT_CODES : byte
    {
        APPERROR_NOERROR = 0,
        
        /// <summary>
        /// Argument errors sit in the 210s, destination errors in the 220s, hash errors at 230 and
        /// report errors at 240.
        /// </summary>
        APPERROR_NOARGS = 210,      //No command lines arguments given.
        APPERROR_SUBDIRARGTRUEANDFALSE = 211,       //Error --subdirs flag is true and false
        APPERROR_ARGSNUMBEROFARGUMENTS = 212,       //Too many arguments given.
        APPERROR_SUBDIRARGNOTTRUEORFALSE = 213,     //Arguments for Subdirs test needs to be either true or false
        APPERROR_SUBDIRARGNOTNOTALLOWEDWHENRENAME = 214,     //Argument for Subdirs test is not allowed to be true when the rename function is selected.
     
        APPERROR_DESTINATIONFILEEXISTS = 220,           // Error when file exists in destination
        APPERROR_DESTINATIONSUBDIREXISTS = 221,        // Error when subdir "quadania" exists in destination

        APPERROR_DESTINATIONDIRNOTEXISTS = 222,        // Error when destination dir doesn't exists
        APPERROR_SHA512NOTSAME = 230,                  // error when sha512 hash not the same.

        APPERROR_REPORTEXISTS = 240, // SOC Copy report error. The report in the SOReportsRoot directory already exist.
       
        APPERROR_GENERALERRORCODE = 255,                  // Generel error when not used indivdual error codes.

    }

}
