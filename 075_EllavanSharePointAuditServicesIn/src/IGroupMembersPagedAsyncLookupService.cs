/*
 * Defines a session-bound WCF contract for searching group members asynchronously: BeginSearch
 * takes a MemberSearchRequest and EndSearch returns the MemberSearchResult.
 */
using System;
using System.ServiceModel;

using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IGroupMembersPagedAsyncLookupService
    {
        /// <summary>
        /// WCF names this operation Search and pairs it with EndSearch by name, passing the
        /// IAsyncResult from BeginSearch back in.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState);

        [FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        MemberSearchResult EndSearch(IAsyncResult asyncResult);

        /// <summary>
        /// Abort carries no OperationContract, so WCF does not expose it as a service operation and
        /// it can only be called on the implementing object.
        /// </summary>
        [FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        void Abort(IAsyncResult asyncResult);
    }
}
