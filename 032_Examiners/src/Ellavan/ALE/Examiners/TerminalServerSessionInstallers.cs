/*
 * Registers the terminal session examiner in a Castle Windsor container as an IExaminer under a
 * fixed component name, so it can be resolved alongside other examiners.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Services.API.Examining;

namespace Ellavan.ALE.Examiners
{
    public class TerminalServerSessionInstallers : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component
                .For<IExaminer>()
                .Named("Network_Failed_Session_Logons_RDS")
                .ImplementedBy<TerminalSessionExaminer>());
        }
    }
}
