extern alias SCMLib;
using System;
using System.IO;
using Microsoft.Win32;
using SCMLib::SCMLib.Agent;
using Xunit;

namespace Security.Tests.SCMLib
{
    /// <summary>Writes the agent's key in Mono's file-backed registry and removes it afterwards.</summary>
    [Collection("AuditCore store")]
    public class AgentConfiguratorTests : IDisposable
    {
        static readonly string SubKey = AgentConfigurator.AgentRegistryKey.Substring(@"HKEY_LOCAL_MACHINE\".Length);

        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(SubKey, false);

        [Fact]
        public void PathsComeFromTheRegistryOrTheirDefaults()
        {
            string defaultRepository = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellavan Auditor", "Compression Service");
            Assert.Equal(defaultRepository, AgentConfigurator.AgentLocalRepository);
            Assert.Equal(Path.Combine(defaultRepository, "PersistentData"), AgentConfigurator.PersistentDataPath);
            Assert.Equal(9011, AgentConfigurator.DefaultHostPort);
            Assert.Null(AgentConfigurator.DefaultHostName);

            string repository = Path.Combine(Path.GetTempPath(), "agent-repo");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                key.SetValue("LocalRepository", repository);
                using (RegistryKey communication = key.CreateSubKey("Communication"))
                {
                    communication.SetValue("DefaultHostName", "host1");
                    communication.SetValue("DefaultHostPort", 9100, RegistryValueKind.DWord);
                }
            }

            Assert.Equal(repository, AgentConfigurator.AgentLocalRepository);
            Assert.Equal(Path.Combine(repository, "Config", "AgentConfig.xml"), AgentConfigurator.AgentConfigPath);
            Assert.Equal(Path.Combine(repository, "OperationData"), AgentConfigurator.OperationDataPath);
            Assert.Equal("host1", AgentConfigurator.DefaultHostName);
            Assert.Equal(9100, AgentConfigurator.DefaultHostPort);
        }
    }
}
