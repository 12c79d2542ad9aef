// Stand-in for the maker's licence library SOCLicenseClassLibrary, which no registry serves.
// It always refuses: Load returns a licence with no Vars, whatever the file holds, so DalviLio
// runs as its demo version. It has no key and no way to accept a licence.
using System.Collections.Generic;

namespace SOCLicenseClassLibrary
{
    public class License
    {
        public License(string password, string path)
        {
        }

        public Dictionary<string, object> Vars { get; } = new Dictionary<string, object>();

        public string LicenceId { get; }

        public License Load(string path)
        {
            return new License(null, path);
        }
    }
}
