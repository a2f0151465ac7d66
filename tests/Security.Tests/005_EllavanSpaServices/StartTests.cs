using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.SpaHostService
{
    /// <summary>
    /// SpaHostService.exe started as 001 starts it (its folder name, console mode): Main logs a
    /// start that can't go on as fatal and ends.
    /// </summary>
    public class StartTests
    {
        private static string Root
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Security.slnx")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                return root;
            }
        }

        private static string Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "bin", "SpaHostService.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output + error.Result;
            }
        }

        [Fact]
        public void AStartWithoutAnInstanceOrWithAnUnknownOneEnds()
        {
            string none = Run();
            Assert.Contains("[FATAL]", none);
            Assert.Contains("Invalid startup parameters.", none);

            string unknown = Run("NoSuchFolder", "true");
            Assert.Contains("[FATAL]", unknown);
            Assert.Contains("Instance with name is not found: NoSuchFolder.", unknown);
        }
    }
}
