/*
 * Registers the executor's own ISettings and ITransferObjectProvider implementations in a Castle
 * Windsor container under fixed names, using Windsor's default lifestyle. Program resolves the
 * provider from the container, and TransferObjectProvider's constructor needs an
 * IComponentReaderFactory, which this installer does not register.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Services;


public sealed class ServicesInstaller : IWindsorInstaller
{
    #region IWindsorInstaller
    public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
    {
        container.Register(
            Component.For<ISettings>().Named("Settings").ImplementedBy<SettingsStore>(),
            Component.For<ITransferObjectProvider>().Named("TransferObjectProvider").ImplementedBy<Ellavan.ALE.Executor.TransferObjectProvider>()
        );
    }
    #endregion
}
