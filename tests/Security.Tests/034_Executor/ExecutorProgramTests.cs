using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleExecutor
{
    [Collection("ALE logging")]
    public class ExecutorProgramTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-exec-" + Guid.NewGuid().ToString("N"));

        public ExecutorProgramTests() => Directory.CreateDirectory(dir);

        private readonly AttachedAppenders appenders = new AttachedAppenders();

        public void Dispose()
        {
            appenders.Dispose();
            Directory.Delete(dir, true);
        }

        // Program.Main of the Executor, started as the engine starts it on the examined computer.
        private static void RunExecutor(params string[] args)
        {
            var program = typeof(Ellavan.ALE.Executor.TransferObjectProvider).Assembly.GetType("Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void TheAuditPolicyReaderRunsAndItsTransferObjectIsWrittenIntoTheFile()
        {
            var file = Path.Combine(dir, "result.xml");

            RunExecutor(typeof(AuditPolicy).FullName, file);

            ComponentsTransferObject<AuditPolicy> result;
            using (var reader = new StringReader(File.ReadAllText(file)))
                result = (ComponentsTransferObject<AuditPolicy>)new XmlSerializer(typeof(ComponentsTransferObject<AuditPolicy>)).Deserialize(reader);
            // On Windows Components holds the logon policy; here the reader stops at advapi32.
            Assert.True(result.IsUnhandledError);
            Assert.Contains("advapi32", result.Error);
            Assert.Contains("AuditSystemPolicyReader", result.ErrorTrace);
        }

        [Fact]
        public void AnExecutorRunLogsIntoItsSessionsFileAndNothingToStderr()
        {
            // The program as the engine starts it, with its own config; the session is the file's folder.
            var session = "session-" + Guid.NewGuid().ToString("N");
            var file = Path.Combine(dir, session, "result.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.ALE.Executor.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {typeof(AuditPolicy).FullName} \"{file}\"") { UseShellExecute = false, RedirectStandardError = true };
            string stderr;
            using (var process = Process.Start(start))
            {
                stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }

            var log = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)), "Logs", session + ".log");
            try
            {
                Assert.Equal("", stderr);
                Assert.Contains("DEBUG Executing: " + typeof(AuditPolicy).FullName, File.ReadAllText(log));
            }
            finally
            {
                File.Delete(log);
            }
        }

        [Fact]
        public void AComponentTypeNoReaderServesIsReportedInTheTransferObject()
        {
            var file = Path.Combine(dir, "result.xml");

            RunExecutor(typeof(Ellavan.ALE.Examiners.Servicing.Service).FullName, file);

            var xml = File.ReadAllText(file);
            Assert.Contains("<IsUnhandledError>true</IsUnhandledError>", xml);
            Assert.Contains("ILocalComponentReader", xml);
        }

        [Fact]
        public void AnUnknownTypeNameWritesNoResultAndGoesToTheErrorReport()
        {
            var file = Path.Combine(dir, "result.xml");
            var name = "Ellavan.ALE.NoSuchComponent" + Guid.NewGuid().ToString("N");

            RunExecutor(name, file);

            Assert.False(File.Exists(file));
            var report = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)), "Logs", "ErrorReport.log");
            Assert.Contains("Type is not found: " + name, File.ReadAllText(report));
        }
    }
}
