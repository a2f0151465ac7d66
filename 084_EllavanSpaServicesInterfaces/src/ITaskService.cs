/*
 * WCF contract for scheduling the default data collection task and reading its status and the
 * status of the synchronization task. Both status getters return TaskStatus?, so a caller must
 * handle null as well as Running and Completed.
 */
using System;
using System.ServiceModel;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface ITaskService : IPingService
	{
		/// <summary>
		/// dueTime is a delay given as a TimeSpan.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan dueTime, bool forceUpdateConfiguration);

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		TaskStatus? GetDefaultDataCollectionTaskStatus();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		TaskStatus? GetSynchronizationTaskStatus();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		bool IsAgentDeploying();
	}
}
