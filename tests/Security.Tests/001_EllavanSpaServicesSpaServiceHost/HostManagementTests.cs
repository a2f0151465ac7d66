using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Services.SpaServiceHost;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Services;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.AuditCore;
using Xunit;
using CoreProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;

namespace Security.Tests.SpaServiceHost
{
    /// <summary>
    /// An item's state-in-time service (005's side): notes each collection it is asked to start.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class RecordingStateInTimeService : IStateInTimeService
    {
        public readonly List<SitConfiguration> Started = new List<SitConfiguration>();

        public void Ping() { }

        public LogEventLevel GetCollectStatusLevel() => LogEventLevel.None;

        public List<string> GetAvailableSnapshots() => new List<string>();

        public InstanceTaskStates GetTaskState() => InstanceTaskStates.NotStarted;

        public bool StartCollect(SitConfiguration configuration)
        {
            lock (Started) Started.Add(configuration);
            return true;
        }

        public bool CancelCollect() => true;
    }

    [Collection("AuditCore store")]
    public class HostManagementTests : StoreFolderTest
    {
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The item's provider config (the file 080 writes beside its configuration) names the
        /// test's service on net.tcp.
        /// </summary>
        internal static void WriteProviderConfig(string file, Type contract, string address)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><system.serviceModel>" +
                "<bindings><netTcpBinding><binding name=\"b\"><security mode=\"None\" /></binding></netTcpBinding></bindings>" +
                "<behaviors><endpointBehaviors><behavior name=\"e\" /></endpointBehaviors></behaviors>" +
                "<client><endpoint address=\"" + address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"b\" behaviorConfiguration=\"e\" contract=\"" + contract.FullName + "\" /></client>" +
                "</system.serviceModel></configuration>");
        }

        private static string RunClient(params string[] args)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assembly.Load("SpaManagementClient").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ForceCollectSitFromTheClientStartsTheItemsCollection()
        {
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "s1", ItemId = "item1", ItemValue = "center" })
            {
                FolderName = Guid.NewGuid().ToString("N"),
                DisplayName = "center",
                ServiceName = "SpaService_center"
            };
            var hostConfiguration = HostConfigurationManagerFactory.Create(Path.Combine(Dir, "Ellavan.Host.map"), new MonitorResourceLock());
            hostConfiguration.Create();
            hostConfiguration.TryAddItem(item.Key, item);

            string address = "net.tcp://127.0.0.1:" + FreePort() + "/sit";
            string configFolder = CoreProductConfigurationHelper.GetManagedObjectsConfigurationPath();
            string providerConfig = new ConfigurationManager(configFolder).GetProviderConfigFileName(item);
            WriteProviderConfig(providerConfig, typeof(IStateInTimeService), address);

            var service = new RecordingStateInTimeService();
            var sitHost = new System.ServiceModel.ServiceHost(service);
            sitHost.AddServiceEndpoint(typeof(IStateInTimeService), new NetTcpBinding(SecurityMode.None), address);
            sitHost.Open();
            // The host runs as the service does: in a domain whose configuration is SpaServiceHost.exe.config
            // (Mono resolves the service's behavior there).
            string bin = Path.GetDirectoryName(typeof(HostManagementService).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("SpaServiceHost", null, new AppDomainSetup
            {
                ApplicationBase = bin,
                ConfigurationFile = Path.Combine(bin, "SpaServiceHost.exe.config")
            });
            try
            {
                var host = (HostRunner)domain.CreateInstanceAndUnwrap(typeof(HostRunner).Assembly.FullName, typeof(HostRunner).FullName);
                host.Start(Path.Combine(Dir, "Ellavan.Host.map"));
                try
                {
                    string said = RunClient("ForceCollectSit", "s1", "center");

                    Assert.Contains(@"center\s1", said);
                    Assert.DoesNotContain("Exception", said);
                    Assert.Single(service.Started);
                    Assert.True(service.Started[0].AllFarm);

                    string usage = RunClient("ForceCollect");
                    Assert.StartsWith("Unsupported command: ForceCollect", usage);
                    Assert.Contains("ForceCollectSit [<SessionId> [<SpaCenterMachineName>]]", usage);
                }
                finally
                {
                    host.Stop();
                }
            }
            finally
            {
                AppDomain.Unload(domain);
                sitHost.Abort();
                Directory.Delete(Path.GetDirectoryName(providerConfig), true);
            }
        }
    }

    /// <summary>
    /// Starts the host as HostWindowsService does in service mode: its HostManagement endpoint and
    /// the service host proxy, joined by the command provider.
    /// </summary>
    public sealed class HostRunner : MarshalByRefObject
    {
        private CancellationTokenSource cancellation;
        private ServiceHostProxy proxy;
        private HostManagementService management;

        public void Start(string hostMapFile)
        {
            var hostConfiguration = HostConfigurationManagerFactory.Create(hostMapFile, new MonitorResourceLock());
            var commandProvider = new HostManagementCommandProvider();
            var events = new CreationPolicyAdapter<IEventLogWriter>(() => new Ellavan.Vma.Common.Logging.EventLogWrapper("Spa", "Ellavan Spa Application"));
            cancellation = new CancellationTokenSource();
            proxy = new ServiceHostProxy(hostConfiguration, events, events, new ServicePingConfiguration { Attempts = 1 },
                commandProvider, TimeSpan.FromMinutes(1), cancellation.Token);
            proxy.Open();
            management = new HostManagementService(new HostManagementParams(commandProvider));
            management.Open(TimeSpan.FromSeconds(5));
        }

        public void Stop()
        {
            management.Abort();
            cancellation.Cancel();
            proxy.Close(TimeSpan.FromSeconds(30));
            proxy.Dispose();
        }
    }
}
