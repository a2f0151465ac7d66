using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.RemotingHostTests
{
    // The host program as 010 starts it: RemotingProcess64.exe <portName> <parentPid>, output redirected.
    public class HostLauncherTests
    {
        private static Process StartHost(string arguments) => Process.Start(new ProcessStartInfo
        {
            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemotingProcess64.exe"),
            Arguments = arguments,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        });

        [Fact]
        public void ExitsByItselfWhenTheParentExits()
        {
            using (Process parent = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            using (Process host = StartHost(Guid.NewGuid() + " " + parent.Id))
            {
                try
                {
                    Assert.Equal("-676885529", host.StandardOutput.ReadLine()); // the ready line, a hidden string
                    Assert.False(host.WaitForExit(1000));

                    parent.Kill();
                    Assert.True(host.WaitForExit(10000));
                    Assert.Equal(0, host.ExitCode);
                    // Mono's X11 driver may note that it could not set X locale modifiers; the host itself writes nothing.
                    Assert.Equal(string.Empty, host.StandardError.ReadToEnd().Replace("Could not set X locale modifiers\n", string.Empty));
                }
                finally
                {
                    if (!host.HasExited)
                    {
                        host.Kill();
                    }
                }
            }
        }

        [Fact]
        public void TooFewArgumentsWritesTheErrorAndExits()
        {
            using (Process host = StartHost(Guid.NewGuid().ToString()))
            {
                Assert.True(host.WaitForExit(10000));
                Assert.Equal(string.Empty, host.StandardOutput.ReadToEnd());
                Assert.Equal("-676885707", host.StandardError.ReadToEnd().Trim()); // the error format, a hidden string
            }
        }
    }
}
