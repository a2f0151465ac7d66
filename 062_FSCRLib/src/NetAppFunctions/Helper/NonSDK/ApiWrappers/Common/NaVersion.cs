/*
 * Holds the version details that VersionResultMessage parses from a system-get-version reply.
 */
using System;


namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common
{
    public class NaVersion
    {
        private string version;
        private Version versionDigit;
        /// <summary>
        /// BuildTimestamp starts at -1 and IsClustered at false, so a reply without those elements
        /// yields these values instead of null. Version and VersionDigit start as null.
        /// </summary>
        private int? buildTimestamp = -1;
        private bool? isClustered = false;

        public NaVersion()
        {
        }

        public int? BuildTimestamp
        {
            get { return this.buildTimestamp; }
            set { this.buildTimestamp = value; }
        }

        public bool? IsClustered
        {
            get { return this.isClustered; }
            set { this.isClustered = value; }
        }

        public String Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        public Version VersionDigit
        {
            get { return this.versionDigit; }
            set { this.versionDigit = value; }
        }
    }
}
