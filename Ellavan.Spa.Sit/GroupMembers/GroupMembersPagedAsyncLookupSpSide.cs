using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.GroupMembers
{
    /// <summary>
    /// Resolves group members on the agent: every call goes to the agent's paged lookup service.
    /// </summary>
    public class GroupMembersPagedAsyncLookupSpSide : IGroupMembersPagedAsyncLookup
    {
        private readonly IGroupMembersPagedAsyncLookupService _service;

        public GroupMembersPagedAsyncLookupSpSide(IGroupMembersPagedAsyncLookupService service)
        {
            _service = service;
        }

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            return _service.BeginSearch(searchRequest, callback, asyncState);
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return _service.EndSearch(asyncResult);
        }

        public void Abort(IAsyncResult asyncResult)
        {
            _service.Abort(asyncResult);
        }

        public void Dispose()
        {
            (_service as IDisposable)?.Dispose();
        }
    }
}
