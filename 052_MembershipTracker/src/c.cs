/*
 * Fills a mapping result from Active Directory in two passes: first across the forest's global
 * catalogs, then against the domain itself. Refresh and each step stop as soon as
 * result.GetLeftValues() is empty, so later sources are only queried while left values remain.
 * Each source gets its own converter from converterFactory, which result.Apply consumes. Failures
 * are handed to the error sink under a group naming the pass rather than thrown. The file also
 * holds one user's membership record, whose groups are fetched on demand.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Data.Exceptions;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Tracing;

/// <summary>
/// The converter factory receives the connection being queried, so each catalog and the domain each
/// get their own converter.
/// </summary>
internal sealed class DomainRefresher<T0, T1> {
    private readonly IMappingResult<T0, T1> result;
    private readonly IDirectorySource source;
    private readonly IRefreshErrorSink errorSink;
    private readonly Func<IDirectoryConnection, IConverter<T0, T1>> converterFactory;

    public DomainRefresher(IDirectorySource source, IRefreshErrorSink errorSink, IMappingResult<T0, T1> result, Func<IDirectoryConnection, IConverter<T0, T1>> converterFactory) {
        this.converterFactory = converterFactory;
        this.source = source;
        this.errorSink = errorSink;
        this.result = result;
    }

    /// <summary>
    /// The left-value check runs before any query, again after the catalog pass, and before each
    /// catalog inside it. For example, with no left values at the start, no connection is opened at
    /// all.
    /// </summary>
    public void Refresh() {
        MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705631532), source.GetName());
        if (!System.Linq.Enumerable.Any(result.GetLeftValues())) {
            return;
        }

        // The same source serves as the forest, through GetConnections, and as the domain
        // connection for the second pass.
        RefreshFromForest(source);
        if (!System.Linq.Enumerable.Any(result.GetLeftValues())) {
            return;
        }

        RefreshFromDirectory(source);
    }

    private void RefreshFromForest(IDirectorySource directorySource) {
        // A failure while listing or walking the catalogs goes to the error sink under
        // ListGC and is not rethrown, so the domain pass in Refresh still runs.
        ExceptionExtensions.Try(() => {
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705630887));
            foreach (var catalog in directorySource.GetConnections()) {
                // Stops walking the catalogs once an earlier catalog has emptied the left values.
                if (!System.Linq.Enumerable.Any(result.GetLeftValues())) {
                    return;
                }

                RefreshFromCatalog(catalog);
            }
        }, error => errorSink.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.ListGC, new ADConnectionExceptionException(directorySource.GetName(), error)));
    }

    private void RefreshFromCatalog(IGlobalCatalogConnection catalog) {
        // Each catalog is wrapped on its own. One unreachable catalog is reported under
        // GlobalCatalog and the loop goes on to the next.
        ExceptionExtensions.Try(() => {
            var converter = converterFactory(catalog);
            result.Apply(converter);
            // The traced count is the number of left values remaining after this catalog was
            // applied.
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705630955), catalog.GetName(), System.Linq.Enumerable.Count(result.GetLeftValues()));
        }, error => errorSink.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.GlobalCatalog, new ADConnectionExceptionException(catalog.GetName(), error)));
    }

    private void RefreshFromDirectory(IDirectoryConnection connection) {
        // Failures here are reported under Domain rather than thrown, so Refresh
        // always returns normally.
        ExceptionExtensions.Try(() => {
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705631606));
            var converter = converterFactory(connection);
            result.Apply(converter);
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705631577), connection.GetName(), System.Linq.Enumerable.Count(result.GetLeftValues()));
        }, error => errorSink.ReportError(MembershipTracker.ErrorCollector.RefreshInfoGroup.Domain, new ADConnectionExceptionException(connection.GetName(), error)));
    }
}

/// <summary>
/// Holds one user's collection record. The Guid, user and collection time are fixed by the
/// constructor, and the groups come from the query passed in.
/// </summary>
internal sealed class UserMembership2 : DisposableObject, MembershipTracker.Legacy.ILegacyUserMembership, System.IDisposable {
    private readonly IGroupListQuery groupQuery;
    private System.Guid userMembershipGuid;
    private System.DateTime collectionTime;
    private MembershipTracker.Interfaces.Data.IUser2 user;
    private System.Collections.Generic.IList<MembershipTracker.Interfaces.Data.IGroup2> groups;

    public UserMembership2(System.Guid membershipGuid, MembershipTracker.Interfaces.Data.IUser2 membershipUser, System.DateTime time, IGroupListQuery query) {
        SetUserMembershipGuid(membershipGuid);
        SetUser(membershipUser);
        SetCollectionTime(time);
        groupQuery = query;
    }

    public System.Guid UserMembershipGuid {
        get {
            return userMembershipGuid;
        }
    }

    private void SetUserMembershipGuid(System.Guid value) {
        userMembershipGuid = value;
    }

    public System.DateTime CollectionTime {
        get {
            return collectionTime;
        }
    }

    private void SetCollectionTime(System.DateTime value) {
        collectionTime = value;
    }

    public MembershipTracker.Interfaces.Data.IUser2 User {
        get {
            return user;
        }
    }

    private void SetUser(MembershipTracker.Interfaces.Data.IUser2 value) {
        user = value;
    }

    /// <summary>
    /// Loaded once from groupQuery by this record's Guid and then cached. A null result is not
    /// cached, so the query runs again on the next read.
    /// </summary>
    public System.Collections.Generic.IList<MembershipTracker.Interfaces.Data.IGroup2> Groups {
        get {
            if (groups == null) {
                var loaded = groupQuery.GetUserGroups(UserMembershipGuid);
                groups = loaded;
            }

            return groups;
        }
    }

    /// <summary>
    /// The record owns the group query and disposes it along with itself, which ends that query for
    /// any other holder as well.
    /// </summary>
    protected override void ReleaseManagedResources() {
        groupQuery.Dispose();
        base.ReleaseManagedResources();
    }
}
