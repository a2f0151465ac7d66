/*
 * Registers SuspiciousLogonExaminer with the Windsor container as an IExaminer component named
 * "Human Factor Examiner", so it can be resolved by that name or as an IExaminer.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Services.API.Examining;

namespace Ellavan.ALE.Examiners
{
    public class HumanFactorInstallers : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<IExaminer>().Named("Human Factor Examiner").ImplementedBy<SuspiciousLogonExaminer>());
        }
    }
}
