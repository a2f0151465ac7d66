/*
 * A plain holder of operating system version, type, name and domain; Type starts at 1, the
 * workstation default.
 */
using System;

namespace EventManager
{
    public class OSInfo
    {
        public OSInfo()
        {
        }

        public uint VersionMajor = 0;
        public uint VersionMinor = 0;
        public uint Type = 1;		//	default - workstation
        public string FullName = string.Empty;
        public string Domain = string.Empty;
    }
}
