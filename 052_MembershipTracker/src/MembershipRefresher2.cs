/*
 * Builds user-to-group membership results for a set of users across the forest's domains. Users
 * are de-duplicated, passed through the exclusion filter and grouped by domain name; each group is
 * matched to a directory source, its users are resolved to memberships, and their group SIDs are
 * resolved in one batch against the current domain. Users or groups that cannot be found are
 * recorded on the MembershipMerger as errors rather than stopping the run, which both collects
 * results and receives those errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;

internal sealed class MembershipRefresher2 : IMembershipSource {
    private readonly IUserFilter userFilter;
    private readonly DomainContext domainContext;
    public MembershipRefresher2(DomainContext domainContext) {
        // The filter is fixed here and cannot be supplied by callers.
        userFilter = new ExcludedDomainFilter();
        this.domainContext = domainContext;
    }
    private static void TraceUsers(IEnumerable<IUser> users) {
        string message = StringResolver.GetString(1705629594);
        string separator = StringResolver.GetString(1705627671);
        // Each user is rendered from its domain and user name and the results are joined with the
        // separator into one traced message.
        string userList = string.Join(separator, users.Select(user => string.Format(StringResolver.GetString(1705629604), user.DomainName, user.UserName)).ToArray());
        MembershipTracker.Tracing.TraceLogger.TraceInformation(message, new object[] { userList });
    }
    public MembershipMerger BuildUserResults(IEnumerable<IUser> users) {
        MembershipMerger result = new MembershipMerger();
        // Duplicates are removed before filtering; the sequence is lazy and is enumerated again by
        // the trace and the grouping.
        IEnumerable<IUser> distinctUsers = users.Distinct(new UserEqualityComparer());
        IEnumerable<IUser> includedUsers = FilterUsers(distinctUsers);
        // Traces the distinct users before exclusion, so filtered-out users still appear in the
        // log.
        TraceUsers(distinctUsers);
        // Domain names are grouped case-insensitively, so "CORP" and "corp" become one group.
        IEnumerable<IGrouping<string, IUser>> usersByDomain = includedUsers.GroupBy(user => user.DomainName, StringComparer.InvariantCultureIgnoreCase);
        try {
            IEnumerable<IDirectorySource> domainEntries = Singleton<ForestLocator>.GetInstance().GetDomainEntries(domainContext);
            // The current domain is matched by name against the context's domain, while user
            // domains below are matched by domain path.
            IDirectorySource currentDomain = domainEntries.FirstOrDefault(entry => entry.GetName().Equals(domainContext.GetDomain(), StringComparison.OrdinalIgnoreCase));
            CaseInsensitiveMap domainMap = new CaseInsensitiveMap(domainEntries);
            foreach (IGrouping<string, IUser> domainUsers in usersByDomain) {
                IGrouping<string, IUser> group = domainUsers;
                // Each domain group is matched once against the full list of sources.
                IDirectorySource userDomain = domainEntries.FirstOrDefault(entry => entry.GetDomainPath().Equals(group.Key, StringComparison.OrdinalIgnoreCase));
                if (userDomain != null) {
                    IEnumerable<IUserMembership> memberships = LoadDomainMemberships(currentDomain, userDomain, domainMap, result, group);
                    result.MergeMemberships(memberships);
                } else {
                    // A domain with no matching source is only traced; its users are skipped and
                    // no error is recorded.
                    MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705629288), new object[] { group.Key });
                }
            }
        } catch (Exception exception) {
            // Any failure is recorded under the Domain category, and memberships merged before it
            // are kept in the returned result.
            result.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.Domain, exception);
        }
        return result;
    }
    /// <summary>
    /// Maps users to memberships within their own domain, reports users not found, then resolves
    /// all their group SIDs through the current domain.
    /// </summary>
    private static IEnumerable<IUserMembership> LoadDomainMemberships(IDirectorySource currentDomain, IDirectorySource userDomain, CaseInsensitiveMap domainMap, IRefreshErrorSink errorSink, IEnumerable<IUser> users) {
        MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705629430), new object[] { currentDomain.GetName() });
        IUserGroupMapper userMapper = new DomainUserImporter(currentDomain, userDomain.GetDomainPath(), errorSink, new DirectoryUserFactory(domainMap, userDomain.GetDomainPath()));
        IMappingResult<IUser, UserMembership> mapping = userMapper.MapUsersToGroups(users);
        if (mapping.GetLeftValues().Any()) {
            string[] keys = mapping.GetKeys().ToArray();
            // Each missing user is rendered as domain name, resolved separator and user name; all
            // of them go into one exception together with the mapping keys.
            string[] missingUsers = mapping.GetLeftValues().Select(user => user.DomainName + StringResolver.GetString(1705629586) + user.UserName).ToArray();
            errorSink.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.SomeUsersNotFound, new MembershipTracker.Data.Exceptions.UsersNotFoundException(keys, missingUsers));
        }
        // With no users found there are no groups to resolve, so an empty array is returned.
        if (!mapping.GetRightValues().Any()) {
            return new IUserMembership[0];
        }
        // Groups shared by several users are collected once so the importer sees each SID a single
        // time.
        SecurityIdentity[] groups = mapping.GetRightValues().SelectMany(membership => membership.GetRawGroups()).Distinct().ToArray();
        if (ArrayHelpers.HasElements(groups)) {
            // Group objects are built with the current domain's path, whereas users were built
            // with their own domain's path.
            IGroupMembershipMapper groupMapper = new DomainGroupImporter(currentDomain, errorSink, new GroupMembershipFactory(domainMap, currentDomain.GetDomainPath()));
            ITryGroupLookup groupLookup = groupMapper.MapGroupMemberships(groups);
            ReportMissingGroups(mapping.GetRightValues(), groupLookup, errorSink);
        }
        // Returns every found membership, including those with groups that could not be resolved.
        return mapping.GetRightValues().Cast<IUserMembership>().ToList();
    }
    /// <summary>
    /// Each membership resolves its raw groups against the lookup; one GroupNotFoundException is
    /// reported per membership that has any unresolved group, listed by SID string.
    /// </summary>
    private static void ReportMissingGroups(IEnumerable<UserMembership> memberships, ITryGroupLookup groupLookup, IRefreshErrorSink errorSink) {
        foreach (UserMembership membership in memberships) {
            ICollection<SecurityIdentity> missingGroups;
            membership.ResolveGroups(groupLookup, out missingGroups);
            if (missingGroups.Count > 0) {
                string[] keys = groupLookup.GetKeys().ToArray();
                string[] missingGroupNames = missingGroups.Select(group => group.ToSidString()).ToArray();
                errorSink.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.SomeGroupsNotFound, new MembershipTracker.Data.Exceptions.GroupNotFoundException(keys, missingGroupNames));
            }
        }
    }
    private IEnumerable<IUser> FilterUsers(IEnumerable<IUser> users) {
        return users.Where(IsIncluded);
    }
    private bool IsIncluded(IUser user) {
        return userFilter.Matches(user);
    }
}
