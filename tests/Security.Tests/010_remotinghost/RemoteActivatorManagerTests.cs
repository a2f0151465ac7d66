using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using remotinghost;
using remotinghost.Internal;
using Xunit;

namespace Security.Tests.RemotingHostTests
{
    // Drives the real host program (RemotingProcess32/64.exe beside the tests, started by Mono as a managed .exe).
    // Its channel property name and service URI are hidden strings, so it listens on no port that 010 knows:
    // the host starts and is stopped, but calls into it end in "Connection refused".
    public class RemoteActivatorManagerTests
    {
        private static int HostProcessId(RemoteActivatorManager manager)
        {
            object hostManager = typeof(RemoteActivatorManager).GetField("hostManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            return (int)hostManager.GetType().GetField("hostProcessId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hostManager);
        }

        private static string CommandLine(int pid) => File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ');

        [Fact]
        public void GetClientStartsTheHostAndCreateInstanceStopsAtItsHiddenPortName()
        {
            var manager = new RemoteActivatorManager(HostProcessPlatform.x86);
            using (RemoteActivatorClient client = manager.GetClient())
            {
                int pid = HostProcessId(manager);
                Assert.NotEqual(Process.GetCurrentProcess().Id, pid);
                Assert.Contains("RemotingProcess32.exe ", CommandLine(pid));
                Assert.EndsWith(" " + Process.GetCurrentProcess().Id + " ", CommandLine(pid));

                var e = Assert.Throws<RemotingException>(() => client.CreateInstance<RemoteActivatorServer>());
                Assert.Contains("Connection refused", e.Message);
            }
        }

        [Fact]
        public void StaticInvokeStopsAtTheHostsHiddenPortName()
        {
            using (RemoteActivatorClient client = new RemoteActivatorManager(HostProcessPlatform.x64).GetClient())
            {
                var e = Assert.Throws<RemotingException>(() => client.StaticInvoke<int>(typeof(Environment), "get_ProcessorCount"));
                Assert.Contains("Connection refused", e.Message);
            }
        }

        [Fact]
        public void TheHostStopsWhenTheLastClientIsDisposed()
        {
            var manager = new RemoteActivatorManager(HostProcessPlatform.x64);
            RemoteActivatorClient first = manager.GetClient();
            RemoteActivatorClient second = manager.GetClient();
            Process host = Process.GetProcessById(HostProcessId(manager));
            try
            {
                first.Dispose();
                Assert.False(host.WaitForExit(500));

                second.Dispose();
                Assert.True(host.HasExited);
                Assert.Throws<ObjectDisposedException>(() => second.CreateInstance<RemoteActivatorServer>());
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
}
