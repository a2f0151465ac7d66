/*
 * Exposes, under a required WCF session, a lookup of the Active Directory domain SID as a string,
 * both as a synchronous call and as a Begin/End asynchronous pair.
 */
using System;
using System.ServiceModel;

using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface IActiveDirectoryLookupService
	{
		/// <summary>
		/// Server failures reach clients as ServerRuntimeException faults in the namespace given
		/// here, which clients must use to read them.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		string GetAdDomainSidStringSync();

		/// <summary>
		/// With AsyncPattern, WCF names this operation GetAdDomainSidString by dropping the Begin
		/// prefix, so it stays separate from the Sync operation and is completed by
		/// EndGetAdDomainSidString, which needs no OperationContract.
		/// </summary>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		IAsyncResult BeginGetAdDomainSidString(AsyncCallback callback, object asyncState);

		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		string EndGetAdDomainSidString(IAsyncResult result);
	}
}
