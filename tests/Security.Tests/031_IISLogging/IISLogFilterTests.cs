using System;
using System.IO;
using System.Linq;
using System.Net;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Examiners.IISLogging;
using Ellavan.ALE.Infrastructure;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.TerminalServicing;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleExaminers
{
    public class IISLogFilterTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-iis-" + Guid.NewGuid().ToString("N"));

        public IISLogFilterTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void ActiveSyncSignInsOfTheClientBecomeOneReasonPerDevice()
        {
            File.WriteAllLines(Path.Combine(dir, "u_ex261201.log"), new[]
            {
                "#Software: Microsoft Internet Information Services 10.0",
                "#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) sc-status",
                "2026-12-01 10:00:00 127.0.0.1 POST /Microsoft-Server-ActiveSync/login Cmd=Sync&DeviceId=ABC123&DeviceType=iPhone 443 CORP\\alice 127.0.0.9 Apple-iPhone/1501 302",
                "2026-12-01 10:05:00 127.0.0.1 POST /Microsoft-Server-ActiveSync/login Cmd=Sync&DeviceId=ABC123&DeviceType=iPhone 443 alice@corp.local 127.0.0.9 Apple-iPhone/1501 302",
                "2026-12-01 10:06:00 127.0.0.1 POST /Microsoft-Server-ActiveSync/login Cmd=Sync&DeviceId=XYZ&DeviceType=Android 443 CORP\\bob 127.0.0.8 Android/9 302",
                "2026-12-01 10:07:00 127.0.0.1 POST /Microsoft-Server-ActiveSync/Sync Cmd=Sync&DeviceId=ABC123&DeviceType=iPhone 443 CORP\\alice 127.0.0.9 Apple-iPhone/1501 200"
            });
            var container = new WindsorContainer();
            container.Register(Component.For<ILogManager>().Instance(new IisLogManager(null, null)));
            container.Install(new InfrastructureInstaller(), new IISLoggingInstallers());
            var reader = container.Resolve<IItemsReader<IISLogRecordData>>(new Castle.MicroKernel.Arguments { { "localLogsDirectory", dir }, { "requiredDeleteFolder", false } });
            var context = new TestComputerContext
            {
                TargetComputer = new Computer("mail1", PlatformName.Windows, ComputerRole.Exchange | ComputerRole.MemberServer),
                Manager = new TestComputerManager().With(reader.GetAllItems().ToArray())
            };
            var device = container.ResolveAll<IExaminer>().Single(e => e.GetType().Name == "DeviceLogFilter");

            var reason = Assert.Single(device.Examine(context));

            Assert.Equal(IPAddress.Parse("127.0.0.9"), reason.Workstation.Addresses.Single());
            var problem = Assert.Single(reason.Issues);
            Assert.Contains("iPhone", problem.Text);
        }

        [Fact]
        public void ALineShorterThanItsHeaderStopsTheRead()
        {
            File.WriteAllLines(Path.Combine(dir, "u_ex261202.log"), new[]
            {
                "#Fields: date time cs-method cs-uri-stem cs-username c-ip cs(User-Agent) sc-status",
                "2026-12-02 10:00:00 GET /owa"
            });
            var container = new WindsorContainer();
            container.Install(new InfrastructureInstaller(), new IISLoggingInstallers());
            var reader = container.Resolve<IItemsReader<IISLogRecordData>>(new Castle.MicroKernel.Arguments { { "localLogsDirectory", dir }, { "requiredDeleteFolder", false } });

            Assert.Throws<Ellavan.ALE.Infrastructure.API.Services.ServiceException>(() => reader.GetAllItems().ToList());
        }
    }
}
