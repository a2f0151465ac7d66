using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;

/// <summary>
/// Creates LDAP connections for servers and domains.
/// </summary>
internal sealed class LdapConnectionCache : IDisposable
{
    private bool disposed;

    /// <summary>
    /// Keyed by the DC name exactly as passed in; an entry is added only after a successful bind,
    /// so a failed server is retried on every call.
    /// </summary>
    private readonly Dictionary<string, LdapSession> _connectionCache
        = new Dictionary<string, LdapSession>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapConnectionCache"/> class.
    /// </summary>
    public LdapConnectionCache()
    {
    }

    /// <summary>
    /// Get domain name for LDAP connection of specified server.
    /// </summary>
    /// <param name="dcName">Name of the DC.</param>
    /// <returns>Domain name.</returns>
    public string GetDomainName(string dcName)
    {
        LdapSession connectionEntry;
        this.EnsureEntryIsCreated(dcName, out connectionEntry);

        // Empty when the bind failed, so callers cannot tell a failed server from one whose domain
        // name resolved to empty.
        return connectionEntry != null ? connectionEntry.GetDomainName() : string.Empty;
    }

    /// <summary>
    /// Ensures that a connection to the specified server is established.
    /// </summary>
    /// <param name="dcName">Name of the DC.</param>
    public void Connect(string dcName)
    {
        LdapSession connectionEntry;
        this.EnsureEntryIsCreated(dcName, out connectionEntry);
    }

    /// <summary>
    /// Resolves the domain name for the specified server and stores it in its connection entry.
    /// </summary>
    /// <param name="dcName">Name of the DC.</param>
    public void SetDomainName(string dcName)
    {
        LdapSession connectionEntry;
        this.EnsureEntryIsCreated(dcName, out connectionEntry);

        if (connectionEntry != null)
        {
            // Overwrites the name resolved at bind time, which came from the session's domain
            // name, with one resolved from the DC name itself.
            connectionEntry.SetDomainName(DomainControllerResolver.ResolveDomainController(dcName, true));
        }
    }

    /// <summary>
    /// Checks, if DC name is contained in collection - if not, new connection is established.
    /// </summary>
    /// <param name="dcName">Name of the DC.</param>
    /// <param name="connectionEntry">The connection entry.</param>
    private void EnsureEntryIsCreated(string dcName, out LdapSession connectionEntry)
    {
        // On a cache hit the stored session is returned with no check that its connection is still
        // usable; AutoReconnect is relied on instead.
        if (!this._connectionCache.TryGetValue(dcName, out connectionEntry))
        {
            LdapConnection ldapConnection = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(dcName);
            connectionEntry = new LdapSession(ldapConnection);

            try
            {
                  // Bind runs before the entry is cached, so a server that rejects the bind never
                  // enters the cache and is never disposed twice.
                  connectionEntry.BindConnection();
                  this._connectionCache.Add(dcName, connectionEntry);
            }
            catch (LdapException ex)
            {
                // Only LdapException is caught here; any other failure from Bind or the domain
                // lookup propagates and leaves the new session undisposed.
                string message = string.Format(StringLookup.fi(2068687287), ex.ToString());
                Trace.TraceInformation(message);

                // Close connection to this stranger domain
                connectionEntry.Dispose();
                // Null tells every caller that this server has no usable connection.
                connectionEntry = null;
            }
        }
    }

    /// <summary>
    /// Disposes connections; clears collection.
    /// </summary>
    public void Dispose()
    {
        this.ReleaseResources(true);
        // There is no finalizer, so this call has no effect beyond the usual dispose pattern.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cleans up the object.
    /// </summary>
    /// <param name="disposing">
    /// <c>True</c>, if called from Dispose routine.
    /// <c>False</c>, if called from destructor.
    /// </param>
    protected void ReleaseResources(bool disposing)
    {
        // Guarded so repeated Dispose calls close each connection only once.
        if (!this.disposed)
        {
            if (disposing)
            {
                foreach (LdapSession ldapConnectionEntry in this._connectionCache.Values)
                {
                      ldapConnectionEntry.Dispose();
                }

                // Cleared after every session is disposed so the cache holds no disposed sessions.
                this._connectionCache.Clear();
            }

            this.disposed = true;
        }
    }

    /// <summary>
    /// Holds an LDAP connection and the domain name resolved for it.
    /// </summary>
    private sealed class LdapSession : IDisposable
    {
        private bool disposed;

        private readonly LdapConnection connection;

        private string domainName;

        public LdapSession(LdapConnection connection)
        {
            this.connection = connection;
            // Set before any bind, so later operations on a dropped session can reconnect without
            // the cache rebuilding it.
            this.connection.SessionOptions.AutoReconnect = true;
        }

        public string GetDomainName()
        {
            return this.domainName;
        }

        public void SetDomainName(string value)
        {
            this.domainName = value;
        }

        public void BindConnection()
        {
            this.connection.Bind();
            // Reads the domain name from the session options after the bind has completed.
            this.domainName = DomainControllerResolver.ResolveDomainController(this.connection.SessionOptions.DomainName, false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.connection.Dispose();
                    // Reset to empty rather than null, so a disposed session still reports a
                    // string.
                    this.domainName = string.Empty;
                }

                this.disposed = true;
            }
        }
    }
}
