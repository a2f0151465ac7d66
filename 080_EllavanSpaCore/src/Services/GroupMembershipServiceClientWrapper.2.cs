using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Services
{
    /// <summary>
    /// The search calls, retried on the same terms as Abort.
    /// </summary>
    public partial class GroupMembershipServiceClientWrapper
    {
        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            return Run(() => GetClient().BeginSearch(searchRequest, callback, asyncState), "BeginSearch");
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return Run(() => GetClient().EndSearch(asyncResult), "EndSearch");
        }
    }
}
