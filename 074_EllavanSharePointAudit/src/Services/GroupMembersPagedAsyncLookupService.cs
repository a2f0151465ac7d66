/*
 * Exposes an asynchronous, paged search for group members over WCF as a Begin/End pair with Abort,
 * and forwards every call to one GroupMembersPagedAsyncLookupServiceImpl. The service gets a
 * runner that takes each action it hands over and passes it to
 * SecurityUtils.RunWithElevatedPrivileges. The instance, and so its implementation, lives for one
 * client session. Disposing the service disposes that implementation.
 */
namespace Ellavan.SharePoint.Audit.Services
{
	using System;
	using System.ServiceModel;
	using System.ServiceModel.Activation;
	
	using Common.Logging;
	
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Client.Services;
	using Microsoft.SharePoint.Utilities;
	
	using Ellavan.Spa.Common.Services;
	using Ellavan.Spa.Sit.GroupMembers;
	using Ellavan.SharePoint.Audit.Services.Interfaces;
	using EllaVan.SharePoint.Audit.Services.Interfaces;

	/// <summary>
	/// PerSession keeps one instance per client session, and Multiple lets calls from that session
	/// run on it at the same time, so the shared service field must tolerate concurrent use.
	/// </summary>
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.PerSession,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		AddressFilterMode = AddressFilterMode.Any)]
	[AspNetCompatibilityRequirements(
		RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ErrorHandlerBehaviorAttribute(
		typeof(ErrorHandler<SharePointLogManager>),
		DefaultExceptionType = typeof(ServerRuntimeException))]
	public class GroupMembersPagedAsyncLookupService : IGroupMembersPagedAsyncLookupService, IDisposable
	{
		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();
		/// <summary>
		/// The lambda is the runner the implementation invokes. It wraps the action in a delegate
		/// and passes null as the second argument to RunWithElevatedPrivileges.
		/// </summary>
		private GroupMembersPagedAsyncLookupServiceImpl service =
			new GroupMembersPagedAsyncLookupServiceImpl(a => SecurityUtils.RunWithElevatedPrivileges(
					 delegate
					 {
						 a();
					 },
					 null), logger);
		
		public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            // The IAsyncResult returned here is the token EndSearch and Abort expect, so callers
            // pass it back unchanged.
            return service.BeginSearch(searchRequest, callback, asyncState);
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            return service.EndSearch(asyncResult);
        }

        public void Abort(IAsyncResult asyncResult)
        {
            service.Abort(asyncResult);
        }
		private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call a no-op, so the implementation is disposed at
            // most once.
            if (!disposedValue)
            {
                if (disposing)
                {
					service.Dispose();
                }
            }
            // Set even when disposing is false, so a later Dispose(true) will not release the
            // implementation.
            disposedValue = true;
        }

		public void Dispose()
        {
            Dispose(true);
        }
	}
}
