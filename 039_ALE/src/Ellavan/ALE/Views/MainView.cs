using System.Windows;
using Ellavan.ALE.Infrastructure.API.Application;

namespace Ellavan.ALE.Views
{
    /// <summary>
    /// The program's window as the container hands it out: Show runs the WPF application with the
    /// main window over the shell's view models until the window closes. (No WPF type is named
    /// outside Show, so the container can register it where there is no WPF.)
    /// </summary>
    internal sealed class MainView : IShell
    {
        private readonly IShellContext shellContext;

        public MainView(IShellContext shellContext)
        {
            this.shellContext = shellContext;
        }

        public void Show()
        {
            new Application().Run(new MainWindow((IMainShellContext)shellContext));
        }
    }
}
