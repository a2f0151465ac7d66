/*
 * Refreshes users' directory group memberships and saves them. MembershipRefresher removes
 * duplicate users, filters them and groups them by domain. For each domain it maps users to raw
 * group identities through the directory connections, then imports those groups; failures are
 * collected in a MembershipMerger instead of being thrown. SyncRunner applies a converter built
 * for each connection to a mapping until no keys are left unmapped. MembershipService stores the
 * refresher's result in one committed store session, and MembershipHistoryTracker wraps it around
 * a SQLite store that it owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.AD;
using MembershipTracker.Common;
using MembershipTracker.Data.Exceptions;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Builds a MembershipMerger for a set of users, using the domain list from ForestLocator for the
/// given DomainContext and the supplied directory connections for every lookup.
/// </summary>
internal sealed class MembershipRefresher : IMembershipSource
{
    private readonly IUserFilter _userFilter;
    private readonly DomainContext _domainContext;
    private readonly IEnumerable<IDirectoryConnection> _connections;

    public MembershipRefresher(DomainContext domainContext, IEnumerable<IDirectoryConnection> connections)
    {
        // The user filter is fixed here and cannot be passed in, so every refresher applies the
        // same exclusion rule.
        _userFilter = new ExcludedDomainFilter();
        _domainContext = domainContext;
        _connections = connections;
    }

    private static void LogUsers(IEnumerable<IUser> users)
    {
        string[] labels = users
            .Select(user => string.Format(StringResolver.GetString(1705629604), user.DomainName, user.UserName))
            .ToArray();
        TraceLogger.TraceInformation(StringResolver.GetString(1705629594),
            new object[] { string.Join(StringResolver.GetString(1705627671), labels) });
    }

    public MembershipMerger BuildUserResults(IEnumerable<IUser> users)
    {
        MembershipMerger result = new MembershipMerger();
        // The LINQ queries are deferred, so Distinct and the filter run again each time a query is
        // enumerated: once by LogUsers and once by the grouping loop.
        IEnumerable<IUser> distinctUsers = users.Distinct(new UserEqualityComparer());
        IEnumerable<IUser> includedUsers = FilterUsers(distinctUsers);
        // Logs every distinct user, including users the filter later drops, so the trace can list
        // users whose memberships are never resolved.
        LogUsers(distinctUsers);
        IEnumerable<IGrouping<string, IUser>> usersByDomain =
            includedUsers.GroupBy(user => user.DomainName, StringComparer.InvariantCultureIgnoreCase);
        try
        {
            IEnumerable<IDirectorySource> domains = Singleton<ForestLocator>.GetInstance().GetDomainEntries(_domainContext);
            // The current domain is matched by name against the context's domain and is null when
            // no entry matches; its path is used for the group factory in
            // ResolveDomainMemberships.
            IDirectorySource currentDomain = domains.FirstOrDefault(IsCurrentDomain);
            CaseInsensitiveMap domainMap = new CaseInsensitiveMap(domains);
            foreach (IGrouping<string, IUser> domainUsers in usersByDomain)
            {
                // A group key, which is a user's DomainName, is compared with each entry's domain
                // path rather than its name. Groups with no matching entry are only traced and
                // produce no error.
                IDirectorySource domain = domains.FirstOrDefault(
                    source => source.GetDomainPath().Equals(domainUsers.Key, StringComparison.OrdinalIgnoreCase));
                if (domain != null)
                {
                    IEnumerable<IUserMembership> memberships =
                        ResolveDomainMemberships(currentDomain, domain, domainMap, result, domainUsers);
                    result.MergeMemberships(memberships);
                }
                else
                {
                    TraceLogger.TraceInformation(StringResolver.GetString(1705629288), new object[] { domainUsers.Key });
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception, from the domain lookup or from resolving one group, ends the loop.
            // Memberships merged for earlier groups stay in the result, and the exception is
            // recorded under the Domain category instead of being thrown.
            result.ReportError(RefreshInfoGroup.Domain, exception);
        }
        return result;
    }

    private IEnumerable<IUserMembership> ResolveDomainMemberships(IDirectorySource currentDomain, IDirectorySource domain,
        CaseInsensitiveMap domainMap, IRefreshErrorSink errors, IEnumerable<IUser> users)
    {
        TraceLogger.TraceInformation(StringResolver.GetString(1705629430), new object[] { currentDomain.GetName() });
        // The user resolver and its DirectoryUserFactory both work against this domain's path and
        // the shared domain map.
        IUserGroupMapper userMapper = new BatchMembershipResolver(_connections, domain.GetDomainPath(), errors,
            new DirectoryUserFactory(domainMap, domain.GetDomainPath()));
        IMappingResult<IUser, UserMembership> mapping = userMapper.MapUsersToGroups(users);
        // Left values are users the resolver could not map. They are reported together as one
        // SomeUsersNotFound error per domain group, with each user written as the domain name, a
        // separator and the user name.
        if (mapping.GetLeftValues().Any())
        {
            string[] keys = mapping.GetKeys().ToArray();
            string[] missingUsers = mapping.GetLeftValues()
                .Select(user => user.DomainName + StringResolver.GetString(1705629586) + user.UserName)
                .ToArray();
            errors.ReportError(RefreshInfoGroup.SomeUsersNotFound, new UsersNotFoundException(keys, missingUsers));
        }
        if (!mapping.GetRightValues().Any())
        {
            // When no user was mapped, the group import is skipped entirely.
            return new IUserMembership[0];
        }
        // Group identities are deduplicated across all memberships, so a group shared by many
        // users is imported only once.
        SecurityIdentity[] groupIdentities = mapping.GetRightValues()
            .SelectMany(membership => membership.GetRawGroups())
            .Distinct()
            .ToArray();
        if (ArrayHelpers.HasElements(groupIdentities))
        {
            IGroupMembershipMapper groupMapper = new ForestGroupImporter(_connections, errors,
                new GroupMembershipFactory(domainMap, currentDomain.GetDomainPath()));
            ITryGroupLookup groupLookup = groupMapper.MapGroupMemberships(groupIdentities);
            ReportMissingGroups(mapping.GetRightValues(), groupLookup, errors);
        }
        // The memberships are returned even when some of their groups were reported missing.
        return mapping.GetRightValues().Cast<IUserMembership>().ToList();
    }

    /// <summary>
    /// ResolveGroups fills missingGroups for each membership, and one error is reported per
    /// membership. A group missing for three users therefore yields three SomeGroupsNotFound
    /// errors, and each error carries all keys of the lookup.
    /// </summary>
    private static void ReportMissingGroups(IEnumerable<UserMembership> memberships, ITryGroupLookup groupLookup, IRefreshErrorSink errors)
    {
        foreach (UserMembership membership in memberships)
        {
            ICollection<SecurityIdentity> missingGroups;
            membership.ResolveGroups(groupLookup, out missingGroups);
            if (missingGroups.Count > 0)
            {
                string[] keys = groupLookup.GetKeys().ToArray();
                string[] missingSids = missingGroups.Select(identity => identity.ToSidString()).ToArray();
                errors.ReportError(RefreshInfoGroup.SomeGroupsNotFound, new GroupNotFoundException(keys, missingSids));
            }
        }
    }

    private IEnumerable<IUser> FilterUsers(IEnumerable<IUser> users)
    {
        return users.Where(IsIncluded);
    }

    private bool IsCurrentDomain(IDirectorySource source)
    {
        // Compares names with ordinal rules while ignoring case.
        return source.GetName().Equals(_domainContext.GetDomain(), StringComparison.OrdinalIgnoreCase);
    }

    private bool IsIncluded(IUser user)
    {
        return _userFilter.Matches(user);
    }
}

/// <summary>
/// Runs a mapping across connections in order. Each connection gets a converter from the factory,
/// and that converter is applied to the keys still unmapped.
/// </summary>
internal sealed class SyncRunner<TKey, TValue>
{
    private readonly IEnumerable<IDirectoryConnection> _connections;
    private readonly IMappingResult<TKey, TValue> _mapping;
    private readonly IRefreshErrorSink _errors;
    private readonly Func<IDirectoryConnection, IConverter<TKey, TValue>> _converterFactory;

    public SyncRunner(IEnumerable<IDirectoryConnection> connections, IRefreshErrorSink errors,
        IMappingResult<TKey, TValue> mapping, Func<IDirectoryConnection, IConverter<TKey, TValue>> converterFactory)
    {
        _converterFactory = converterFactory;
        _errors = errors;
        _mapping = mapping;
        _connections = connections;
    }

    public void Run()
    {
        // With nothing unmapped there is nothing to do, so no converter is built and no connection
        // is used.
        if (!_mapping.GetLeftValues().Any())
        {
            return;
        }
        RunOnConnections(_connections);
    }

    private void RunOnConnections(IEnumerable<IDirectoryConnection> connections)
    {
        foreach (IDirectoryConnection connection in connections)
        {
            // Checked before every connection, so once all keys are mapped the remaining
            // connections are not contacted.
            if (!_mapping.GetLeftValues().Any())
            {
                return;
            }
            RunOnConnection(connection);
        }
    }

    private void RunOnConnection(IDirectoryConnection connection)
    {
        // A failing connection is reported as a global catalog error and the loop goes on with the
        // next connection; keys that stay unmapped can still be mapped by a later one.
        ExceptionExtensions.Try(
            () =>
            {
                IConverter<TKey, TValue> converter = _converterFactory(connection);
                _mapping.Apply(converter);
                // Traces the connection name and how many keys are still unmapped after it.
                TraceLogger.TraceInformation(StringResolver.GetString(1705630955),
                    new object[] { connection.GetName(), _mapping.GetLeftValues().Count() });
            },
            exception => _errors.ReportError(RefreshInfoGroup.GlobalCatalog,
                new ADConnectionExceptionException(connection.GetName(), exception)));
    }
}

/// <summary>
/// Mutable pair of strings; the setters store any value, null included, without checks.
/// </summary>
internal sealed class NamePair
{
    private string _key;
    private string _value;

    public NamePair(string key, string value)
    {
        SetKey(key);
        SetValue(value);
    }

    public string GetKey()
    {
        return _key;
    }

    public void SetKey(string key)
    {
        _key = key;
    }

    public string GetValue()
    {
        return _value;
    }

    public void SetValue(string value)
    {
        _value = value;
    }
}

/// <summary>
/// Turns a directory search result into a group membership. The domain is either taken from the
/// factory itself or looked up through the path prefix in the domain map.
/// </summary>
internal sealed class GroupMembershipFactory : IGroupMembershipFactory
{
    private readonly string _domainName;
    private readonly CaseInsensitiveMap _domainMap;

    public GroupMembershipFactory(CaseInsensitiveMap domainMap, string domainName)
    {
        // The factory's own domain, assigned to groups that match IsBuiltinLocalGroup.
        _domainName = domainName;
        _domainMap = domainMap;
    }

    public IGroupMembership CreateGroupMembership(ISearchResult result)
    {
        string domainName;
        string groupName = result.GetProperties().GetPropertyFirstValue<string>(StringResolver.GetString(1705630390));
        if (string.IsNullOrEmpty(groupName))
        {
            // Results without a group name, without a path, or with an unknown path prefix give
            // null, so callers must handle null.
            return null;
        }
        domainName = string.Empty;
        // The property is read as int and reinterpreted as unsigned; for example -2147483643
        // becomes 0x80000005.
        uint groupType = (uint)result.GetProperties().GetPropertyFirstValue<int>(StringResolver.GetString(1705630381));
        SecurityIdentity identity = new SecurityIdentity(result.GetProperties().GetPropertyFirstValue<byte[]>(StringResolver.GetString(1705630541)));
        string path = result.GetProperties().GetPropertyFirstValue<string>(StringResolver.GetString(1705630365));
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        if (IsBuiltinLocalGroup(groupType))
        {
            domainName = _domainName;
        }
        else
        {
            // The path must contain the separator, because IndexOf would return -1 and Substring
            // would throw. The text before the first occurrence is looked up in the domain map.
            domainName = _domainMap.Get(path.Substring(0, path.IndexOf(StringResolver.GetString(1705631126), StringComparison.Ordinal)));
            if (string.IsNullOrEmpty(domainName))
            {
                TraceLogger.TraceWarning(StringResolver.GetString(1705631134), new object[] { path, groupName });
                return null;
            }
        }
        // Each call creates a new Guid, so two results for the same group give memberships with
        // different ids.
        return new MembershipTracker.Data.GroupMembership(Guid.NewGuid(), new MembershipTracker.Data.Group(groupName, identity.ToSidString(), domainName));
    }

    private static bool IsBuiltinLocalGroup(uint groupType)
    {
        // True only for one exact value of the unsigned group type; any other combination of bits
        // returns false.
        return groupType == 0x80000005u;
    }

    /// <summary>
    /// Splits an account name into domain and name. It returns false with both outputs null when
    /// the account name is empty.
    /// </summary>
    private bool TryParseAccountName(ISearchResult result, out string name, out string domainName)
    {
        string accountName = result.GetProperties().GetPropertyFirstValue<string>(StringResolver.GetString(1705630799));
        uint groupType = (uint)result.GetProperties().GetPropertyFirstValue<int>(StringResolver.GetString(1705630381));
        if (string.IsNullOrEmpty(accountName))
        {
            name = null;
            domainName = null;
            return false;
        }
        // "A\B" gives domain "A" and name "B"; "B" gives an empty domain; for "A\B\C" the third
        // part is dropped.
        string[] parts = accountName.Split(new char[] { '\\' });
        if (parts.Length == 1)
        {
            domainName = string.Empty;
            name = parts[0];
        }
        else
        {
            domainName = parts[0];
            name = parts[1];
        }
        if (IsBuiltinLocalGroup(groupType))
        {
            // For groups that match IsBuiltinLocalGroup, the factory's domain replaces any domain
            // parsed from the account name.
            domainName = _domainName;
        }
        return true;
    }
}

/// <summary>
/// Wraps a membership source and a store: refreshes write the source's results to the store, and
/// queries read the store directly.
/// </summary>
internal sealed class MembershipService
{
    private readonly IMembershipStore _store;
    private readonly IMembershipSource _source;

    public MembershipService(IMembershipSource source, IMembershipStore store)
    {
        _source = source;
        _store = store;
    }

    public IRefreshResult RefreshAll(IEnumerable<IUser> users)
    {
        // Source failures do not throw here; they are carried in the merger, which is returned as
        // the refresh result after storing.
        MembershipMerger result = _source.BuildUserResults(users);
        using (IMembershipSession session = _store.OpenSession())
        {
            session.Store(result.GetMemberships());
            // Memberships are only persisted if Commit is reached; if Store throws, the
            // session is disposed without committing.
            session.Commit();
        }
        return result;
    }

    public void ClearHistory()
    {
        _store.ClearAll();
    }

    public void UploadToSsrs(MembershipTracker.Data.SQLDBConnectionSettings settings)
    {
        // The importer is disposed after Refresh even if Refresh throws.
        using (SqlTableImporter importer = new SqlTableImporter(_store, settings))
        {
            importer.Refresh();
        }
    }

    public IUserMembership GetMembership(IUser user)
    {
        return _store.GetMembership(user);
    }

    public IUserMembership GetMembership(Guid id)
    {
        return _store.GetMembership(id);
    }

    public bool IsMemberOf(IUser user, IGroup group)
    {
        return _store.IsInGroup(user, group);
    }
}

/// <summary>
/// Owns a SQLite store at the given path and forwards every operation to a MembershipService built
/// on that store.
/// </summary>
internal sealed class MembershipHistoryTracker : DisposableObject, IMembershipHistoryTracker, IDisposable
{
    private readonly string _databasePath;
    private readonly MembershipService _service;
    private SqliteMembershipStore _store;

    internal MembershipHistoryTracker(string databasePath, IMembershipSource source)
    {
        _databasePath = databasePath;
        // GetStore runs during construction, so the store is created immediately and the service
        // keeps that same instance.
        _service = new MembershipService(source, GetStore());
    }

    private SqliteMembershipStore GetStore()
    {
        // Creates the store on first call and returns the cached instance afterwards.
        return _store ?? (_store = new SqliteMembershipStore(_databasePath));
    }

    protected override void ReleaseManagedResources()
    {
        // Disposing the tracker disposes the store that the service uses, so the tracker should
        // not be used after disposal.
        if (_store != null)
        {
            _store.Dispose();
            _store = null;
        }
        base.ReleaseManagedResources();
    }

    public IUserMembership GetMembership(IUser user)
    {
        return _service.GetMembership(user);
    }

    public IRefreshResult RefreshMembership(IEnumerable<IUser> users)
    {
        return _service.RefreshAll(users);
    }

    public void ClearMembershipHistory()
    {
        _service.ClearHistory();
    }

    public void UploadToSSRSDB(MembershipTracker.Data.SQLDBConnectionSettings settings)
    {
        _service.UploadToSsrs(settings);
    }

    public bool IsMemberOf(IUser user, IGroup group)
    {
        return _service.IsMemberOf(user, group);
    }

    public IUserMembership GetMembership(Guid id)
    {
        return _service.GetMembership(id);
    }
}

/// <summary>
/// Exposes a global catalog server as a directory connection whose connection string is built from
/// the catalog's name.
/// </summary>
internal sealed class GlobalCatalogConnection : DirectoryService, IGlobalCatalogConnection, IDirectoryConnection, IDisposable, INamedObject
{
    private System.DirectoryServices.ActiveDirectory.GlobalCatalog _globalCatalog;

    internal GlobalCatalogConnection(System.DirectoryServices.ActiveDirectory.GlobalCatalog globalCatalog)
        : base(ADConnectionStringHelper.MakeGcConnectionString(globalCatalog.Name))
    {
        _globalCatalog = globalCatalog;
    }

    internal GlobalCatalogConnection(System.DirectoryServices.ActiveDirectory.GlobalCatalog globalCatalog, ADCredentials credentials)
        : base(ADConnectionStringHelper.MakeGcConnectionString(globalCatalog.Name), credentials)
    {
        _globalCatalog = globalCatalog;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override string GetName() => _globalCatalog.Name;

    [System.Runtime.CompilerServices.SpecialName]
    public string GetHostName() => _globalCatalog.Domain.Name;

    protected override void ReleaseUnManagedResources()
    {
        // The catalog object is disposed once and the field nulled, so a second release skips it.
        if (_globalCatalog != null)
        {
            _globalCatalog.Dispose();
            _globalCatalog = null;
        }
        base.ReleaseUnManagedResources();
    }
}
