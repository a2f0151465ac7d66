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
    public class SuspiciousLogonExaminerTests
    {
        private static readonly Computer Workstation = new Computer("ws1");

        [Fact]
        public void KnownProcessFailuresAndAConcurrentSessionBecomeProblems()
        {
            const string apiPs = @"C:\Program Files\Api.Ps\Api.Ps.exe";
            var context = new TestComputerContext
            {
                TargetComputer = Workstation,
                FailedLogons = new[]
                {
                    AleEvents.FailedLogon(Workstation, apiPs, LogonType.Interactive, minute: 1),
                    AleEvents.FailedLogon(Workstation, apiPs, LogonType.Interactive, minute: 2),
                    AleEvents.FailedLogon(Workstation, @"D:\maint\maintenance.exe", LogonType.Unlock, CommonErrorCode.UserCurrentlyLockedOut, 3),
                    AleEvents.FailedLogon(Workstation, @"C:\Windows\notepad.exe", LogonType.Interactive)
                },
                Manager = new TestComputerManager().With(
                    new TerminalSession { SessionID = 4, UserName = "alice", DomainName = "CORP", ClientIPAddress = IPAddress.None },
                    new TerminalSession { SessionID = 5, UserName = "bob", DomainName = "CORP", ClientIPAddress = IPAddress.None })
            };

            var reason = Assert.Single(AleEvents.ExaminersOf(new HumanFactorInstallers()).Single().Examine(context));

            Assert.Same(Workstation, reason.Workstation);
            Assert.Equal(new[] { (int)ProblemSeverity.Error, (int)ProblemSeverity.Warning, (int)ProblemSeverity.Warning }, reason.Issues.Select(i => (int)i.Severity));
            Assert.StartsWith("2 ", reason.Issues.First().Text);
            Assert.Contains("4", reason.Issues.Last().Text);
        }

        [Fact]
        public void OtherProcessesAndSessionsWithAClientAddressGiveNoReason()
        {
            var context = new TestComputerContext
            {
                TargetComputer = Workstation,
                FailedLogons = new[] { AleEvents.FailedLogon(Workstation, @"C:\Windows\notepad.exe", LogonType.Interactive) },
                Manager = new TestComputerManager().With(
                    new TerminalSession { SessionID = 4, UserName = "alice", DomainName = "corp.local", ClientIPAddress = IPAddress.Loopback })
            };

            Assert.Empty(AleEvents.ExaminersOf(new HumanFactorInstallers()).Single().Examine(context));
        }
    }
}
