/*
 * Declares a disposable provider that hands out five service clients, each wrapped in
 * CustomResourceWrapper, both through named getters and through the matching ICreationPolicy
 * interfaces.
 */
namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    using System;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Services.Interfaces;

    /// <summary>
    /// An implementation has to satisfy each ICreationPolicy interface and the getter for the same
    /// wrapped type; the provider itself is disposable, apart from the wrappers it returns.
    /// </summary>
    internal interface IServiceProvider :
        ICreationPolicy<CustomResourceWrapper<IConfigurationService>>,
        ICreationPolicy<CustomResourceWrapper<ITaskService>>,
        ICreationPolicy<CustomResourceWrapper<IHealthService>>,
        ICreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>>,
        ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>,
        IDisposable
    {
        CustomResourceWrapper<IConfigurationService> GetConfigurationService();

        CustomResourceWrapper<ITaskService> GetTaskService();

        CustomResourceWrapper<IHealthService> GetHealthService();

        CustomResourceWrapper<IStatisticsCollectorService> GetStatisticsCollectorService();

        CustomResourceWrapper<IStateInTimeService> GetStateInTimeService();
    }
}
