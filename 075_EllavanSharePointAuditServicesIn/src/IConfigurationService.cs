/*
 * Service contract for reading and writing the audit configuration and for setting the event
 * service configuration from a string. An update can run synchronously and return its
 * AuditConfigurationUpdateResult at once. It can also run asynchronously:
 * SetAuditConfigurationAsync returns only an AsyncState, and the state and the result are then
 * read through two parameterless operations.
 */
using System.ServiceModel;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[ServiceContract]
	public interface IConfigurationService
	{
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		AuditConfigurationUpdateResult SetAuditConfiguration(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration);

		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		void SetEventServiceConfiguration(string configuration);
		
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		AuditConfiguration GetAuditConfiguration();

		/// <summary>
		/// Takes the same arguments as SetAuditConfiguration, including the force flag and the
		/// configuration being removed, but reports progress as an AsyncState instead of returning
		/// a result.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		AsyncState SetAuditConfigurationAsync(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration);

		/// <summary>
		/// No argument identifies which update is asked about; AsyncState starts at Ready = 1, so a
		/// zero value is not a named state.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		AsyncState GetAsyncSetAuditOpeationState();

		/// <summary>
		/// Returns the same AuditConfigurationUpdateResult type that the synchronous
		/// SetAuditConfiguration returns.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
		AuditConfigurationUpdateResult GetAsyncSetAuditOperationResult();
	}

}
