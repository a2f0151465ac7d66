/*
 * Holds the dependencies a CustomServiceHost needs, built by a configuration provider and read by
 * service code through CustomServiceHostBase.GetParameters. Every property is set once in the
 * constructor and has a private setter, so the bundle cannot be changed after creation. The
 * constructor makes no null checks. Several members are creation policies rather than ready
 * instances. The statistics collector factory is a context creation policy keyed by a Guid.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
    internal class HostParameters
    {
        #region Class Methods
        public HostParameters(
            IManagedObjectConfiguration configuration,
            ICreationPolicy<IEventProcessor<Event>> eventProcessorFactory,
            IBackgroundTaskManager taskManager,
            ICreationPolicy<IHealthDataProvider> healthDataProvider,
            ICreationPolicy<IConsoleConfiguration> consoleConfigurationFactory,
            SitInstanceManager sitInstanceManager,
            IContextCreationPolicy<IStatisticsCollector,Guid> statisticsCollectorFactory
            )
        {
            Configuration = configuration;
            EventProcessorFactory = eventProcessorFactory;
            TaskManager = taskManager;
            HealthDataProvider = healthDataProvider;
            // The argument is a factory, and ConsoleConfiguration keeps that factory, not a
            // configuration object.
            ConsoleConfiguration = consoleConfigurationFactory;
            SitInstanceManager = sitInstanceManager;
            StatisticsCollectorFactory = statisticsCollectorFactory;
        }

        #endregion Class Methods

        #region Properties
        public IManagedObjectConfiguration Configuration { get; private set; }

        public ICreationPolicy<IEventProcessor<Event>> EventProcessorFactory { get; private set; }

        public IBackgroundTaskManager TaskManager { get; private set; }

        /// <summary>
        /// Holds a factory for health providers, not a provider instance.
        /// </summary>
        public ICreationPolicy<IHealthDataProvider> HealthDataProvider { get; private set; }

        public ICreationPolicy<IConsoleConfiguration> ConsoleConfiguration
        {
            get;
            private set;
        }

        #region SitInstanceManager
        public SitInstanceManager SitInstanceManager
        {
            get;
            private set;
        }

        #endregion SitInstanceManager
        #region StatisticsCollectorFactory
        /// <summary>
        /// Its creation policy takes a Guid as context when it creates a collector.
        /// </summary>
        public IContextCreationPolicy<IStatisticsCollector, Guid> StatisticsCollectorFactory
        {
            get;
            private set;
        }

        #endregion StatisticsCollectorFactory
        #endregion Properties
    }
}
