using System;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.GroupMembers
{
    /// <summary>
    /// The agent's side of the paged member search: resolves the members in the agent's domain,
    /// each lookup run through the given elevation.
    /// </summary>
    public class GroupMembersPagedAsyncLookupServiceImpl : IGroupMembersPagedAsyncLookupService, IDisposable
    {
        private readonly IGroupMembersPagedAsyncLookup _lookup;
        private readonly ILog _logger;

        public GroupMembersPagedAsyncLookupServiceImpl(Action<Action> runElevated, ILog logger)
        {
            _lookup = new SharePointConnection(runElevated).CreateLookup();
            _logger = logger;
        }

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            _logger.Debug(string.Format("Searching members of {0}.", searchRequest.Principal?.LogonName));
            return _lookup.BeginSearch(searchRequest, callback, asyncState);
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return _lookup.EndSearch(asyncResult);
        }

        public void Abort(IAsyncResult asyncResult)
        {
            _lookup.Abort(asyncResult);
        }

        public void Dispose()
        {
            _lookup.Dispose();
        }
    }
}
