using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace PrivaLio
{
    /// <summary>
    /// Account names of SIDs, looked up on a domain controller of the given domain.
    /// </summary>
    public static class ResolveSID
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref int nameLength, StringBuilder domainName, ref int domainNameLength, out int use);

        /// <summary>
        /// "DOMAIN\name" (or "name" without showDomain); the SID itself when it cannot be resolved.
        /// </summary>
        public static string SIDToAccountName(string domain, string sid, bool showDomain)
        {
            try
            {
                SecurityIdentifier identifier = new SecurityIdentifier(sid);
                byte[] binary = new byte[identifier.BinaryLength];
                identifier.GetBinaryForm(binary, 0);
                StringBuilder name = new StringBuilder(256);
                StringBuilder domainName = new StringBuilder(256);
                int nameLength = name.Capacity;
                int domainNameLength = domainName.Capacity;
                int use;
                if (!LookupAccountSid(string.IsNullOrEmpty(domain) ? null : domain, binary, name, ref nameLength, domainName, ref domainNameLength, out use))
                    return sid;
                if (showDomain && domainName.Length > 0)
                    return domainName + "\\" + name;
                return name.ToString();
            }
            catch (Exception)
            {
                return sid;
            }
        }
    }
}
