using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// Account names and SIDs as a server resolves them (LookupAccountSid, LookupAccountName on
    /// that server).
    /// </summary>
    internal static class Authorization
    {
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint cchName,
            StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint cbSid,
            StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out int use);

        /// <summary>
        /// The domain and name of the account; null on success, else the failure.
        /// </summary>
        public static Win32Exception LookupAccountBySid(string server, byte[] sid, out string domain, out string name)
        {
            var nameBuilder = new StringBuilder(256);
            var domainBuilder = new StringBuilder(256);
            uint cchName = (uint)nameBuilder.Capacity;
            uint cchDomain = (uint)domainBuilder.Capacity;
            int use;
            bool ok = LookupAccountSid(server, sid, nameBuilder, ref cchName, domainBuilder, ref cchDomain, out use);
            if (!ok && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                nameBuilder.EnsureCapacity((int)cchName);
                domainBuilder.EnsureCapacity((int)cchDomain);
                ok = LookupAccountSid(server, sid, nameBuilder, ref cchName, domainBuilder, ref cchDomain, out use);
            }
            if (!ok)
            {
                domain = null;
                name = null;
                return new Win32Exception(Marshal.GetLastWin32Error());
            }
            domain = domainBuilder.ToString();
            name = nameBuilder.ToString();
            return null;
        }

        /// <summary>
        /// "DOMAIN\name" of the account (the name alone when it has no domain); a failed lookup throws.
        /// </summary>
        public static string LookupAccountBySid(string server, byte[] sid)
        {
            string domain, name;
            Win32Exception ex = LookupAccountBySid(server, sid, out domain, out name);
            if (ex != null)
                throw ex;
            return string.IsNullOrEmpty(domain) ? name : domain + "\\" + name;
        }

        public static string LookupAccountBySid(string server, string sid)
        {
            var identifier = new SecurityIdentifier(sid);
            var bytes = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(bytes, 0);
            return LookupAccountBySid(server, bytes);
        }

        public static SecurityIdentifier LookupSidByAccountName(string server, string accountName)
        {
            var sid = new byte[68];
            uint cbSid = (uint)sid.Length;
            var domainBuilder = new StringBuilder(256);
            uint cchDomain = (uint)domainBuilder.Capacity;
            int use;
            bool ok = LookupAccountName(server, accountName, sid, ref cbSid, domainBuilder, ref cchDomain, out use);
            if (!ok && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                sid = new byte[cbSid];
                domainBuilder.EnsureCapacity((int)cchDomain);
                ok = LookupAccountName(server, accountName, sid, ref cbSid, domainBuilder, ref cchDomain, out use);
            }
            if (!ok)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new SecurityIdentifier(sid, 0);
        }
    }
}
