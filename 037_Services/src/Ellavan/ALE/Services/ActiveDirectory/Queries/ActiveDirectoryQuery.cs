/*
 * Runs LDAP filter strings against a directory and returns the matches as query objects, each
 * tagged with the root entry's path. ExecuteForOne gives the first match or null, and Execute
 * copies every match into a list. Both methods set the Filter on the one searcher this query
 * holds, so each call replaces the previous filter. Directory and COM failures are rethrown as
 * ServiceException naming the root path. Dispose releases both the searcher and the root entry.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.ActiveDirectory;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Infrastructure.API.Extensions;
using StringExtensions=Ellavan.ALE.Infrastructure.API.Extensions.StringExtensions;

namespace Ellavan.ALE.Services.ActiveDirectory.Queries
{
    public class ActiveDirectoryQuery : StringBasedQuery<IQueryObject>
    {
        private readonly DirectoryEntry rootEntry;
        /// <summary>
        /// Shared by every call, so two calls running at once on one instance would overwrite each
        /// other's filter.
        /// </summary>
        private readonly DirectorySearcher searcher;

        public ActiveDirectoryQuery( DirectoryEntry rootEntry, DirectorySearcher searcher)
            : base( new CriteriaQueryBuilder())
        {
            this.rootEntry = rootEntry;
            this.searcher = searcher;

        }

        public override IQueryObject ExecuteForOne(string queryString)
        {
            SearchResult result;

            // A null or empty query runs no search and wraps the root entry itself.
            if (string.IsNullOrEmpty( queryString))
            {
                return new DirectoryQueryObject( rootEntry.Path, rootEntry);
            }

            Logger.Debug("Executing LDAP query: " + queryString);
            searcher.Filter = queryString;

            try
            {
                result = searcher.FindOne();

                // No match gives null, not an exception.
                return (result != null) ? new SearchResultQueryObject( rootEntry.Path, result) : null;

            }catch(Exception e) 
                when ( e is COMException  || 
                e is ActiveDirectoryServerDownException ||
                e is ActiveDirectoryOperationException ||
                e is ActiveDirectoryObjectNotFoundException)
            {
                // Only the four listed exception kinds are caught. The message formats the root
                // path into a resource string and keeps the original exception as the inner one.
                throw new ServiceException(StringExtensions.AsFormat(ErrorMessages.GetResourceString49(), rootEntry.Path), e);
            }

        }

        public override System.Collections.Generic.IEnumerable<IQueryObject> Execute(string queryString)
        {
            Logger.Debug("Executing LDAP query: " + queryString);
            searcher.Filter = queryString;

            try
            {
                // The results are read out before the collection is disposed.
                using (SearchResultCollection results = searcher.FindAll())
                    return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<SearchResult>(results), getActiveDirectoryObjectFromSearchResult));
            }
            catch (Exception e)
                when (e is COMException ||
                e is ActiveDirectoryServerDownException ||
                e is ActiveDirectoryOperationException ||
                e is ActiveDirectoryObjectNotFoundException)
            {
                throw new ServiceException(StringExtensions.AsFormat(ErrorMessages.GetResourceString49(), rootEntry.Path), e);
            }
        }

        /// <summary>
        /// Releases both objects whatever the value of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            searcher.Dispose();
            rootEntry.Dispose();
        }

        /// <summary>
        /// Used as the Select projection in Execute, so every result carries the same root path.
        /// </summary>
        private SearchResultQueryObject getActiveDirectoryObjectFromSearchResult(SearchResult r)
        {
            return new SearchResultQueryObject( rootEntry.Path, r);
        }
    }
}
