/*
 * WCF contract for reading and writing the audit, real-time, selected-item, delivery and common
 * configuration, and for starting and stopping auditing. Every operation declares
 * ServerRuntimeException as a fault, so a client receives failures as
 * FaultException<ServerRuntimeException> rather than as a generic fault. Most getters have a
 * matching setter over the same data type.
 */
using System.ServiceModel;

namespace Ellavan.Spa.Services.Interfaces
{
	/// <summary>
	/// Inherits Ping from IPingService, so this contract exposes that operation too.
	/// </summary>
	[ServiceContract]
	public interface IConfigurationService : IPingService
	{
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		AuditConfiguration GetAuditConfiguration();

		/// <summary>
		/// Unlike the other setters, this one takes a force flag.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void SetAuditConfiguration(AuditConfiguration configuration, bool force);

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		CustomAuditItems GetSelectedAuditItems();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void SetSelectedAuditItems(CustomAuditItems items);

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		DeliverySettings GetDeliverySettings();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void SetDeliverySettings(DeliverySettings settings);

		/// <summary>
		/// Real-time settings use the same AuditConfiguration type as the audit configuration but
		/// travel through their own pair of operations.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		AuditConfiguration GetRealTimeConfiguration();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void SetRealTimeConfiguration(AuditConfiguration configuration);

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		CommonConfiguration GetCommonConfiguration();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void SetCommonConfiguration(CommonConfiguration configuration);


		/// <summary>
		/// StartAudit and StopAudit take no arguments.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void StartAudit();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void StopAudit();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void UpdateEventServiceConnection();

		/// <summary>
		/// Takes no configuration object, only a force flag like SetAuditConfiguration.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void ApplyCurrentConfiguration(bool force);
	}
}
