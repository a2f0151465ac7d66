using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.Dialogs
{
    // Dialogs.exe <version> as the updater starts it, from a copy in a temporary folder (its marker
    // file lives beside it). The product's process, folder and file names are hidden strings, so here
    // they are their ids: the running copy is looked up as "964785429", the marker is
    // 964785208/964785337, and the process to stop is named by the variable "964785456".
    public class SingleInstanceLauncherTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N"));
        private readonly string marker;

        public SingleInstanceLauncherTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "964785208"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dialogs.exe"), Path.Combine(dir, "Dialogs.exe"));
            marker = Path.Combine(dir, "964785208", "964785337");
            File.WriteAllText(marker, "");
        }

        public void Dispose() => Directory.Delete(dir, true);

        private (int ExitCode, string Error) RunLauncher(string args, string processToStop = null)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "Dialogs.exe")}\" {args}") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = dir };
            if (processToStop != null)
                start.EnvironmentVariables["964785456"] = processToStop;
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, error);
            }
        }

        // A sleeping process under the given name (a copy of sleep), as a stand-in for a running program.
        private Process StartNamed(string name)
        {
            var path = Path.Combine(dir, name);
            File.Copy("/bin/sleep", path);
            File.SetAttributes(path, FileAttributes.Normal);
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return Process.Start(new ProcessStartInfo(path, "60") { UseShellExecute = false });
        }

        [Fact]
        public void WithoutAVersionTheLauncherRefusesToRun()
        {
            var result = RunLauncher("");
            Assert.NotEqual(0, result.ExitCode);
            Assert.Contains("System.ArgumentException", result.Error);
        }

        [Theory]
        [InlineData("99.0", false)]    // newer than the launcher: the marker goes
        [InlineData("0.0.0.0", true)]  // the launcher's own version: it stays
        public void WithNoCopyRunningANewerVersionDeletesTheMarker(string version, bool kept)
        {
            Assert.Equal(0, RunLauncher(version).ExitCode);
            Assert.Equal(kept, File.Exists(marker));
        }

        [Fact]
        public void WithACopyRunningANewerVersionStopsTheNamedProcessAndStopsAtTheWpfDialog()
        {
            using (var running = StartNamed("964785429"))
            using (var victim = StartNamed("v" + Guid.NewGuid().ToString("N").Substring(0, 8)))
            {
                try
                {
                    var result = RunLauncher("99.0", victim.MainModule?.FileName ?? Path.Combine(dir, victim.ProcessName));
                    Assert.True(victim.WaitForExit(5000));
                    Assert.False(running.HasExited);
                    Assert.True(File.Exists(marker));
                    // Mono has no WPF: the update dialog's thread ends the launcher.
                    Assert.Contains("PresentationFramework", result.Error);
                }
                finally
                {
                    foreach (var process in new[] { running, victim })
                        if (!process.HasExited)
                            process.Kill();
                }
            }
        }
    }
}
