using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Vma.Common;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmwareCollector
{
    /// <summary>
    /// The VMware collector as the Vma host starts it: mono bin/VMwareDataCollector.exe
    /// &lt;moGuid&gt;-&lt;itemGuid&gt; &lt;apiFolder&gt; [switches], its exit code a CollectResult.
    /// </summary>
    [Collection("AuditCore store")]
    public class CollectorProgramTests : StoreFolderTest
    {
        internal const string Mo = "5c0e5b0e-7a37-4c1c-9a43-1d7c2a9b6f10";
        internal const string Item = "0d6c1b7a-3f2e-4e8a-9b5c-7a1d2e3f4a5b";

        internal static string Root
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Security.slnx")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                return root;
            }
        }

        /// <summary>
        /// The API folder as written: the program checks for files named by its never-filled
        /// "$p2"/"$p3" + "$p1.dll" literals.
        /// </summary>
        internal static string ApiFolder(string dir)
        {
            string api = Path.Combine(dir, "api");
            Directory.CreateDirectory(api);
            File.WriteAllText(Path.Combine(api, "$p2$p1.dll"), "");
            File.WriteAllText(Path.Combine(api, "$p3$p1.dll"), "");
            return api;
        }

        string LogText => string.Join("\n", Directory.GetFiles(Path.Combine(Dir, "data"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        int Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(Root, "bin", "VMwareDataCollector.exe") + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(Dir, "data");
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DIR"] = Dir;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void AFirstArgumentThatIsNotTwoGuidsFailsWithWarnings()
        {
            Assert.Equal((int)CollectResult.FailureWithWarnings, Run(Mo, ApiFolder(Dir)));

            // Before tracing is up, the failure goes to the health log (the event log), its text a hidden id.
            string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(Dir, "eventlog"), "*.log", SearchOption.AllDirectories).Single());
            Assert.Contains("Undefined monitored object", entry);
            Assert.Contains("-245747284", entry);
        }

        [Fact]
        public void WithoutALicenceTheRunEndsWithSuccessAfterLicenseError()
        {
            Assert.Equal((int)CollectResult.Success, Run(Mo + "-" + Item, ApiFolder(Dir), "--monitor"));
            Assert.Contains("License error", LogText);
        }

        [Fact]
        public void ASecondRunWithTheSameArgumentsWhileOneHoldsTheLockReturnsMutexFailure()
        {
            string[] args = { Mo + "-" + Item, ApiFolder(Dir) };
            string saved = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Dir, "data"));
            var locked = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The first run's lock, held on a thread of its own as that run would hold it.
            var holder = new Thread(() =>
            {
                using (new ExclusiveAccess(string.Join(string.Empty, args), CancellationToken.None))
                {
                    locked.Set();
                    release.Wait();
                }
            });
            holder.Start();
            AppDomain domain = AppDomain.CreateDomain("collector", null, new AppDomainSetup
            {
                ApplicationBase = Path.Combine(Root, "bin"),
                ConfigurationFile = Path.Combine(Root, "bin", "VMwareDataCollector.exe.config")
            });
            try
            {
                Assert.True(locked.Wait(10000));
                Assert.Equal((int)CollectResult.MutexFailure, domain.ExecuteAssembly(Path.Combine(Root, "bin", "VMwareDataCollector.exe"), args));
            }
            finally
            {
                AppDomain.Unload(domain);
                release.Set();
                holder.Join();
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", saved);
            }
        }
    }
}
