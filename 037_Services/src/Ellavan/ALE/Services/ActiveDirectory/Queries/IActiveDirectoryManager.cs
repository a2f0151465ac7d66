/*
 * Declares how directory queries are built: each one starts at a path with credentials and can be
 * narrowed to a list of properties, a search scope or both. The scope enum lives alongside the
 * interface.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Services.ActiveDirectory.Queries
{
    [QueryFactory(typeof(IQueryObject))]
    public interface IActiveDirectoryManager
    {
        IQuery<IQueryObject> Query(string path, Credentials credentials);
        /// <summary>
        /// The shorter overloads leave out the property list, the scope or both, and each
        /// implementation picks what to use in their place.
        /// </summary>
        IQuery<IQueryObject> Query(string path, Credentials credentials, QueryScope scope);
        IQuery<IQueryObject> Query(string path, Credentials credentials, IEnumerable<string> properties);
        IQuery<IQueryObject> Query(string path, Credentials credentials, IEnumerable<string> properties, QueryScope scope);
    }

    public enum QueryScope
    {
        Base,
        OneLevel,
        Subtree
    }
}
