using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Examiners.Servicing;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Examiners
{
    /// <summary>
    /// Installer for Windows Service Examined.
    /// </summary>
    public class WindowsServiceInstallers : IWindsorInstaller
    {
        /// <inheritdoc />
        public void Install(IWindsorContainer container, IConfigurationStore store) =>
            container.Register(
                Component.For<IExaminer>()
                    .Named("WindowsServiceExaminer")
                    .ImplementedBy<ServiceExaminer>(),
                Component.For<IItemsReader<Service>>()
                    .Named(nameof(WindowsServiceReader))
                    .ImplementedBy<WindowsServiceReader>()
                    .LifeStyle.Transient);
    }
}
