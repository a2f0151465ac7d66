/*
 * Lets a DirectorySearcher be used directly in foreach. Each enumeration runs FindAll and yields
 * the results one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

internal sealed class PagedDirectorySearcher : DirectorySearcher, IEnumerable<SearchResult>
{
    public PagedDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope)
        : base(searchRoot, filter, propertiesToLoad, scope)
    {
    }

    public PagedDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        : base(searchRoot, filter, propertiesToLoad)
    {
    }

    public IEnumerator<SearchResult> GetEnumerator()
    {
        // A non-zero PageSize turns on paged search, so result sets larger than the server's size
        // limit arrive over several pages instead of being cut off.
        this.PageSize = 1000;
        // The using block also runs when the caller stops enumerating early, disposing the result
        // collection.
        using (var pagedResults = this.FindAll())
        {
            foreach (SearchResult result in pagedResults)
            {
                yield return result;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
