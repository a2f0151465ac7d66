/*
 * Turns a batch of directory users into UserMembership results for one domain. Convert runs a
 * single subtree search whose filter ORs together each user's name. It maps every search hit
 * through CollectUserMembership and keeps the non-null results whose user domain matches the
 * configured domain name. Errors raised while enumerating hits are passed to OnSearchError, which
 * reports them to the refresh error sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

internal sealed partial class MembershipLoader : IConverter<IUser, UserMembership>
{
    readonly IDirectoryConnection _source;

    readonly IRefreshErrorSink _errors;
    readonly IMembershipWriter _handler;
    readonly string _domainName;
    public MembershipLoader(IDirectoryConnection source, IRefreshErrorSink errors, IMembershipWriter handler, string domainName)
    {
        _errors = errors;
        _source = source;
        _handler = handler;
        _domainName = domainName;
    }

    public string GetDescription()
    {
        return _source.GetName();
    }

    public IEnumerable<UserMembership> Convert(IEnumerable<IUser> source)
    {
        TraceLogger.TraceInformation("Collecting memberships");

        // One OR filter on the name attribute covers the whole batch, so three users produce one
        // search rather than three.
        string filter = LdapFilterHelper.BuildOrFilter("name", source.Select(step => step.UserName));
        IEnumerable<ISearchResult> combinedResults = _source.Search(filter, new[]
        {
            "userPrincipalName",
            "name",
            "distinguishedName",
            "objectSid"
        }, System.DirectoryServices.SearchScope.Subtree);

        _source.Close();
        TraceLogger.TraceInformation("Converting memberships");

        // ToList forces the whole pipeline to run here, so enumeration, conversion and error
        // reporting all finish before Convert returns rather than when the caller iterates.
        return new SafeEnumerable<ISearchResult>(combinedResults.GetEnumerator(), OnSearchError)
                                .Select(step => new
                                         {
                                             source = step,
                                             resultObject = CollectUserMembership(step)
                                         })
                                .Where(step => step.resultObject != null)
                                .Where(step => IsRightDomain(step.resultObject, _domainName)).Select(
                                    step => step.resultObject).ToList();
    }

    /// <summary>
    /// Ordinal, case-insensitive match: a user whose DomainName is CORP passes when the configured
    /// name is corp.
    /// </summary>
    static bool IsRightDomain(IUserMembership resultObject, string domain)
    {
        return resultObject.User.DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Failures while enumerating search results are filed under the user-enumeration group.
    /// </summary>
    void OnSearchError(Exception exception)
    {
        _errors.ReportError(RefreshInfoGroup.UserEnumeration, exception);
    }

    /// <summary>
    /// Opens a connection for the search hit, reads its tokenGroups attribute and wraps each binary
    /// value in a SecurityIdentity.
    /// </summary>
    static IEnumerable<SecurityIdentity> ToMemberships(ISearchResult linksRetriever)
    {
        TraceLogger.TraceInformation("Collecting memberships for user");

        using (IDirectoryConnection entry = linksRetriever.GetConnection())
        {
            // Only tokenGroups is requested, so the following property fetch loads just that
            // attribute.
            entry.SetPropertiesToLoad(new[] { "tokenGroups" });

            IEnumerable<byte[]> links = entry.GetProperties().GetPropertyValues<byte[]>("tokenGroups");

            TraceLogger.TraceInformation("Converting memberships");

            return links.Select(step => new SecurityIdentity(step));
        }
    }
}
