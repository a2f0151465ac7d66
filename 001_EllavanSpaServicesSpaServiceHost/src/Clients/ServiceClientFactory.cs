/*
 * Builds the concrete WCF-style clients, each from a System.Configuration.Configuration, in two
 * equivalent ways. The public CreateXxx methods serve callers that hold the concrete factory. The
 * explicit IContextCreationPolicy<TClient, Configuration>.Create methods serve generic code that
 * names this class as a type argument, as ServiceProvider does when it calls GetPingService. Every
 * method makes a new client on each call and keeps no reference to it, so caching, reuse and
 * disposal are up to the caller. No argument is checked, so a null configuration goes straight to
 * the client constructor.
 */
using System.Configuration;

using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    /// <summary>
    /// Holds no state, so one instance can be shared or made per request without any difference in
    /// behaviour.
    /// </summary>
    internal class ServiceClientFactory
        :IContextCreationPolicy<ConfigurationServiceClient, Configuration>,
        IContextCreationPolicy<TaskServiceClient, Configuration>,
        IContextCreationPolicy<HealthServiceClient, Configuration>,
        IContextCreationPolicy<StateInTimeServiceClient, Configuration>,
        IContextCreationPolicy<StatisticsCollectorServiceClient, Configuration>,
        IContextCreationPolicy<SharePointDataServiceClient, Configuration>

    {

        #region IContextCreationPolicy<T> Members

        /// <summary>
        /// Builds the SharePoint data client; unlike the other clients, ServiceProvider does not
        /// request it.
        /// </summary>
        public SharePointDataServiceClient CreateDataService(Configuration config)
        {
            var storageService = new SharePointDataServiceClient(config);
            return storageService;
        }

        public ConfigurationServiceClient CreateConfigurationService(Configuration config)
        {
            var configService = new ConfigurationServiceClient(config);          
   
            return configService;
        }

        public TaskServiceClient CreateTaskService(Configuration config)
        {
            var queryService = new TaskServiceClient(config);          

            return queryService;
        }

        public HealthServiceClient CreateHealthService(Configuration config)
        {
            var healthService = new HealthServiceClient(config);          

            return healthService;
        }
        public StateInTimeServiceClient CreateStateInTimeService(Configuration config)
        {
            StateInTimeServiceClient stateInTimeService = new StateInTimeServiceClient(config);

            return stateInTimeService;
        }

        /// <summary>
        /// Creates the statistics collector client; the local variable name differs from the type,
        /// but the object built is a StatisticsCollectorServiceClient.
        /// </summary>
        public StatisticsCollectorServiceClient CreateStatisticsCollectorService(Configuration config)
        {
            StatisticsCollectorServiceClient stateInTimeService = new StatisticsCollectorServiceClient(config);

            return stateInTimeService;
        }      

        #endregion


        /// <summary>
        /// The explicit Create members repeat the named CreateXxx methods one for one. They are
        /// reachable only when the factory is typed as the matching IContextCreationPolicy
        /// interface, which lets one class answer for six client types at once.
        /// </summary>
        SharePointDataServiceClient IContextCreationPolicy<SharePointDataServiceClient, Configuration>.Create(Configuration param0)
        {
            var storageService = new SharePointDataServiceClient(param0);
            return storageService; ;
        }

        ConfigurationServiceClient IContextCreationPolicy<ConfigurationServiceClient, Configuration>.Create(Configuration param0)
        {           
            var storageService = new ConfigurationServiceClient(param0);
            return storageService; ;
        }

        TaskServiceClient IContextCreationPolicy<TaskServiceClient, Configuration>.Create(Configuration param0)
        {            
            var storageService = new TaskServiceClient(param0);
            return storageService; ;
        }

        HealthServiceClient IContextCreationPolicy<HealthServiceClient, Configuration>.Create(Configuration param0)
        {            
            var storageService = new HealthServiceClient(param0);
            return storageService; ;
        }

        /// <summary>
        /// Same per-call construction as CreateStateInTimeService; changes to how a client is built
        /// must be made in both places to stay consistent.
        /// </summary>
        StateInTimeServiceClient IContextCreationPolicy<StateInTimeServiceClient, Configuration>.Create(Configuration param0)
        {
            
            var storageService = new StateInTimeServiceClient(param0);
            return storageService; ;
        }
        
        StatisticsCollectorServiceClient IContextCreationPolicy<StatisticsCollectorServiceClient, Configuration>.Create(Configuration param0)
        {
            
            var storageService = new StatisticsCollectorServiceClient(param0);
            return storageService; ;
        }
    }
}
