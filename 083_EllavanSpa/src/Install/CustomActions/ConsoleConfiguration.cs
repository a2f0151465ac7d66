/*
 * Declares a class holding a load error message and an installer session.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace Ellavan.Spa.Install.CustomActions
{
	internal class ConsoleConfiguration
	{
		private string loadErrorMessage;

		private readonly Session session;

		public ConsoleConfiguration()
		{
		}
	}
}
