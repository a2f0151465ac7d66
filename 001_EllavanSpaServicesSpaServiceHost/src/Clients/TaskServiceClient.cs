/*
 * Client for the task service. It schedules the default data collection task, reads that task's
 * status and the synchronization status, and checks agent deployment, each by a direct call on the
 * inherited Channel.
 */
using System;

using Common.Logging;

using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal class TaskServiceClient : ClientBaseEx<ITaskService>, ITaskService
	{
		public TaskServiceClient(System.Configuration.Configuration configuration)
			: base(configuration)
		{
		}

		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan frequency, bool enabled)
		{
			return Channel.ScheduleDefaultDataCollectionTask(frequency, enabled);
		}

		public TaskStatus? GetDefaultDataCollectionTaskStatus()
		{
			return Channel.GetDefaultDataCollectionTaskStatus();
		}

		public TaskStatus? GetSynchronizationTaskStatus()
		{
			return Channel.GetSynchronizationTaskStatus();
		}

		public bool IsAgentDeploying()
		{
			return Channel.IsAgentDeploying();
		}

		/// <summary>
		/// Ping is explicit, so callers can reach it only through an IPingService reference.
		/// </summary>
		void IPingService.Ping()
		{
			Channel.Ping();
			// The trace is written only after Channel.Ping returns, so if the ping throws, the log
			// has no entry.
			log.Trace("TaskServiceClient after Channel.Ping()");
		}
	}
}
