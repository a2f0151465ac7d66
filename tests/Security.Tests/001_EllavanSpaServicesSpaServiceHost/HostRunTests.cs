using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Services.SpaServiceHost;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Security.Tests.SpaCoreCommonConfigurations;
using Security.Tests.VmaCommon;
using Xunit;

namespace Security.Tests.SpaServiceHost
{
    /// <summary>
    /// The host as the console mode runs it (ServiceHostProxy over the store of farm1, its SPA
    /// collector and its scope item; no licence stored), with the store's SMTP settings naming a
    /// listener on loopback.
    /// </summary>
    [Collection("AuditCore store")]
    public class HostRunTests : SpaStore
    {
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        private void RunHost(Action run, bool withItem = false)
        {
            string configurationFolder = null;
            // The host keeps its health in the product's configuration folder: each run starts without it.
            string hostHealth = Ellavan.Spa.Common.Core.HostHealth.HostHealthDataProviderFactory.GetDefaultFileName(
                Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
            File.Delete(hostHealth);
            using (IACNode root = ManagedObject.GetParent().GetParent())
            {
                IACNode smtp = root.AddChild("Common").AddChild("SmtpSettings");
                smtp.SetAttribute("SmtpServer", "127.0.0.1");
                smtp.SetAttribute("SmtpPort", Smtp.Port);
                smtp.SetAttribute("SmtpFromAddress", "auditor@example.com");
            }
            Store();
            using (var licences = ACNodeFactory.CreateNode("LicenseCounters"))
                Server.Store(licences, EnumStoreMode.esmReplace);
            StartUtils.Init();
            var hostConfiguration = HostConfigurationManagerFactory.Create(Path.Combine(Dir, "Ellavan.Host.map"), new MonitorResourceLock());
            hostConfiguration.Create();
            if (withItem)
            {
                // The item an earlier synchronization added: its container's daily collection is due at start.
                var item = new SpaServiceConfiguration(new Ellavan.Vma.Common.Configurations.Host.HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url })
                {
                    FolderName = Guid.NewGuid().ToString("N"),
                    ServiceName = "SpaService_ca.example"
                };
                hostConfiguration.TryAddItem(item.Key, item);
                using (var farm = Farm())
                    configurationFolder = Path.GetDirectoryName(new ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath())
                        .CreateItemConfiguration(farm, item, new NoLockPolicy()).ProviderConfigFile);
            }
            var events = new CreationPolicyAdapter<IEventLogWriter>(() => new Ellavan.Vma.Common.Logging.EventLogWrapper("Spa", "Ellavan Spa Application"));
            using (var cancellation = new Ellavan.Spa.Common.CancellationTokenSource())
            using (var proxy = new ServiceHostProxy(hostConfiguration, events, events, new ServicePingConfiguration { Attempts = 1 },
                (IHostManagementCommandProvider)null, TimeSpan.FromMinutes(1), cancellation.Token))
            {
                proxy.Open();
                try
                {
                    run();
                }
                finally
                {
                    cancellation.Cancel();
                    proxy.Close(TimeSpan.FromSeconds(30));
                    if (configurationFolder != null)
                        Directory.Delete(configurationFolder, true);
                    File.Delete(hostHealth);
                }
            }
        }

        private readonly NotificationTests.SmtpListener Smtp = new NotificationTests.SmtpListener();

        private string StatusPath => StatusesRoot.Name + "/" + SpaCollectorNode.Name + "/farm1";

        [Fact]
        public void TheContainersStatusIsWrittenToItsCollectorStatusNode()
        {
            RunHost(() =>
            {
                // The item's service does not answer (005 is not running): its health summary holds
                // that error, so the container and the item come to be in error.
                Assert.True(WaitFor(() =>
                {
                    using (IACNode node = Server.RetrieveByPathIfExists(StatusPath))
                        return node != null && node.GetAttributeString(StatusesRoot.State) == "Error";
                }));
                using (IACNode status = Server.RetrieveByPath(StatusPath))
                {
                    Assert.NotNull(status.GetAttributeString(StatusesRoot.Time, null));
                    using (IACNode item = status.GetChildByName(StatusesRoot.Items).GetChildByName("item1"))
                        Assert.Equal("Error", item.GetAttributeString(StatusesRoot.State));
                }
            }, withItem: true);
        }

        [Fact]
        public void TheDailyCollectionOfAContainerWithoutALicenceMailsTheLicenceExpiredReport()
        {
            RunHost(() =>
            {
                Assert.True(WaitFor(() => { lock (Smtp.Messages) return Smtp.Messages.Count > 0; }));
                string mail;
                lock (Smtp.Messages) mail = Smtp.Messages.First();
                Assert.Contains("admin@example.com", mail);
                Assert.True(WaitFor(() => { using (IACNode node = Server.RetrieveByPath(StatusPath)) return node.GetAttributeString(StatusesRoot.LastDataCollectionTime, null) != null; }));
            }, withItem: true);
        }
    }
}
