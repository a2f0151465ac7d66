using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// The computers of an AD container given by its canonical name (domain.com/Sales), found by
    /// an LDAP search below it.
    /// </summary>
    [Serializable]
    public class ADContainerSource : SharedObjectSource
    {
        private string canonicalName;
        private ComputerType computerType;
        private bool asynchronous;
        private List<string> excludeContainers = new List<string>();
        private List<string> excludeServers = new List<string>();
        private int pageSize = 1000;
        private TimeSpan timeout = TimeSpan.Zero;

        public string CanonicalName
        {
            get { return canonicalName; }
            set { canonicalName = value; }
        }

        public ComputerType ComputerType
        {
            get { return computerType; }
            set { computerType = value; }
        }

        public bool Asynchronous
        {
            get { return asynchronous; }
            set { asynchronous = value; }
        }

        /// <summary>
        /// Canonical names of subcontainers whose computers are left out.
        /// </summary>
        public List<string> ExcludeContainers
        {
            get { return excludeContainers; }
            set { excludeContainers = value; }
        }

        /// <summary>
        /// Names of computers left out.
        /// </summary>
        public List<string> ExcludeServers
        {
            get { return excludeServers; }
            set { excludeServers = value; }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        public TimeSpan Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public override string ToString()
        {
            return canonicalName;
        }

        public override string ToStringEx()
        {
            string ctstr = ComputerTypeHelper.GetString(computerType);
            return string.IsNullOrEmpty(ctstr) ? canonicalName : string.Format("{0} ({1})", canonicalName, ctstr);
        }

        public override string SourceTypeName
        {
            get { return "Active Directory (Container)"; }
        }

        public override object Clone()
        {
            ADContainerSource copy = (ADContainerSource)MemberwiseClone();
            copy.excludeContainers = new List<string>(excludeContainers);
            copy.excludeServers = new List<string>(excludeServers);
            return copy;
        }

        /// <summary>
        /// The DNS names (else the names) of the computers of the chosen kinds below the
        /// container, the excluded subcontainers left out.
        /// </summary>
        public string[] GetComputers()
        {
            List<string> result = new List<string>();
            List<string> excluded = new List<string>();
            foreach (string container in excludeContainers)
                excluded.Add(GetLdapDistinguishedName(container));

            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + GetLdapDistinguishedName(canonicalName)))
            using (DirectorySearcher searcher = new DirectorySearcher(root, GetFilter(computerType), new string[] { "dNSHostName", "name", "distinguishedName" }, SearchScope.Subtree))
            {
                searcher.PageSize = pageSize;
                searcher.Asynchronous = asynchronous;
                if (timeout > TimeSpan.Zero)
                    searcher.ServerTimeLimit = timeout;
                using (SearchResultCollection found = searcher.FindAll())
                {
                    foreach (SearchResult item in found)
                    {
                        string dn = (string)item.Properties["distinguishedName"][0];
                        if (excluded.Exists(x => dn.EndsWith("," + x, StringComparison.OrdinalIgnoreCase)))
                            continue;
                        result.Add(item.Properties["dNSHostName"].Count > 0
                            ? (string)item.Properties["dNSHostName"][0]
                            : (string)item.Properties["name"][0]);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Computers, narrowed to the kinds set: domain controllers carry the server trust flag
        /// (8192), servers run a server system, workstations are the rest.
        /// </summary>
        private static string GetFilter(ComputerType type)
        {
            const string dc = "(userAccountControl:1.2.840.113556.1.4.803:=8192)";
            const string server = "(&(operatingSystem=*Server*)(!" + dc + "))";
            const string workstation = "(&(!(operatingSystem=*Server*))(!" + dc + "))";
            string kinds = string.Empty;
            if (type.IsSet(ComputerType.AD_DC))
                kinds += dc;
            if (type.IsSet(ComputerType.AD_SERVER))
                kinds += server;
            if (type.IsSet(ComputerType.AD_WORKSTATION))
                kinds += workstation;
            return string.IsNullOrEmpty(kinds)
                ? "(objectCategory=computer)"
                : "(&(objectCategory=computer)(|" + kinds + "))";
        }

        /// <summary>
        /// The distinguished name of a container given by its canonical name, looked up on a
        /// domain controller of the current domain.
        /// </summary>
        public static string GetLdapDistinguishedName(string canonicalName)
        {
            using (NameResolver resolver = new NameResolver((string)null))
            {
                return resolver.ToFqdnName(canonicalName);
            }
        }

        /// <summary>
        /// The canonical name of a container given by its distinguished name, converted by its
        /// text alone.
        /// </summary>
        public static string GetDistinguishedName(string distinguishedName)
        {
            using (NameResolver resolver = new NameResolver(IntPtr.Zero))
            {
                return resolver.ToCanonicalName(distinguishedName);
            }
        }
    }
}
