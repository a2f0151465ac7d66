using System;
using System.IO;
using EllaVan.CommonHelper;
using Ellavan.Common.DataPathResolver;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.CommonHelper
{
    /// <summary>
    /// Writes the Data360Dsp key in Mono's file-backed registry and removes it afterwards.
    /// </summary>
    [Collection("AuditCore store")]
    public class DataPathResolverTests : IDisposable
    {
        private const string KeyPath = @"SOFTWARE\Ellavan\Data360Dsp";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dp-" + Guid.NewGuid().ToString("N"));
        private string Base => Path.Combine(dir, "base");
        private string Logs => Path.Combine(dir, "logs");

        public DataPathResolverTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue(string.Empty, Base);
                key.SetValue(WellKnownDataPath.Logs, Logs);
            }
        }

        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);

        [Fact]
        public void RegistryValuesSetTheBaseAndRemapWholeSegments()
        {
            IDataPathResolver resolver = RegistryDataPathResolver.CreateInstance();

            Assert.Equal(Base, resolver.GetBaseDataPath());
            Assert.Equal(Path.Combine(Logs, "a"), resolver.ResolveDataPath(Path.Combine(WellKnownDataPath.Logs, "a")));
            Assert.Equal(Path.Combine(Base, WellKnownDataPath.ShortTerm), resolver.ResolveDataPath(WellKnownDataPath.ShortTerm));
            Assert.Equal(Path.Combine(Base, "LogsOld"), resolver.ResolveDataPath("LogsOld"));
        }

        [Fact]
        public void DefaultResolverKeepsEveryIdUnderItsBase()
        {
            DefaultDataPathResolver resolver = DefaultDataPathResolver.Instance;

            Assert.EndsWith(@"\Ellavan Auditor\Data360Dsp\", resolver.GetBaseDataPath());
            Assert.Equal(Path.Combine(resolver.GetBaseDataPath(), "Logs"), resolver.ResolveDataPath(Path.DirectorySeparatorChar + "Logs"));
            Assert.Equal(resolver.GetBaseDataPath(), resolver.ResolveDataPath(null));
        }

        [Fact]
        public void CollectorPathsGiveAProductsLogsAndShortTermFolders()
        {
            var provider = new CollectorPathsProvider(RegistryDataPathResolver.CreateInstance());
            var changeReporter = new Guid("22F49F32-3BA6-47ED-918C-8A82F298D660");

            Assert.Equal(Path.Combine(Base, "AD Change Reporter for Active Directory"), provider.GetLogsPath(changeReporter));
            Assert.Equal(Path.Combine(Base, "AD Change Reporter"), provider.GetShortTermPath(changeReporter));
            Assert.Null(provider.GetLogsPath(Guid.NewGuid()));
        }

        [Fact]
        public void TracingStartGetsTheWellKnownFoldersFromTheRegistry()
        {
            string logs = null, shortTerm = null;
            CollectorPathsProviderHelper.ExecuteAction(p =>
            {
                logs = p.GetLogsPath(Guid.Empty);
                shortTerm = p.GetShortTermPath(Guid.Empty);
            });

            Assert.Equal(Logs, logs);
            Assert.Equal(Path.Combine(Base, WellKnownDataPath.ShortTerm), shortTerm);
        }
    }
}
