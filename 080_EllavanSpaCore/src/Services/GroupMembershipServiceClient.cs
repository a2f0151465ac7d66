using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Core.Services
{
    /// <summary>
    /// Paged group members search service client
    /// </summary>
    public class GroupMembershipServiceClient : ClientBaseEx<IGroupMembersPagedAsyncLookupService>, IGroupMembersPagedAsyncLookupService
    {
        public GroupMembershipServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Begins asynchronous members search
        /// </summary>
        /// <param name="searchRequest">Search request with initiator Id, sessionId and search query</param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns>AsyncResult</returns>
        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            // The IAsyncResult returned here is the value EndSearch and Abort expect.
            return Channel.BeginSearch(searchRequest, callback, asyncState);
        }

        /// <summary>
        /// Gets search result from the service 
        /// </summary>
        /// <param name="asyncResult">AsyncResult returned by BeginSearch method</param>
        /// <returns>MemberSearchResult</returns>
        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            // Following the Begin/End pattern, this waits if the search has not yet completed.
            return Channel.EndSearch(asyncResult);
        }

        /// <summary>
        /// Aborts asynchronous operation
        /// </summary>
        /// <param name="asyncResult">AsyncResult returned by BeginSearch method</param>
        public void Abort(IAsyncResult asyncResult)
        {
            Channel.Abort(asyncResult);
        }
    }
}
