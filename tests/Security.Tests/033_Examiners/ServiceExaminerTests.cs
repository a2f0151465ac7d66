using System.Linq;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Examiners;
using Ellavan.ALE.Examiners.Servicing;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleExaminers
{
    public class ServiceExaminerTests
    {
        [Fact]
        public void ServicesRunningAsTheClientBecomeProblemsBySeverityOfTheirState()
        {
            var context = new TestComputerContext
            {
                TargetComputer = new Computer("ws1"),
                Manager = new TestComputerManager().With(
                    new Service { DisplayName = "Backup", LogOnUserName = @"CORP\alice", StartType = StartType.AutoStart, CurrentState = ServiceState.Stopped },
                    new Service { DisplayName = "Sync", LogOnUserName = "alice@corp.local", CurrentState = ServiceState.Running },
                    new Service { DisplayName = "Agent", LogOnUserName = @"corp.local\ALICE", CurrentState = ServiceState.Stopped },
                    new Service { DisplayName = "Spooler", LogOnUserName = "LocalSystem", CurrentState = ServiceState.Running })
            };

            var reason = Assert.Single(AleEvents.ExaminersOf(new WindowsServiceInstallers()).Single().Examine(context));

            Assert.Equal(new[] { "Backup", "Sync", "Agent" }, reason.Issues.Select(i => i.Text));
            Assert.Equal(new[] { (int)ProblemSeverity.Severe, (int)ProblemSeverity.Information, (int)ProblemSeverity.Mild }, reason.Issues.Select(i => (int)i.Severity));
        }
    }
}
