/*
 * Registers one examiner with Castle Windsor, binding IExaminer to FailedLogonExaminer.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Services.API.Examining;


// ReSharper disable once CheckNamespace
namespace Ellavan.ALE.Examiners
{
	public class ApplicationInstallers : IWindsorInstaller
	{
		public void Install( IWindsorContainer container, IConfigurationStore store )
		{
// Windsor refuses duplicate component names, so this name must stay unique among registrations.
container.Register( Component.For<IExaminer>().Named( "TS DHCP examiner" ).ImplementedBy<FailedLogonExaminer>());

		}
	}
}
