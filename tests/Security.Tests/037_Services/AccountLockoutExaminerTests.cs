using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Examiners;
using Ellavan.ALE.Examiners.Servicing;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.Examining;
using Ellavan.ALE.Services.Network;
using Security.Tests.AleInfrastructure;
using Xunit;

namespace Security.Tests.AleServices
{
    [Collection("ALE logging")]
    public class AccountLockoutExaminerTests
    {
        private sealed class EventQuery : IAccountEventQuery
        {
            public Dictionary<Computer, IReadOnlyCollection<AccountEvent>> Events = new Dictionary<Computer, IReadOnlyCollection<AccountEvent>>();
            public IEnumerable<FailedLogonEvent> QueryFailedLogonEvents(IDomain domain, User user, Computer computer, CancellationToken token) => new FailedLogonEvent[0];
            public IReadOnlyDictionary<Computer, IReadOnlyCollection<AccountEvent>> QueryAccountEvents(IDomain domain, User user, CancellationToken token) => Events;
        }

        private sealed class Network : INetworkManager
        {
            public HashSet<Computer> Reachable = new HashSet<Computer>();
            public IPHostEntry GetHostEntry(string hostNameOrAddress) => throw new NotSupportedException();
            public string GetHostName() => "ale-host";
            public bool CheckConnection(IPAddress ipAddress) => false;
            public bool CheckConnection(Computer computer) => Reachable.Contains(computer);
            public bool CheckConnection() => true;
        }

        private sealed class Managers : IComputerManagerCreator
        {
            public Dictionary<Computer, IComputerManager> ByComputer = new Dictionary<Computer, IComputerManager>();
            public IComputerManager Create(ExaminingContext context, Computer computer) => ByComputer[computer];
            public void Release(object objectForRelease) { }
        }

        private sealed class Builders : IExaminingBuilderFactory
        {
            public Func<ExaminingContext, IExaminingBuilder> Create;
            public IExaminingBuilder CreateBuilder(ExaminingContext context) => Create(context);
            public void Release(object objectForRelease) { }
        }

        private sealed class Progress : IProgressIndicator
        {
            public bool IsIndeterminate { get; set; } = true;
            public double ProgressValue { get; private set; }
            public void AddProgress(double addition) => ProgressValue += addition;
            public void Complete() { }
            public void Clear() { }
        }

        private sealed class Inline : IWorkItemsExecutor
        {
            public IReadOnlyCollection<T> ExecuteWorkItems<T>(IEnumerable<Func<T>> workItems, CancellationToken token) => workItems.Select(w => w()).ToList();
        }

        private static AccountLockoutExaminer NewExaminer(ExaminingContext context, EventQuery events, Network network, Managers managers, TestSettings settings, Progress progress)
        {
            var examiners = AleEvents.ExaminersOf(new WindowsServiceInstallers());
            var scopes = new LogScopeProvider();
            var builders = new Builders
            {
                Create = c => new ComputerExaminerBuilder(c, events, network, managers, scopes, new Inline(), examiners, settings)
            };
            return new AccountLockoutExaminer(context, builders, progress, scopes, new Inline(), network, settings);
        }

        [Fact]
        public void InvestigateLockoutSkipsAddressesAndReportsComputersItCannotReach()
        {
            var context = TestDomain.NewContext();
            var domain = (TestDomain)context.Domain;
            var unreachable = domain.GetComputerByName("ws2");
            var byAddress = domain.GetComputerByIP(IPAddress.Parse("127.0.0.2"));
            var events = new EventQuery();
            events.Events[domain.GetComputerByName("dc1")] = new AccountEvent[] { AleEvents.Lockout(unreachable), AleEvents.Lockout(byAddress) };
            var progress = new Progress();

            LockoutExaminingResult result;
            using (var examiner = NewExaminer(context, events, new Network(), new Managers(), new TestSettings { SkipUnknownIPs = true }, progress))
                result = examiner.InvestigateLockout();

            Assert.Same(byAddress, Assert.Single(result.SkippedComputers));
            var failed = Assert.IsType<FailedExaminationReason>(Assert.Single(result.Reasons));
            Assert.Same(unreachable, failed.Workstation);
            Assert.Equal("Can't connect to computer", failed.Description);
            Assert.True(progress.IsIndeterminate);
        }

        [Fact]
        public void AReachableWorkstationIsExaminedByThePlugInsUntilTheHiddenNounOfTheResultLine()
        {
            var context = TestDomain.NewContext();
            var domain = (TestDomain)context.Domain;
            var reachable = domain.GetComputerByName("ws1");
            var events = new EventQuery();
            events.Events[domain.GetComputerByName("dc1")] = new AccountEvent[] { AleEvents.Lockout(reachable) };
            var managers = new Managers();
            var manager = new TestComputerManager().With(
                new Service { DisplayName = "Backup", LogOnUserName = @"CORP\alice", StartType = StartType.AutoStart, CurrentState = ServiceState.Stopped });
            managers.ByComputer[reachable] = manager;
            var progress = new Progress();

            using (var examiner = NewExaminer(context, events, new Network { Reachable = { reachable } }, managers, new TestSettings(), progress))
            {
                // The services plug-in has run when the count line needs the noun that is a hidden
                // string here (its id is no word to make plural).
                var error = Assert.Throws<ArgumentException>(() => examiner.InvestigateLockout());
                Assert.Contains("noun", error.Message);
            }

            Assert.Equal(1, manager.Queries);
            Assert.False(progress.IsIndeterminate);
        }

        [Fact]
        public void WithoutLockoutEventsNothingIsExamined()
        {
            var context = TestDomain.NewContext();
            var events = new EventQuery();
            events.Events[((TestDomain)context.Domain).GetComputerByName("dc1")] = new AccountEvent[0];
            var settings = new TestSettings();
            var builders = new Builders
            {
                Create = c => new ComputerExaminerBuilder(c, events, new Network(), new Managers(), new LogScopeProvider(), new Inline(), new Ellavan.ALE.Services.API.Examining.IExaminer[0], settings)
            };

            using (var examiner = new AccountLockoutExaminer(context, builders, new Progress(), new LogScopeProvider(), new Inline(), new Network(), settings))
            {
                var result = examiner.InvestigateLockout();
                Assert.Empty(result.Reasons);
                Assert.Empty(result.SkippedComputers);
            }
        }
    }
}
