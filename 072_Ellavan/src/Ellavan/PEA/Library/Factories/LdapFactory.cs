using System.DirectoryServices;

namespace Ellavan.PEA.Library.Factories
{
    /// <summary>
    /// Opens directory entries with Kerberos/NTLM, as the task's account when the task has one.
    /// </summary>
    public static class LdapFactory
    {
        public static DirectoryEntry GetDirectoryEntry(string path)
        {
            return new DirectoryEntry(path) { AuthenticationType = GetAuthenticationTypes(false) };
        }

        public static DirectoryEntry GetDirectoryEntry(CTaskInfo taskInfo)
        {
            return GetDirectoryEntry(taskInfo, "LDAP://" + taskInfo.StrDomainName);
        }

        public static DirectoryEntry GetDirectoryEntry(CTaskInfo taskInfo, string path)
        {
            return Create(taskInfo, path, false);
        }

        /// <summary>
        /// The entry of an OU (or of the domain); useSSL adds an SSL channel.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntryByOrganizationUnit(CTaskInfo taskInfo, string organizationUnitName, bool useSSL)
        {
            return Create(taskInfo, "LDAP://" + organizationUnitName, useSSL);
        }

        private static DirectoryEntry Create(CTaskInfo taskInfo, string path, bool useSSL)
        {
            Credentials credentials = taskInfo?.Credentials;
            if (credentials != null && credentials.UseCreds && !string.IsNullOrEmpty(credentials.Login))
                return new DirectoryEntry(path, credentials.Login, credentials.Password, GetAuthenticationTypes(useSSL));
            return new DirectoryEntry(path) { AuthenticationType = GetAuthenticationTypes(useSSL) };
        }

        private static AuthenticationTypes GetAuthenticationTypes(bool useSSL)
        {
            AuthenticationTypes types = AuthenticationTypes.Secure;
            if (useSSL)
                types |= AuthenticationTypes.SecureSocketsLayer;
            return types;
        }
    }
}
