using System;
using System.Linq;
using System.Net;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Examiners;
using Ellavan.ALE.Services.API.TerminalServicing;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleExaminers
{
    public class TerminalSessionExaminerTests
    {
        [Fact]
        public void TheClientsSessionsGiveOneReasonPerClientComputer()
        {
            var server = new Computer("rds1", PlatformName.Windows, ComputerRole.TsRemoteDesktopServer);
            var context = new TestComputerContext { TargetComputer = server };
            var ws7 = context.ExaminingContext.Domain.Forest is TestDomain domain ? domain.GetComputerByName("WS7") : null;
            context.FailedLogons = new[] { AleEvents.FailedLogon(ws7, @"C:\Windows\System32\rdpsas.exe", LogonType.RemoteInteractive) };
            context.Manager = new TestComputerManager().With(
                new TerminalSession { SessionID = 2, UserName = "alice", DomainName = "CORP", ClientName = "WS7", LoginTime = DateTime.UtcNow },
                new TerminalSession { SessionID = 3, UserName = "alice", DomainName = "corp.local", ClientName = "WS7", LoginTime = DateTime.UtcNow },
                new TerminalSession { SessionID = 6, UserName = "alice", DomainName = "OTHER", ClientName = "WS8" },
                new TerminalSession { SessionID = 7, UserName = "alice", DomainName = "CORP", ClientName = string.Empty, ClientIPAddress = IPAddress.Loopback });

            var reason = Assert.Single(AleEvents.ExaminersOf(new TerminalServerSessionInstallers()).Single().Examine(context));

            Assert.Same(ws7, reason.Workstation);
            Assert.Equal(2, reason.Issues.Count);
            Assert.All(reason.Issues, i => Assert.Equal((int)ProblemSeverity.Information, (int)i.Severity));
            Assert.Single(reason.Events);
        }
    }
}
