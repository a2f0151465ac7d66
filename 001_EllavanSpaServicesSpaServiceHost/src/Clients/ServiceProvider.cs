/*
 * Hands out pinged, wrapped service clients for five remote interfaces from one connection string.
 * Factory.GetServiceProvider sets up a ServiceProvider with the ping settings and cancellation
 * token. Each Get method then builds a fresh ServiceFactory<Configuration> over a
 * WcfConfigurationFactory and asks it for a CustomResourceWrapper around the matching client, made
 * through ServiceClientFactory. The ICreationPolicy.Create members only forward to those Get
 * methods, so generic callers and direct callers get identical results.
 */
using System;
using System.Configuration;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal static class Factory 
    {
        /// <summary>
        /// Sets both properties through an object initializer, so a caller can never get a provider
        /// from here with the default CancellationToken.None.
        /// </summary>
        public static ServiceProvider GetServiceProvider(string connectionString, IServicePingConfiguration taskServicePingConfiguration, CancellationToken cancellationToken)
        {
            var provider = new ServiceProvider(connectionString)
            {
                TaskServicePingConfiguration = taskServicePingConfiguration,
                CancellationToken          = cancellationToken,
            };

            return provider;
        }
    }
    internal sealed class ServiceProvider
		: IServiceProvider
		, ICreationPolicy<CustomResourceWrapper<IConfigurationService>>
		, ICreationPolicy<CustomResourceWrapper<ITaskService>>
		, ICreationPolicy<CustomResourceWrapper<IHealthService>>
		, ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>
		, ICreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>>
		, IDisposable
	{
        #region Fields        
		
		/// <summary>
		/// Set once in the constructor and read on every CreateServiceFactory call; it is not
		/// validated here.
		/// </summary>
		readonly string connectionString;
        #endregion

        /// <summary>
        /// Despite its name, this one setting is passed to all five Get methods, so it governs
        /// pinging for every service type. It is left null unless a caller sets it.
        /// </summary>
        public IServicePingConfiguration TaskServicePingConfiguration { get; set; }

        /// <summary>
        /// Defaults to CancellationToken.None, so a provider built directly rather than through
        /// Factory passes a token that never cancels.
        /// </summary>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public ServiceProvider(string connectionString)
        {
            this.connectionString  = connectionString;
        }

        public CustomResourceWrapper<IConfigurationService> GetConfigurationService()
        {
            // The type arguments tie together the interface handed back, the policy class that
            // builds the client (ServiceClientFactory) and the concrete client, which must also
            // implement IPingService for the ping.
            return CreateServiceFactory().GetPingService<IConfigurationService, ServiceClientFactory, ConfigurationServiceClient>(CancellationToken, TaskServicePingConfiguration);
        }

        public CustomResourceWrapper<ITaskService> GetTaskService()
        {
            return CreateServiceFactory().GetPingService<ITaskService, ServiceClientFactory, TaskServiceClient>(CancellationToken, TaskServicePingConfiguration);
        }

        public CustomResourceWrapper<IHealthService> GetHealthService()
        {
            return CreateServiceFactory().GetPingService<IHealthService, ServiceClientFactory, HealthServiceClient>(CancellationToken, TaskServicePingConfiguration);
        }

        public CustomResourceWrapper<IStateInTimeService> GetStateInTimeService()
        {
            return CreateServiceFactory().GetPingService<IStateInTimeService, ServiceClientFactory, StateInTimeServiceClient>(CancellationToken, TaskServicePingConfiguration);
        }

        public CustomResourceWrapper<IStatisticsCollectorService> GetStatisticsCollectorService()
        {
            return CreateServiceFactory().GetPingService<IStatisticsCollectorService, ServiceClientFactory, StatisticsCollectorServiceClient>(CancellationToken, TaskServicePingConfiguration);
        }

        #region ICreationPolicy<> implementation

		/// <summary>
		/// Explicit ICreationPolicy members exist so generic code can ask for any of the five
		/// wrappers by type; each simply calls the public Get method.
		/// </summary>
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

        CustomResourceWrapper<IStateInTimeService> ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>.Create()
        {
            return GetStateInTimeService();
        }

        CustomResourceWrapper<IStatisticsCollectorService> ICreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>>.Create()
        {
            return GetStatisticsCollectorService();
        }
        #endregion

        /// <summary>
        /// A new factory, with a new WcfConfigurationFactory, is built on every Get call, so
        /// nothing is cached between requests and each request reads the connection string afresh.
        /// </summary>
        private ServiceFactory<Configuration> CreateServiceFactory()
		{
			var serviceFactory = new ServiceFactory<Configuration>(new WcfConfigurationFactory(this.connectionString));

			return serviceFactory;
        }

        #region IDisposable implementation

		/// <summary>
		/// Left empty; the provider keeps only a string, a token and a settings object, and the
		/// wrappers it hands out are the caller's to dispose.
		/// </summary>
		public void Dispose()
		{
        }
		#endregion
	}
}
