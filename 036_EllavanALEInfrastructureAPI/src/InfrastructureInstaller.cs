/*
 * Registers IComponentReaderFactory with Windsor as a named typed factory, so the container
 * supplies its implementation and its Create calls resolve readers; AsFactory needs the
 * TypedFactory facility already added to the container.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure.API.Remoting;

namespace Ellavan.ALE.Infrastructure.API
{
    public class InfrastructureInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IComponentReaderFactory>()
                    .Named("ComponentReaderFactory")
                    .AsFactory()
                );
        }
    }
}
