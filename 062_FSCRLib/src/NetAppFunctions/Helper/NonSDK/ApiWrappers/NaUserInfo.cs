/*
 * Holds a user's name, full name and allowed capability names. The capability collection has no
 * setter here, and NaUserAdmin.CheckUserCapabilities reads it to match required capabilities.
 */
using System.Collections.Generic;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaUserInfo
    {
        private ICollection<string> allowedCapabilities;
        private string name;
        private string fullName;

        public ICollection<string> AllowedCapabilities
        {
            get { return allowedCapabilities; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string FullName
        {
            get { return this.fullName; }
            set { this.fullName = value; }
        }
    }
}
