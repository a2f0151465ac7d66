/*
 * Registers the services layer in a Castle Windsor container, each component under its own name.
 * Entries without a LifeStyle call take Windsor's default singleton lifestyle, so one instance is
 * shared by every consumer. Entries marked Transient give a new instance per resolution. Entries
 * using AsFactory have no implementation: Windsor's typed factory facility builds them, so the
 * container needs that facility added before Install runs.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.ActiveDirectory;
using Ellavan.ALE.Services.ActiveDirectory.Queries;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.PowerShell;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Remoting;
using Ellavan.ALE.Services.API.TerminalServicing;
using Ellavan.ALE.Services.API.Wmi;
using Ellavan.ALE.Services.EventLog;
using Ellavan.ALE.Services.Examining;
using Ellavan.ALE.Services.Examining.Remoting;
using Ellavan.ALE.Services.Network;
using Ellavan.ALE.Services.Remoting;
using Ellavan.ALE.Services.TerminalServicing;

namespace Ellavan.ALE.Services
{
    /// <summary>
    /// Two entries bind one implementation to two services. EventLogProvider2 serves both
    /// IEventLogProvider and itself, and ActiveDirectoryManager serves IActiveDirectoryManager and
    /// IPrincipalContextProvider. With the default singleton lifestyle, both services of each entry
    /// resolve to the same instance. EventLogProvider and RemoteEventLogProvider are registered as
    /// their own concrete types.
    /// </summary>
    public class ServicesInstallers : IWindsorInstaller
    {
        /// <summary>
        /// Nine entries are transient, among them ProcessWrapper, Domain, Forest, ComputerManager
        /// and ComponentProvider. Each resolved ComponentProvider therefore keeps its own remote
        /// directory and lock, and its Dispose removes only that directory. Windsor tracks
        /// disposable transients, so such instances should be released through the container or the
        /// factory that made them.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The IDomainProvider factory uses DefaultTypedFactoryComponentSelector with
            // getMethodsResolveByName set to false. Its Get-prefixed methods therefore resolve by
            // return type rather than looking up a component named after the method. Register
            // returns the container, so the list is one chained call, and an entry that fails,
            // such as one whose name is already taken, stops the registrations after it. Two
            // readers are registered as ILocalComponentReader<T>, one for AuditPolicy and one for
            // ComputerExaminingResultComponent.
            container
                .Register(Component
                .For<IAccountLockoutExaminerCreator>().Named("_lockoutExaminerCreator").AsFactory())
                    
                .Register(Component
                .For<IAccountLockoutExaminer>().Named("_lockoutExaminer").ImplementedBy<AccountLockoutExaminer>().LifeStyle.Transient)

                .Register(Component
                .For<INetworkManager>()
                .Named("_networkManager").ImplementedBy<NetworkManager>())

                .Register(Component
                .For<IUserManager>()
                .Named("_userManager").ImplementedBy<ActiveDirectoryUserManager>())

                .Register(Component
                .For<IAccountEventQuery>().Named("_accountEventQuery").ImplementedBy<AccountEventExaminer>())

                .Register(Component
                .For<IConfigurationProvider>().Named("_configurationProvider").ImplementedBy<ConfigurationBuilder>())

                .Register(Component
                .For<EventLogProvider>().Named("_eventLogProvider").ImplementedBy<EventLogProvider>())

                .Register(Component
                .For<RemoteEventLogProvider>().Named("_remoteEventLogProvider").ImplementedBy<RemoteEventLogProvider>())

                .Register(Component
                .For<IEventLogProvider, EventLogProvider2>().Named("_eventLogProviderService").ImplementedBy<EventLogProvider2>())

                .Register(Component
                .For<IWmiManager>().Named("_wmiManager").ImplementedBy<WmiManager>())

                .Register(Component
                .For<IPsManager>().Named("_psManager").ImplementedBy<PowerShellManager>())

                .Register(Component
                .For<IEventFactory>().Named("_eventFactory").ImplementedBy<AccountEventFactory>())

                .Register(Component
                .For<IRegistryValueReader>().Named("_remoteExecutor").ImplementedBy<RemoteCommandRunner>())

                .Register(Component
                .For<ILogManager>().Named("_iisLogManager").ImplementedBy<IisLogManager>())

                .Register(Component
                .For<IEnvironment>().Named("_environment").ImplementedBy<SystemEnvironment>())

                .Register(Component
                .For<ILocalComponentReader<AuditPolicy>>().Named("_remoteAuditSystemPolicyProvider").ImplementedBy<AuditSystemPolicyReader>())

                .Register(Component
                .For<IExaminingBuilder>().Named("_computerExaminerBuilder").ImplementedBy<ComputerExaminerBuilder>().LifeStyle.Transient)

                .Register(Component
                .For<IItemsReader<TerminalSession>>().Named("_terminalSessionQueryExecutor").ImplementedBy<TerminalSessionReader>().LifeStyle.Transient)
                
                .Register(Component
                .For<IExaminingBuilderFactory>().Named("_examiningBuilderFactory").AsFactory())

                .Register(Component
                .For<IProcessLauncher>()
                .Named("_processLauncher").ImplementedBy<ProcessFactory>())

                .Register(Component
                .For<IProcess>().Named("_remoteProcess").ImplementedBy<ProcessWrapper>().LifeStyle.Transient)

                .Register(Component
                .For<IDomainProvider>().Named("_domainProviderFactory").AsFactory(new DefaultTypedFactoryComponentSelector(getMethodsResolveByName: false)))

                .Register(Component
                .For<IDomain>().Named("_domain").ImplementedBy<Domain>().LifeStyle.Transient)

                .Register(Component
                .For<IForestFactory>().Named("_forestProviderFactory").AsFactory())

                .Register(Component
                .For<IForest>().Named("_forest").ImplementedBy<Forest>().LifeStyle.Transient)

                .Register(Component
                .For<IDomainInfoProvider>().Named("_domainInfoProvider").ImplementedBy<SystemInfoService>())

                .Register(Component
                .For<IComponentProvider>().Named("_componentProvider").ImplementedBy<ComponentProvider>().LifeStyle.Transient)

                .Register(Component
                .For<IPathResolver>().Named("_remoteExecutorDeployer").ImplementedBy<RemoteDeploymentManager>())

                .Register(Component
                .For<IActiveDirectoryManager, IPrincipalContextProvider>().Named("_activeDirectoryManager").ImplementedBy<ActiveDirectoryManager>())

                .Register(Component
                .For<IComputerManager>().Named("_computerManager").ImplementedBy<ComputerManager>().LifeStyle.Transient)

                .Register(Component
                    .For<IExaminationScopeFactory>().Named("_examinationScopeFactory").ImplementedBy<LogScopeProvider>())

                .Register(Component
                    .For<ILocalComponentReader<ComputerExaminingResultComponent>>().Named("_areaAuditor").ImplementedBy<LocalComputerExaminer>().LifeStyle.Transient);
        }
    }
}
