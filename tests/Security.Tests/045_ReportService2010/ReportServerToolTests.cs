extern alias ReportServerTool;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;
using ReportServerSoapClient = ReportServerTool::Ellavan.AuditCore.ReportServerTool.ReportService2010.ReportServerSoapClient;

namespace Security.Tests.ReportServerTool
{
    public class ReportServerToolTests
    {
        // The program as it is started (mono bin/Ellavan.AuditCore.ReportServerTool.exe ...). Main builds the command
        // tree first, and the first command's options look their names up through StringResolver, whose encrypted
        // resource was not shipped: the program ends there, before reading its arguments.
        [Fact]
        public void MainEndsAtTheFirstHiddenStringWhileBuildingTheCommands()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Security.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var info = new ProcessStartInfo("mono", Path.Combine(root, "bin", "Ellavan.AuditCore.ReportServerTool.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(20000));

                Assert.Equal(1, p.ExitCode);
                Assert.Equal(string.Empty, output);
                Assert.Contains("System.NullReferenceException", error);
                Assert.Contains("at StringResolver.GetString", error);
                Assert.Contains("at ReportDeployer..ctor", error);
                Assert.Contains("at Program.Main", error);
            }
        }

        private static string Call(string method, string path) =>
            (string)typeof(ReportServerSoapClient).Assembly.GetType("PathUtility")
                .GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { path });

        // A folder whose parent is missing is created after its parent (CatalogFolder.CreateFolder), so every
        // path must reach the root "/" and stop there; the folder's own name is its last segment.
        [Fact]
        public void ServerPathsClimbToTheRootAndNameTheirLastSegment()
        {
            Assert.Equal("/Reports", Call("GetParentPath", "/Reports/Audit/"));
            Assert.Equal("/", Call("GetParentPath", "/Reports"));
            Assert.Equal("/", Call("GetParentPath", "/"));
            Assert.Equal("Audit", Call("GetLastSegment", "/Reports/Audit/"));
            Assert.Equal("/", Call("GetLastSegment", "Reports"));
        }
    }
}
