using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    /// <summary>
    /// The connection factories a process reaches the directory with, set once for the account
    /// it runs its task under.
    /// </summary>
    public sealed class AdConnectionFactoryCreator
    {
        private static readonly AdConnectionFactoryCreator instance = new AdConnectionFactoryCreator();

        private AdConnectionFactoryCreator()
        {
            DirectoryServiceConnectionFactory = new DirectoryServiceConnectionFactory(null, null);
            DirectoryServiceProtocolConnectionFactory = new DirectoryServiceProtocolConnectionFactory(null, null);
        }

        public static AdConnectionFactoryCreator Instance
        {
            get { return instance; }
        }

        public DirectoryServiceConnectionFactory DirectoryServiceConnectionFactory { get; private set; }

        public DirectoryServiceProtocolConnectionFactory DirectoryServiceProtocolConnectionFactory { get; private set; }

        /// <summary>Connects as the user given; no user name connects as the process's own account.</summary>
        public void Initialize(string userName, SecureString password)
        {
            DirectoryServiceConnectionFactory = new DirectoryServiceConnectionFactory(userName, password);
            DirectoryServiceProtocolConnectionFactory = new DirectoryServiceProtocolConnectionFactory(userName, password);
        }

        /// <summary>Factories that refuse every connection, for runs that must not reach the directory.</summary>
        public void InitializeDummy()
        {
            DirectoryServiceConnectionFactory = new DirectoryServiceConnectionFactory(null, null, false);
            DirectoryServiceProtocolConnectionFactory = new DirectoryServiceProtocolConnectionFactory(null, null, false);
        }
    }

    /// <summary>Directory entries and searchers (System.DirectoryServices) under the factory's account.</summary>
    public sealed class DirectoryServiceConnectionFactory
    {
        private readonly string userName;
        private readonly SecureString password;
        private readonly bool enabled;

        public DirectoryServiceConnectionFactory(string userName, SecureString password, bool enabled = true)
        {
            this.userName = userName;
            this.password = password;
            this.enabled = enabled;
        }

        public DirectoryEntry GetDirectoryEntry(string path)
        {
            if (!enabled)
            {
                throw new InvalidOperationException("No directory connections in this run");
            }
            return string.IsNullOrEmpty(userName)
                ? new DirectoryEntry(path)
                : new DirectoryEntry(path, userName, new NetworkCredential(string.Empty, password).Password, AuthenticationTypes.Secure);
        }

        public DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot)
        {
            return new DirectorySearcher(searchRoot);
        }

        public DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            return new DirectorySearcher(searchRoot, filter);
        }

        public DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, System.DirectoryServices.SearchScope scope)
        {
            return new DirectorySearcher(searchRoot, filter, propertiesToLoad, scope);
        }
    }

    /// <summary>LDAP connections (System.DirectoryServices.Protocols) under the factory's account.</summary>
    public sealed class DirectoryServiceProtocolConnectionFactory
    {
        private readonly string userName;
        private readonly SecureString password;
        private readonly bool enabled;

        public DirectoryServiceProtocolConnectionFactory(string userName, SecureString password, bool enabled = true)
        {
            this.userName = userName;
            this.password = password;
            this.enabled = enabled;
        }

        public LdapConnection GetLdapConnection(string server)
        {
            if (!enabled)
            {
                throw new InvalidOperationException("No directory connections in this run");
            }
            var connection = new LdapConnection(server);
            if (!string.IsNullOrEmpty(userName))
            {
                connection.Credential = new NetworkCredential(userName, password);
            }
            return connection;
        }
    }
}
