using System;

namespace dalviLio
{
    /// <summary>
    /// Holds a set of useful header values that may be passed around instead of listing a few of them in a method or function.
    /// </summary>
    internal class HeaderInfo
    {
        /// <summary>
        /// No constructor sets these, so each string stays null and SystemDateTime stays
        /// DateTime.MinValue until a caller assigns it.
        /// </summary>
        public string UserDomain;           // The name associated with the current user.
        public string MachineName;          // The NetBIOS name of this machine.
        public DateTime SystemDateTime;     // Gets the current date and time of the system.
        public string SystemVersion;        // The current version of Common Language Runtime.
        public string ReportTemplate;       // The report template of the question
        public string Tag;                  // A Tag used to group data and to decorate the signed document.
    }
}
