/*
 * Castle Windsor installer registering this assembly's services. LocalEventLogReader is bound as a
 * transient local reader of EventLogItem, so each resolve gets a new instance. The three creator
 * and factory interfaces get no implementation class; AsFactory turns each into a typed factory,
 * which needs the TypedFactory facility added to the container.
 */
using Castle.Facilities.TypedFactory;

using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Services.API.EventLog;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Remoting;

namespace Ellavan.ALE.Services.API
{
	public class ServicesInstallers : IWindsorInstaller
	{
		#region Public Methods and Operators

		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Each component is named after its type, and Windsor rejects a second registration
			// under the same name, so running this installer twice on one container fails.
			container.Register(
				Component
					.For<ILocalComponentReader<DomainModel.Examining.Events.EventLogItem>>()
					.Named(nameof(LocalEventLogReader))
					.ImplementedBy<LocalEventLogReader>()
					.LifeStyle.Transient,
				Component
					.For<IComputerManagerCreator>()
					.Named(nameof(IComputerManagerCreator))
					.AsFactory(),
				Component
					.For<IItemsReaderFactory>()
					.Named(nameof(IItemsReaderFactory))
					.AsFactory(),
				Component
					.For<IComponentProviderCreator>()
					.Named(nameof(IComponentProviderCreator))
					.AsFactory());
		}

		#endregion
	}
}
