/*
 * Builds WCF client proxies for the data, configuration, task and health services, each from a
 * System.Configuration.Configuration. Each client can be made through a named Create method or
 * through the explicit IContextCreationPolicy<TClient, Configuration>.Create member, and both call
 * the same constructor with the same configuration. ServiceProvider names this class as a type
 * argument when it asks its ServiceFactory for clients.
 */
using System.Configuration;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal class ServiceClientFactory :
		IContextCreationPolicy<SharePointDataServiceClient, Configuration>,
		IContextCreationPolicy<ConfigurationServiceClient, Configuration>,
		IContextCreationPolicy<TaskServiceClient, Configuration>,
		IContextCreationPolicy<HealthServiceClient, Configuration>
	{
		public SharePointDataServiceClient CreateDataService(Configuration configuration)
		{
			return new SharePointDataServiceClient(configuration);
		}

		public ConfigurationServiceClient CreateConfigurationService(Configuration configuration)
		{
			return new ConfigurationServiceClient(configuration);
		}

		public TaskServiceClient CreateTaskService(Configuration configuration)
		{
			return new TaskServiceClient(configuration);
		}

		public HealthServiceClient CreateHealthService(Configuration configuration)
		{
			return new HealthServiceClient(configuration);
		}

		/// <summary>
		/// Explicit implementations are reachable only through the policy interface, so generic
		/// code that holds the factory as IContextCreationPolicy gets these rather than the named
		/// methods.
		/// </summary>
		SharePointDataServiceClient IContextCreationPolicy<SharePointDataServiceClient, Configuration>.Create(Configuration context)
		{
			return new SharePointDataServiceClient(context);
		}

		ConfigurationServiceClient IContextCreationPolicy<ConfigurationServiceClient, Configuration>.Create(Configuration context)
		{
			return new ConfigurationServiceClient(context);
		}

		TaskServiceClient IContextCreationPolicy<TaskServiceClient, Configuration>.Create(Configuration context)
		{
			return new TaskServiceClient(context);
		}

		HealthServiceClient IContextCreationPolicy<HealthServiceClient, Configuration>.Create(Configuration context)
		{
			return new HealthServiceClient(context);
		}
	}
}
