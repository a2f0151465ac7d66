/// <summary>
/// Holds the settings for one refresh: the domain name, the credentials used to bind, and a list of
/// group names. All three are fixed at construction and are only read afterwards.
/// </summary>
internal sealed class DomainContext {
    private readonly string domain;
    private readonly System.Collections.Generic.IReadOnlyCollection<string> groupNames;
    private readonly MembershipTracker.AD.ADCredentials credentials;
    /// <summary>
    /// Defaults to null user name and password, which ADCredentials pairs with Secure
    /// authentication.
    /// </summary>
    public DomainContext(string domain) : this(domain, new MembershipTracker.AD.ADCredentials(null, null)) {
    }
    public DomainContext(string domain, MembershipTracker.AD.ADCredentials credentials) : this(domain, credentials, new string[0]) {
    }
    /// <summary>
    /// The group names are copied into a new list, so later changes to the caller's sequence are
    /// not seen here; a null sequence fails in the List constructor.
    /// </summary>
    public DomainContext(string domain, MembershipTracker.AD.ADCredentials credentials, System.Collections.Generic.IEnumerable<string> groupNames) {
        if (credentials == null) {
            throw new System.ArgumentNullException(StringResolver.GetString(1705629888));
        }
        this.domain = domain;
        this.credentials = credentials;
        this.groupNames = new System.Collections.Generic.List<string>(groupNames);
    }
    public string GetDomain() {
        return domain;
    }
    public System.Collections.Generic.IReadOnlyCollection<string> GetGroupNames() {
        return groupNames;
    }
    public MembershipTracker.AD.ADCredentials GetCredentials() {
        return credentials;
    }
}
