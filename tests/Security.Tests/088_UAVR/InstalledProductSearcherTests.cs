using System;
using System.Linq;
using Microsoft.Win32;
using UAVR.Common.InstalledProductsSearcher;
using Xunit;

namespace Security.Tests.UavrCommon
{
    /// <summary>
    /// Writes one product under the Uninstall key of Mono's file-backed registry and removes it afterwards.
    /// </summary>
    public class InstalledProductSearcherTests : IDisposable
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly string productCode = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        private readonly string displayName = "Test Product " + Guid.NewGuid().ToString("N");

        public InstalledProductSearcherTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallPath + "\\" + productCode))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("DisplayVersion", "2.6.1.7");
            }
        }

        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(UninstallPath + "\\" + productCode, false);

        [Fact]
        public void LocalSearcherFindsAnInstalledProductByDisplayName()
        {
            IInstalledProductSearcher searcher = new InstalledProductSearcherFactory().MakeSearcher(Environment.MachineName);

            ProductInfo product = searcher.Find(displayName.ToUpperInvariant());
            Assert.IsType<LocalInstalledProductSearcher>(searcher);
            Assert.Equal(productCode, product.ProductCode, ignoreCase: true);
            Assert.Equal("2.6.1.7", product.version);
            Assert.False(searcher.CheckIsInstalled(displayName + " Missing"));
        }

        [Fact]
        public void AMissingThirtyTwoBitBranchIsRecordedAsAnError()
        {
            IInstalledProductSearcher searcher = new LocalInstalledProductSearcher();

            Assert.True(searcher.CheckIsInstalled(displayName));
            Assert.True(searcher.HasError);
            Assert.Contains(searcher.Errors, e => e.Message.Contains(@"Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"));
        }

        [Fact]
        public void AnUnreadableRemoteRegistryFailsOnceThenListsNothing()
        {
            // Mono has no remote registry, so opening another machine's HKLM fails here.
            IInstalledProductSearcher searcher = new InstalledProductSearcherFactory().MakeSearcher("uavr-remote-host");

            Assert.IsType<RemoteInstalledProductSearcher>(searcher);
            Assert.Throws<ProductSearchException>(() => searcher.CheckIsInstalled(displayName));
            Assert.Empty(searcher.InstalledProducts);
        }
    }
}
