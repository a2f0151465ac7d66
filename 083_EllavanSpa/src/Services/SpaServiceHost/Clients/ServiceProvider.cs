/*
 * Hands out configuration, task and health service clients wrapped in CustomResourceWrapper. Each
 * client comes from a ServiceFactory driven by a WcfConfigurationFactory over the configuration
 * file named at construction. The task service is fetched through GetPingService with this
 * provider's cancellation token and ping settings, while the other two use GetServiceEx. The
 * explicit ICreationPolicy members forward to the Get methods, so callers of either interface
 * receive the same kind of wrapper.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal interface IServiceProvider :
		ICreationPolicy<CustomResourceWrapper<IConfigurationService>>,
		ICreationPolicy<CustomResourceWrapper<ITaskService>>,
		ICreationPolicy<CustomResourceWrapper<IHealthService>>,
		IDisposable
	{
		CustomResourceWrapper<IConfigurationService> GetConfigurationService();
		CustomResourceWrapper<ITaskService> GetTaskService();
		CustomResourceWrapper<IHealthService> GetHealthService();
	}

	internal sealed class ServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Only the task service ping uses this token, and it is read on each GetTaskService call,
		/// so set it beforehand.
		/// </summary>
		public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

		public ServiceProvider(string configurationFileName)
		{
			this.configurationFileName = configurationFileName;
		}

		/// <summary>
		/// Passed unchanged to GetPingService on each GetTaskService call, so it must be assigned
		/// before that call.
		/// </summary>
		public IServicePingConfiguration TaskServicePingConfiguration { get; set; }

		public CustomResourceWrapper<IConfigurationService> GetConfigurationService()
		{
			return GetServiceFactory().GetServiceEx<IConfigurationService, ServiceClientFactory, ConfigurationServiceClient>();
		}

		public CustomResourceWrapper<ITaskService> GetTaskService()
		{
			return GetServiceFactory().GetPingService<ITaskService, ServiceClientFactory, TaskServiceClient>(CancellationToken, TaskServicePingConfiguration);
		}

		public CustomResourceWrapper<IHealthService> GetHealthService()
		{
			return GetServiceFactory().GetServiceEx<IHealthService, ServiceClientFactory, HealthServiceClient>();
		}

		CustomResourceWrapper<IConfigurationService> ICreationPolicy<CustomResourceWrapper<IConfigurationService>>.Create()
		{
			return GetConfigurationService();
		}

		CustomResourceWrapper<ITaskService> ICreationPolicy<CustomResourceWrapper<ITaskService>>.Create()
		{
			return GetTaskService();
		}

		CustomResourceWrapper<IHealthService> ICreationPolicy<CustomResourceWrapper<IHealthService>>.Create()
		{
			return GetHealthService();
		}

		/// <summary>
		/// A new factory is built on every Get call, and nothing is cached between clients.
		/// </summary>
		private ServiceFactory<System.Configuration.Configuration> GetServiceFactory()
		{
			return new ServiceFactory<System.Configuration.Configuration>(new WcfConfigurationFactory(configurationFileName));
		}

		public void Dispose() { }

		private readonly string configurationFileName;
	}
}
