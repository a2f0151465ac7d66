using System.IO;
using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Examiners;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleExaminers
{
    public class FailedLogonExaminerTests
    {
        private static readonly Computer Server = new Computer("srv1", PlatformName.Windows, ComputerRole.MemberServer);

        [Fact]
        public void TheServersOwnFailedLogonsBecomeOneProblemPerProcessExceptTheShell()
        {
            var manager = new TestComputerManager();
            // The shell's path as the examiner builds it from the system drive on this platform.
            var explorer = Path.Combine(manager.OSDrive, @"Windows\explorer.exe");
            var context = new TestComputerContext
            {
                TargetComputer = Server,
                Manager = manager,
                FailedLogons = new[]
                {
                    AleEvents.FailedLogon(Server, explorer, LogonType.Interactive),
                    AleEvents.FailedLogon(Server, @"C:\Tools\backup.exe", LogonType.Interactive),
                    AleEvents.FailedLogon(Server, @"C:\Tools\backup.exe", LogonType.Interactive, minute: 1),
                    AleEvents.FailedLogon(new Computer("ws9"), @"C:\Other\remote.exe", LogonType.RemoteInteractive)
                },
                ServerEvents = new[] { AleEvents.FailedLogon(Server, @"C:\Svc\agent.exe", LogonType.Service) }
            };
            var examiner = AleEvents.ExaminersOf(new ApplicationInstallers()).Single();

            var reason = Assert.Single(examiner.Examine(context));

            Assert.Equal(examiner.Title, reason.Description);
            Assert.Same(Server, reason.Workstation);
            Assert.Equal(new[] { @"C:\Tools\backup.exe", @"C:\Svc\agent.exe" }, reason.Issues.Select(i => i.Text));
            Assert.All(reason.Issues, i => Assert.Equal((int)ProblemSeverity.Medium, (int)i.Severity));
        }

        [Fact]
        public void WithoutFailedLogonsThereIsNoReason()
        {
            var context = new TestComputerContext { TargetComputer = Server, Manager = new TestComputerManager { AuditPolicy = new AuditPolicy { Logon = AuditEventOption.Success } } };

            Assert.Empty(AleEvents.ExaminersOf(new ApplicationInstallers()).Single().Examine(context));
        }
    }
}
