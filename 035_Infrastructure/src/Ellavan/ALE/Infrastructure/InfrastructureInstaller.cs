/*
 * Registers the infrastructure services with a Castle Windsor container, mapping each interface to
 * its implementation and naming each component after its interface.
 */
namespace Ellavan.ALE.Infrastructure
{
    using API.Logging;
    using API.Registry;
    using API.Services;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;

    public class InfrastructureInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // No lifestyle is given, so Windsor's default singleton applies and each resolve of
            // one interface returns the same instance; a second Install on the same container
            // would fail on the duplicate component names.
            container.Register(
                    Component.For<ILogAppender>().Named(nameof(ILogAppender)).ImplementedBy<LogAppender>(),
                    Component.For<ISerializer>().Named(nameof(ISerializer)).ImplementedBy<XmlSerializerService>(),
                    Component.For<IFileManager>().Named(nameof(IFileManager)).ImplementedBy<FileManager>(),
                    Component.For<IDelayer>().Named(nameof(IDelayer)).ImplementedBy<Delayer>(),
                    Component.For<IRegistry>().Named(nameof(IRegistry)).ImplementedBy<RegistryAccessor>(),
                    Component.For<IWorkItemsExecutor>().Named(nameof(IWorkItemsExecutor)).ImplementedBy<WorkItemsExecutor>()
                );
        }
    }
}
