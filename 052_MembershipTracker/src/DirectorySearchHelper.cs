/*
 * Queries a domain's directory through one shared search routine and reads group names and SIDs
 * from the results. FindAll binds a DirectoryEntry using the context's domain, a primary value
 * from DirectoryProperties and the context's credentials. It then applies a fixed filter built
 * from resolved strings and loads only the requested attributes. ListGroupSidPairs collects every
 * result carrying both attributes, while TryFindGroupSid stops at the first result whose account
 * name equals the domain name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;

static class DirectorySearchHelper
{
    /// <summary>
    /// Results lacking either attribute are skipped without error, and only the first value of each
    /// attribute is used.
    /// </summary>
    public static IList<NamePair> ListGroupSidPairs(DomainContext context)
    {
        SearchResult result;
        List<NamePair> returnResults = new List<NamePair>();

        foreach (SearchResult row in FindAll(context, new[] { "objectSid", "sAMAccountName" }))
        {
            result = row;
            if (result.Properties.Contains("sAMAccountName") && result.Properties.Contains("objectSid"))
            {
                var name = (string)result.Properties["sAMAccountName"][0];
                var sid = (string)result.Properties["objectSid"][0];
                returnResults.Add(new NamePair(name, sid));
            }
        }
        return returnResults;
    }

    /// <summary>
    /// value starts as an empty string and stays that way when false is returned. The name test
    /// ignores case ordinally, so an account named CORP matches a domain named corp.
    /// </summary>
    public static bool TryFindGroupSid(DomainContext context, out string value)
    {
        SearchResult result;
        value = string.Empty;
        foreach (SearchResult row in FindAll(context, new[] { "objectSid", "sAMAccountName" }))
        {
            result = row;
            if (result.Properties.Contains("sAMAccountName"))
            {
                if (result.Properties["sAMAccountName"][0].ToString().Equals(context.GetDomain(), StringComparison.OrdinalIgnoreCase) && result.Properties.Contains("objectSid"))
                {
                    value = (string)result.Properties["objectSid"][0];
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The path format string receives the domain name as {0} and the primary value as {1}. Only
    /// the attributes in propertiesToLoad are requested.
    /// </summary>
    static SearchResultCollection FindAll(DomainContext context, IEnumerable<string> propertiesToLoad)
    {
        var properties = new DirectoryProperties(context);
        using (var entry = new DirectoryEntry(
            string.Format(StringResolver.GetString(1705629817), context.GetDomain(), properties.GetPrimaryValue()),
            context.GetCredentials().UserName,
            context.GetCredentials().Password))
        {
            using (var searcher = new DirectorySearcher(entry))
            {
                // The 4 is only the initial capacity. The filter is the four resolved fragments
                // joined in this order.
                var filter = new StringBuilder(4);
                filter.Append(StringResolver.GetString(1705629786));
                filter.Append(StringResolver.GetString(1705629765));
                filter.Append(StringResolver.GetString(1705629733));
                filter.Append(StringResolver.GetString(1705629939));
                searcher.Filter = filter.ToString();
                foreach (string property in propertiesToLoad)
                {
                    searcher.PropertiesToLoad.Add(property);
                }
                return searcher.FindAll();
            }
        }
    }
}
