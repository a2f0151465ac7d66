using System;
using Castle.MicroKernel.Registration;
using Ellavan.ALE.Infrastructure.API.Application;

namespace Ellavan.ALE
{
    /// <summary>
    /// The program's start: builds the container from the program's folders; with arguments it
    /// runs one examination from the command line and gives its RunResult as the exit code,
    /// without them it shows the window.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static int Main(string[] args)
        {
            using (var bootstrapper = new Bootstrapper(new ApplicationDirectory()))
            {
                // Registered first, so it serves ISettings before any settings an installer in the folders brings.
                bootstrapper.Container.Register(Component.For<ISettings>().ImplementedBy<Settings>());
                bootstrapper.Bootstrap();

                if (args.Length != 0)
                    return (int)bootstrapper.Container.Resolve<IShellContext>().Run(args);

                bootstrapper.Container.Resolve<IShell>().Show();
                return 0;
            }
        }
    }
}
