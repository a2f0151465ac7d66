// Stand-in for the Windows Installer CustomActionData of a deferred custom action
// (Microsoft.Deployment.WindowsInstaller.CustomActionData): named values the install script passes on.
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class CustomActionData
    {
        private readonly Dictionary<string, string> data = new Dictionary<string, string>();

        /// <summary>
        /// A key the script did not pass throws KeyNotFoundException.
        /// </summary>
        public string this[string key]
        {
            get { return data[key]; }
            set { data[key] = value; }
        }
    }
}
