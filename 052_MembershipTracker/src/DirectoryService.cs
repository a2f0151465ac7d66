/*
 * Wraps one Active Directory entry for lazy binding, property reads and searches. The
 * DirectoryEntry is built on first use from the LDAP path and optional credentials, or handed in
 * ready-made, and every search, property read, refresh and Close goes through that single cached
 * entry. Property access is cached in a property bag over the entry's Properties. Disposing the
 * object disposes the entry and clears it, so a later call would bind again.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using MembershipTracker.AD;

internal class DirectoryService : MembershipTracker.Common.DisposableObject, IDirectoryConnection, System.IDisposable, INamedObject {
    protected readonly ADCredentials credentials;
    protected readonly string LdapPath;
    private IADProperties properties;
    private DirectoryEntry entry;
    protected DirectoryService() {
    }
    public DirectoryService(string ldapPath) {
        LdapPath = ldapPath;
    }
    public DirectoryService(string ldapPath, ADCredentials credentials) : this(ldapPath) {
        this.credentials = credentials;
    }
    internal DirectoryService(DirectoryEntry entry) {
        this.entry = entry;
    }
    /// <summary>
    /// The bag is built once over the entry's property collection and reused on later calls.
    /// </summary>
    public IADProperties GetProperties() {
        if (properties == null) {
            properties = new ADPropertyBag2(GetEntry().Properties);
        }
        return properties;
    }
    /// <summary>
    /// Creates the entry on first call; later calls return the same instance until disposal clears
    /// it.
    /// </summary>
    private DirectoryEntry GetEntry() {
        if (entry == null) {
            entry = CreateEntry();
        }
        return entry;
    }
    /// <summary>
    /// Without credentials the entry binds with the directory defaults; otherwise the stored user
    /// name, password and authentication type are passed on.
    /// </summary>
    protected virtual DirectoryEntry CreateEntry() {
        if (credentials == null) {
            return new DirectoryEntry(LdapPath);
        }
        return new DirectoryEntry(LdapPath, credentials.UserName, credentials.Password, credentials.AuthType);
    }
    /// <summary>
    /// Clears the field after disposing so GetEntry can build a new entry, then lets the base class
    /// run its own cleanup.
    /// </summary>
    protected override void ReleaseManagedResources() {
        if (entry != null) {
            entry.Dispose();
            entry = null;
        }
        base.ReleaseManagedResources();
    }
    public IEnumerable<ISearchResult> Search(string filter, string[] propertiesToLoad, SearchScope scope) {
        using (PagedDirectorySearcher searcher = new PagedDirectorySearcher(GetEntry(), filter, propertiesToLoad, scope)) {
            return ToEntries(searcher);
        }
    }
    /// <summary>
    /// Iterator method: nothing here runs until the caller enumerates, and each raw result is
    /// wrapped as it is reached.
    /// </summary>
    private static IEnumerable<ISearchResult> ToEntries(IEnumerable<SearchResult> results) {
        foreach (SearchResult result in results) {
            yield return new SearchResultEntry(result);
        }
    }
    public IEnumerable<ISearchResult> SearchEntries(string filter, string[] propertiesToLoad) {
        using (PagedDirectorySearcher searcher = new PagedDirectorySearcher(GetEntry(), filter, propertiesToLoad)) {
            return ToEntries(searcher);
        }
    }
    /// <summary>
    /// FindOne returns the first match only, and the result is wrapped whether or not a match was
    /// found.
    /// </summary>
    public ISearchResult FindObject(string filter, string[] propertiesToLoad, SearchScope scope) {
        using (DirectorySearcher searcher = new DirectorySearcher(GetEntry(), filter, propertiesToLoad, scope)) {
            return new SearchResultEntry(searcher.FindOne());
        }
    }
    public ISearchResult FindObject(string filter, string[] propertiesToLoad) {
        using (DirectorySearcher searcher = new DirectorySearcher(GetEntry(), filter, propertiesToLoad)) {
            return new SearchResultEntry(searcher.FindOne());
        }
    }
    /// <summary>
    /// Loads just the named attributes into the entry's cache, binding first if needed.
    /// </summary>
    public void SetPropertiesToLoad(string[] propertyNames) {
        GetEntry().RefreshCache(propertyNames);
    }
    /// <summary>
    /// Prefers the path given at construction; an instance built from an existing entry has no
    /// path, so the entry's own path is used, and an empty string when neither exists.
    /// </summary>
    public virtual string GetName() {
        if (LdapPath != null) {
            return LdapPath;
        }
        if (entry != null) {
            return entry.Path;
        }
        return string.Empty;
    }
    /// <summary>
    /// Calls GetEntry, so an entry is created here if none was bound yet, then reloads its whole
    /// property cache.
    /// </summary>
    public void Close() {
        GetEntry().RefreshCache();
    }
}
