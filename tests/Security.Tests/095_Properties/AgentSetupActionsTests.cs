extern alias AgentSetupActions;
extern alias SCMLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SCMLib::SCMLib.Agent;
using Xunit;
using AgentServiceSetup = AgentSetupActions::AgentServiceSetup;

namespace Security.Tests.AgentSetupActions
{
    /// <summary>
    /// Sets ProgramData (read once, when the program's type is first used) and the agent's registry key.
    /// </summary>
    [Collection("AuditCore store")]
    public class AgentSetupActionsTests : IDisposable
    {
        static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "agentsetup-" + Guid.NewGuid().ToString("N"));
        static readonly string SubKey = AgentConfigurator.AgentRegistryKey.Substring(@"HKEY_LOCAL_MACHINE\".Length);
        readonly string repository = Path.Combine(Path.GetTempPath(), "agentsetup-repo-" + Guid.NewGuid().ToString("N"));
        readonly string agentData = Path.Combine(ProgramData, "Ellavan", "WSA", "AgentData");

        public AgentSetupActionsTests()
        {
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
                key.SetValue("LocalRepository", repository);
            Directory.CreateDirectory(agentData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ProgramData", null);
            Registry.LocalMachine.DeleteSubKeyTree(SubKey, false);
            foreach (string dir in new[] { ProgramData, repository })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
        }

        static void Invoke(string method, params object[] args)
        {
            typeof(AgentServiceSetup).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>Runs Main and gives back what it traced.</summary>
        static string RunMain(params string[] args)
        {
            var before = Trace.Listeners.Cast<TraceListener>().ToList();
            var log = new StringWriter();
            Trace.Listeners.Add(new TextWriterTraceListener(log));
            try
            {
                Assert.Equal(0, typeof(AgentServiceSetup).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { args }));
            }
            finally
            {
                foreach (TraceListener added in Trace.Listeners.Cast<TraceListener>().Except(before).ToList())
                {
                    Trace.Listeners.Remove(added);
                    added.Dispose();
                }
            }
            return log.ToString();
        }

        [Fact]
        public void MainTracesItsModeAndReturnsZero()
        {
            string install = RunMain("install");
            Assert.Contains("Called with install argument.", install);
            // Mono has no service control manager: install stops at its first step, traced.
            Assert.Contains("EXCEPTION: System.NotImplementedException", install);
            Assert.Contains("GetServices", install);

            Assert.Contains("No arguments were passed.", RunMain());
            Assert.Contains("Unsupported mode of operation: repair.", RunMain("repair"));
            Assert.True(Directory.Exists(agentData));
        }

        [Fact]
        public void InstallMovesTheOldExportIntoPersistentDataThenDeletesTheOldFolder()
        {
            string export = Path.Combine(agentData, "DBExport", Environment.MachineName);
            Directory.CreateDirectory(export);
            File.WriteAllText(Path.Combine(export, "1.ses"), "session");
            File.WriteAllText(Path.Combine(agentData, "other.txt"), "x");

            Invoke("_PerformSccr20PostInstallDataMigration");
            Invoke("_DoSccrAcPostInstall");

            string storage = Path.Combine(repository, "PersistentData", InstallHelper.Sccr30AgentStorage.ToString());
            Assert.Equal(Path.Combine(AgentConfigurator.PersistentDataPath, InstallHelper.Sccr30AgentStorage.ToString()), storage);
            Assert.Equal("session", File.ReadAllText(Path.Combine(storage, "1.ses")));
            Assert.False(Directory.Exists(agentData));
        }
    }
}
