/*
 * Client proxy for the task service: each ITaskService call goes straight to the channel supplied
 * by ClientBaseEx, and return values, including null task statuses, come back unchanged. The Ping
 * member answers the IPingService contract and writes a debug line once the server accepts it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.Logging;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal class TaskServiceClient : ClientBaseEx<ITaskService>, ITaskService
	{
		public TaskServiceClient()
		{
		}

		/// <summary>
		/// ServiceClientFactory calls this constructor for both of its task-client creation paths.
		/// </summary>
		public TaskServiceClient(System.Configuration.Configuration configuration)
			: base(configuration)
		{
		}

		public TaskServiceClient(string endpointConfigurationName) :
			base(endpointConfigurationName)
		{
		}

		public TaskServiceClient(string endpointConfigurationName, string remoteAddress) :
			base(endpointConfigurationName, remoteAddress)
		{
		}

		public TaskServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
			base(endpointConfigurationName, remoteAddress)
		{
		}

		public TaskServiceClient(Binding binding, EndpointAddress remoteAddress) :
			base(binding, remoteAddress)
		{
		}

		public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan dueTime, bool forceUpdateConfiguration)
		{
			return Channel.ScheduleDefaultDataCollectionTask(dueTime, forceUpdateConfiguration);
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
		/// Explicit implementation, so Ping is callable only through an IPingService reference.
		/// </summary>
		void IPingService.Ping()
		{
			Channel.Ping();
			// Logged only when Ping returns; an exception from the channel skips this line and
			// reaches the caller.
			logger.Debug($"Ping request accepted by server.");
		}

		private static readonly ILog logger = LogManager.GetCurrentClassLogger();
	}
}
