/*
 * Castle Windsor installer that registers seven usage-statistics components against their service
 * interfaces, so the container can build and wire them when they are resolved.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.EventLog;
namespace Ellavan.ALE.UsageStatistics
{
    /// <summary>
    /// Registers the usage-statistics components in the container; each component gets a distinct
    /// name because two of them share IBackgroundService.
    /// </summary>
    public class StatisticsInstallers : IWindsorInstaller
    {
        /// <summary>
        /// Windsor calls this when the installer is passed to the container's Install, and every
        /// registration goes through this single Register call.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // StatisticsContext is registered once for both IStatisticsContext and
            // IStatisticsSettingsContext, so under Windsor's default singleton lifestyle both
            // interfaces resolve to the same instance. Both interfaces declare
            // BeginSettingsSession, and that one class implements it. Reusing a name that is
            // already registered makes Windsor throw when the installer runs.
            container
                .Register(
                    Component
                        .For<IBackgroundService>()
                        .Named("StatisticsCollector")
                        .ImplementedBy<LockoutStatisticsService>(),

                    Component
                        .For<IComputerInventory>()
                        .Named("StatisticsComputerServiceNotifier")
                        .ImplementedBy<ComputerHandlerSelector>(),

                    Component
                        .For<IStatisticsContext, IStatisticsSettingsContext>()
                        .Named("StatisticsDbContextFactory")
                        .ImplementedBy<StatisticsContext>(),

                    Component
                        .For<IDateRangeService>()
                        .Named("StatisticsDataReceiver")
                        .ImplementedBy<UsageStatisticsService>(),

                    Component
                        .For<ITimestampedRecord>()
                        .Named("StatisticsSettingsReceiver")
                        .ImplementedBy<StatisticsSettingsStore>(),

                    Component
                        .For<IBackgroundService>()
                        .Named("StatisticsSender")
                        .ImplementedBy<UsageStatisticsService2>(),

                    Component
                        .For<IAuditNodeBuilder>()
                        .Named("StatisticsClear")
                        .ImplementedBy<StatisticsNodeBuilder>());
        }
    }
}
