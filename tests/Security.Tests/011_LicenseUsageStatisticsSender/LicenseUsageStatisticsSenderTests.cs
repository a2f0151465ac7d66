using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using Microsoft.Win32;
using MspServerStub;
using Security.Tests.ChangeReporterConfigurator;
using Xunit;

namespace Security.Tests.LicenseUsageStatisticsSender
{
    /// <summary>
    /// The sender as it is started: its program in a process of its own, on the configuration store
    /// of the test, with the MSP address and DisableSending=False (no random wait) under the
    /// console's key and the event log in the test's folder.
    /// </summary>
    public abstract class SenderRun : ConfiguratorStore, IDisposable
    {
        protected const string AddressValueName = "-1284993929"; // the hidden-string id ReportSender reads the address under

        protected readonly string Received;

        protected SenderRun()
        {
            Received = Path.Combine(Dir, "received");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Dir, "eventlog"));
            Registry.LocalMachine.DeleteSubKeyTree(ConsoleRegistryAccessor.ConsoleKeyPath, false);
            ConsoleRegistryAccessor.SetValue("DisableSending", "False");
        }

        public new void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ConsoleRegistryAccessor.ConsoleKeyPath, false);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            base.Dispose();
        }

        protected static string Exe(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        /// <summary>
        /// Runs a program to its end; its traces come back through Mono's console trace listener.
        /// </summary>
        protected static int Run(string exe, out string output, out string traces)
        {
            var start = new ProcessStartInfo(Exe(exe))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                traces = error.Result;
                return process.ExitCode;
            }
        }

        protected string Traces;

        protected int RunSender() => Run("Ellavan.PELVEVO.LicenseUsageStatisticsSender.exe", out _, out Traces);

        protected void StoreWatchdogNode()
        {
            using (IACNode settings = ACNodeFactory.CreateNode("SystemSettings"))
            {
                settings.AddChild("PELVEVOAssociatedProducts").AddChild("IHL");
                settings.AddChild("InstallIdentity").SetAttribute("InstallIdentificator", "install-1");
                Server.Store(settings, EnumStoreMode.esmUpdate);
            }
        }

        protected void StoreNoLicences()
        {
            using (IACNode counters = ACNodeFactory.CreateNode("LicenseCounters"))
                Server.Store(counters, EnumStoreMode.esmReplace);
            using (IACNode usage = ACNodeFactory.CreateNode("LicenseUsage"))
                Server.Store(usage, EnumStoreMode.esmReplace);
        }

        protected string LastActivityTime()
        {
            using (IACNode ihl = Server.RetrieveByPath("SystemSettings/PELVEVOAssociatedProducts/IHL"))
                return ihl.GetAttributeString("LAST_ACTIVITY_TIME", null);
        }
    }

    [Collection("AuditCore store")]
    public class LicenseUsageStatisticsSenderTests : SenderRun
    {
        static readonly Guid ExchangeOnline = new Guid("15D74181-EE37-448A-AE6B-30B954E2B8A2"); // a system with whitelisted counters

        static void AddUsage(IACNode system, string scope, string counterName, int count, int excluded)
        {
            IACNode counter = system.AddChild(scope).AddChild("Counter");
            counter.SetAttribute("CounterName", counterName);
            counter.SetAttribute("LicenseCount", count);
            counter.SetAttribute("ExcludeCount", excluded);
        }

        void StoreLicences(Guid otherSystem)
        {
            using (IACNode counters = ACNodeFactory.CreateNode("LicenseCounters"))
                Server.Store(counters, EnumStoreMode.esmReplace);
            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                foreach (Guid system in new[] { ExchangeOnline, otherSystem })
                {
                    configurator.GetLicensesService().Add(new LicenseInfo
                    {
                        AuditedSystem = system,
                        CounterName = "Mailboxes",
                        CompanyName = "Example Ltd",
                        Type = LicenseInfo.LicenseType.Enterprise,
                        ExpirationDate = new DateTime(2027, 3, 1),
                        MaintenanceExpirationDate = new DateTime(2027, 4, 1),
                        LicenseCount = 100,
                        Version = new Version(5, 3),
                        IssuedAt = new DateTime(2026, 3, 1),
                    });
                }
            }
            using (IACNode usage = ACNodeFactory.CreateNode("LicenseUsage"))
            {
                IACNode exchange = usage.AddChild(ExchangeOnline.ToString());
                AddUsage(exchange, Guid.NewGuid().ToString(), "Exchange Online", 10, 1);
                AddUsage(exchange, Guid.NewGuid().ToString(), "Exchange Online", 5, 2);
                AddUsage(exchange, Guid.NewGuid().ToString(), "Public folders", 7, 0);
                Server.Store(usage, EnumStoreMode.esmReplace);
            }
        }

        [Fact]
        public void SendsTheLicenceUsageAndActiveSystemsAndClearsTheFailureDate()
        {
            Guid otherSystem = Guid.NewGuid(), container = Guid.NewGuid();
            StoreLicences(otherSystem);
            IACNode mo = Configuration.GetChildByName("ManagedObjects").AddChild(container.ToString());
            mo.SetAttribute("Name", "Head office");
            IACNode systems = mo.AddChild("AuditedSystems");
            systems.AddChild(ExchangeOnline.ToString()).AddChild("ScopeItems");
            systems.AddChild(otherSystem.ToString()).AddChild("ScopeItems");
            StoreConfiguration();
            StoreWatchdogNode();
            using (IACNode msp = ACNodeFactory.CreateNode("SystemSettings"))
            {
                msp.AddChild("PELVEVOAssociatedProducts").AddChild("MSP").SetAttribute("CustomInstanceIdentificator", "customer-7");
                Server.Store(msp, EnumStoreMode.esmUpdate);
            }
            ConsoleRegistryAccessor.SetValue("SendStatisticRegisteredDate", DateTime.Now.AddDays(-1).ToShortDateString());

            using (var server = new MspServer(Received))
            {
                ConsoleRegistryAccessor.SetValue(AddressValueName, server.Url);
                Assert.Equal(0, RunSender());
            }

            Assert.True(Directory.GetFiles(Received).Length > 0, Traces);
            XElement report = XElement.Load(Assert.Single(Directory.GetFiles(Received)));
            Assert.Equal("3.0", (string)report.Element("Version"));
            Assert.Equal("install-1", (string)report.Element("EllavanAuditorInstanceIdentificator"));
            Assert.Equal("customer-7", (string)report.Element("CustomInstanceIdentificator"));
            Assert.Equal(new[] { ExchangeOnline.ToString(), otherSystem.ToString() }.OrderBy(s => s),
                report.Element("ActiveApplications").Elements("Application").Select(a => a.Value).OrderBy(s => s));
            List<XElement> licences = report.Element("Licenses").Elements("LicenseUsageInformation").ToList();
            Assert.Equal(2, licences.Count);
            // Same-named counters are summed and only whitelisted ones sent; a system without a
            // whitelist sends its licence alone.
            XElement exchange = licences.Single(l => (string)l.Element("AuditedSystemIdentificator") == ExchangeOnline.ToString());
            Assert.Equal("Enterprise", (string)exchange.Element("LicenseType"));
            Assert.Equal("Example Ltd", (string)exchange.Element("LicenseName"));
            Assert.Equal(100, (int)exchange.Element("LicenseCount"));
            Assert.Equal(15, (int)exchange.Element("UsedLicenses"));
            Assert.Equal(3, (int)exchange.Element("ServiceAccountCount"));
            Assert.Equal("2027-03-01T00:00:00", (string)exchange.Element("LicenseExpirationDate"));
            XElement other = licences.Single(l => (string)l.Element("AuditedSystemIdentificator") == otherSystem.ToString());
            Assert.Equal(0, (int)other.Element("UsedLicenses"));

            Assert.True(DateTime.UtcNow - IsoDateTimeParser.Parse(LastActivityTime()).ToUniversalTime() < TimeSpan.FromMinutes(5));
            Assert.False(ConsoleRegistryAccessor.TryGetValue("SendStatisticRegisteredDate", out string _));
        }

        [Fact]
        public void AFailedSendStoresTheDateAndAfterTwoDaysLogsEvent2222()
        {
            StoreWatchdogNode();
            StoreNoLicences();
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            ConsoleRegistryAccessor.SetValue(AddressValueName, "http://127.0.0.1:" + port + "/");

            Assert.Equal(0, RunSender());
            Assert.True(ConsoleRegistryAccessor.TryGetValue("SendStatisticRegisteredDate", out string first));
            Assert.Equal(DateTime.Now.ToShortDateString(), first);
            Assert.Empty(Entries());

            // Two calendar days after the first failure it still waits; the third logs the event.
            ConsoleRegistryAccessor.SetValue("SendStatisticRegisteredDate", DateTime.Now.AddDays(-2).ToShortDateString());
            Assert.Equal(0, RunSender());
            Assert.Empty(Entries());

            ConsoleRegistryAccessor.SetValue("SendStatisticRegisteredDate", DateTime.Now.AddDays(-3).ToShortDateString());
            Assert.Equal(0, RunSender());
            EventLogEntry entry = Assert.Single(Entries());
            Assert.Equal(2222, entry.InstanceId);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
            Assert.Contains("https://statistics.example.com", entry.ReplacementStrings.Single());
        }

        static List<EventLogEntry> Entries()
        {
            if (!EventLog.Exists("Application"))
                return new List<EventLogEntry>();
            using (var log = new EventLog("Application"))
                return log.Entries.Cast<EventLogEntry>().ToList();
        }

        [Fact]
        public void WithoutTheWatchdogNodeMainTracesTheErrorAndEnds()
        {
            Assert.Equal(0, RunSender());
            Assert.Contains("Error: 0 : Ellavan.AuditCore.Hrx", Traces);
            Assert.Contains("at WatchdogSignal..ctor", Traces);
            Assert.EndsWith("The watchdog manager thread has stopped.", Traces.Trim());
        }

        [Fact]
        public void TheProcessLauncherStartsAnotherCopy()
        {
            StoreWatchdogNode();
            StoreNoLicences();
            using (var server = new MspServer(Received))
            {
                ConsoleRegistryAccessor.SetValue(AddressValueName, server.Url);

                MspLicenseUsageStatisticsProcessLauncher.Start();

                // The copy runs the whole program: its watchdog stamps the node and its report arrives.
                for (int i = 0; i < 300 && Directory.GetFiles(Received).Length == 0; i++)
                    Thread.Sleep(100);
                Assert.NotEmpty(Directory.GetFiles(Received));
                Assert.NotNull(LastActivityTime());
                Thread.Sleep(1000);
            }
        }
    }
}
