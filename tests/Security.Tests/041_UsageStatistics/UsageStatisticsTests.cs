using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.UsageStatistics.Entities;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using Security.Tests.AleInfrastructure;
using Xunit;

namespace Security.Tests.AleUsageStatistics
{
    public class UsageStatisticsTests
    {
        internal static readonly DateTime Week = new DateTime(2026, 11, 30);
        private readonly ListStatisticsContext context = new ListStatisticsContext();
        private readonly TestEnvironment environment = new TestEnvironment();

        // Three investigations in the week (alice twice, bob once) and one after it, with their origins.
        internal static void StoreWeek(ListStatisticsContext context)
        {
            var ws01 = Computer(context, 1, "ws01", "Windows 10", ComputerRole.Workstation);
            var ws02 = Computer(context, 2, "ws02", "Windows 10", ComputerRole.Workstation);
            var dc1 = Computer(context, 3, "dc1", "Windows Server 2019", ComputerRole.Domain | ComputerRole.CA);
            var alice1 = Investigation(context, 1, "S-1-5-21-1", 60, 3, Week.AddDays(1));
            var alice2 = Investigation(context, 2, "S-1-5-21-1", 120, 5, Week.AddDays(2));
            var bob = Investigation(context, 3, "S-1-5-21-2", 30, 1, Week.AddDays(7));
            var later = Investigation(context, 4, "S-1-5-21-3", 900, 9, Week.AddDays(8));
            Origin(context, alice1, ws01, StatisticsOriginType.ActiveDirectory, ProblemSeverity.Low);
            Origin(context, alice1, ws01, StatisticsOriginType.ActiveDirectory, ProblemSeverity.High);
            Origin(context, alice2, dc1, StatisticsOriginType.Exchange, ProblemSeverity.Medium);
            Origin(context, alice2, dc1, StatisticsOriginType.System, ProblemSeverity.High);
            Origin(context, bob, ws02, StatisticsOriginType.ActiveDirectory, ProblemSeverity.Low);
            Origin(context, later, dc1, StatisticsOriginType.Exchange, ProblemSeverity.High);
        }

        private static StatisticsComputer Computer(ListStatisticsContext context, int id, string name, string os, ComputerRole role) =>
            context.Computers.Add(new StatisticsComputer { Id = id, HostName = name, OSVersion = os, Role = role });

        private static StatisticsInvestigation Investigation(ListStatisticsContext context, int id, string sid, double duration, byte days, DateTime end) =>
            context.Investigations.Add(new StatisticsInvestigation { Id = id, UserSid = sid, Duration = duration, DaysRange = days, EndDate = end });

        private static void Origin(ListStatisticsContext context, StatisticsInvestigation investigation, StatisticsComputer computer, StatisticsOriginType type, ProblemSeverity severity) =>
            context.Origins.Add(new StatisticsOrigin { Investigation = investigation, InvestigationId = investigation.Id, Computer = computer, ComputerId = computer.Id, Type = type, Severity = severity });

        [Fact]
        public void TheWeeksSummaryCountsItsInvestigationsUsersDurationsSeveritiesAndRoles()
        {
            StoreWeek(context);

            var summary = new UsageStatisticsService(context, environment).BuildSummary(Week);

            Assert.Equal("Test OS", summary.GetTitle());
            Assert.Equal(3, summary.GetPageCount());
            Assert.Equal(2, summary.GetErrorCount());
            Assert.Equal(70, summary.GetAverageLatency());
            Assert.Equal(3, summary.GetMaxLatency());
            // Per user and origin type its most severe problem; System origins are left out.
            var severities = summary.GetSeverityCounts();
            Assert.Equal(new[] { StatisticsOriginType.ActiveDirectory, StatisticsOriginType.Exchange }, severities.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(1, severities[StatisticsOriginType.ActiveDirectory][ProblemSeverity.High]);
            Assert.Equal(1, severities[StatisticsOriginType.ActiveDirectory][ProblemSeverity.Low]);
            Assert.Equal(1, severities[StatisticsOriginType.Exchange][ProblemSeverity.Medium]);
            // dc1 twice in alice's second investigation counts once.
            Assert.Equal(1, summary.GetRoleCounts()[ComputerRole.Domain]);
            Assert.Equal(1, summary.GetRoleCounts()[ComputerRole.CA]);
        }

        [Theory]
        [InlineData(0, 7, true)]
        [InlineData(2, 6, false)]   // the start is left out: alice's second ends on day 2
        [InlineData(9, 16, false)]
        public void AnInvestigationEndingInTheRangeOverlapsIt(int from, int to, bool overlapping)
        {
            StoreWeek(context);
            context.Investigations.Remove(context.Investigations.Single(i => i.Id == 3));

            Assert.Equal(overlapping, new UsageStatisticsService(context, environment).IsOverlapping(Week.AddDays(from), Week.AddDays(to)));
        }

        [Fact]
        public void TheCountersCountEveryStoredComputerByOSAndRole()
        {
            StoreWeek(context);

            var counters = new UsageStatisticsService(context, environment).CreateDateRangeQuery();

            Assert.Equal(new Dictionary<string, int> { ["Windows 10"] = 2, ["Windows Server 2019"] = 1 }, counters.GetCountsByName());
            Assert.Equal(new Dictionary<ComputerRole, int> { [ComputerRole.Domain] = 1, [ComputerRole.CA] = 1 }, counters.GetCountsByRole());
        }

        [Fact]
        public void AnOriginTitleTheParserDoesNotKnowIsRefused()
        {
            Assert.Equal(StatisticsOriginType.ActiveDirectory, OriginTypeParser.ParseOriginType("Active Directory"));
            Assert.Throws<ArgumentException>(() => OriginTypeParser.ParseOriginType("Mapped drive"));
        }

        [Fact]
        public async Task AFinishedExaminationIsStoredWithItsOriginsComputersAndTheForestsId()
        {
            var holder = new TestStateHolder(ExaminedResult);
            var service = new LockoutStatisticsService(context, holder, new TestSettings { UsageStatistics = true, ExaminingDaysRange = 3 },
                new StatisticsSettingsStore(context, environment), new ComputerHandlerSelector(holder));

            await holder.ExamineCommand.ExecuteAsync();
            await Storing(service);

            var investigation = context.Investigations.Single();
            Assert.Equal(TestStateHolder.Alice.Sid.Value, investigation.UserSid);
            Assert.Equal(3, investigation.DaysRange);
            Assert.Equal(new[] { "dc1", "ws01" }, context.Computers.Select(c => c.HostName).OrderBy(n => n));
            var origin = context.Origins.Single();
            Assert.Equal(("Saved password", StatisticsOriginType.ActiveDirectory, "ws01"), (origin.Message, origin.Type, origin.Computer.HostName));
            Assert.Equal(TestStateHolder.ForestId.ToString(), context.StatisticsSettings.Single(s => s.Name == "UniqueOrganizationalId").Value);
        }

        [Fact]
        public async Task AFailedExaminationStoresNothing()
        {
            var holder = new TestStateHolder(() => throw new InvalidOperationException("engine failed"));
            var service = new LockoutStatisticsService(context, holder, new TestSettings { UsageStatistics = true },
                new StatisticsSettingsStore(context, environment), new ComputerHandlerSelector(holder));

            await holder.ExamineCommand.ExecuteAsync();
            await Storing(service);

            Assert.Empty(context.Investigations);
            Assert.Empty(context.Computers);
        }

        // The store runs on after Completed (the handler is async void); Dispose would cancel it.
        private static Task Storing(LockoutStatisticsService service) =>
            (Task)typeof(LockoutStatisticsService).GetField("investigationTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(service) ?? Task.CompletedTask;

        private static LockoutExaminingResult ExaminedResult()
        {
            var result = new LockoutExaminingResult();
            result.AddReason(new OriginReason("Active Directory", new Computer("WS01"), new[] { new PotentialProblem("Saved password", ProblemSeverity.High) }, ProblemSeverity.High));
            return result;
        }

        // The examining state of the desktop program: its examine command runs the given engine
        // call, in a domain whose controller is dc1.
        private sealed class TestStateHolder : IStateHolder, IDomain, IForest
        {
            public static readonly User Alice = new User("corp.local", "alice", null, new SecurityIdentifier("S-1-5-21-1-2-3-1104"));
            public static readonly Guid ForestId = new Guid("6a1f0c3e-2b7d-4d59-9a4e-1f0b8c7d2e11");

            public TestStateHolder(Func<LockoutExaminingResult> examine)
            {
                ExamineCommand = new AsyncCancellableRelayCommand<LockoutExaminingResult>(token => Task.Run(examine), null);
            }

            public string Title => null;
            public ExaminingState State { get; set; }
            public IDomain Domain { get => this; set { } }
            public User User { get => Alice; set { } }
            public AsyncCancellableRelayCommand<LockoutExaminingResult> ExamineCommand { get; }
            public bool CloseRequired => false;
            public System.Windows.Input.ICommand BackCommand => null;
            public RaisableCommand ClosingCommand => null;

            public ActiveDirectoryContext Context => throw new NotSupportedException();
            public IForest Forest => this;
            public IEnumerable<Computer> GetDomainControllers() => new[] { new Computer("dc1") };
            public Computer GetLockoutOriginatingServer(User user) => throw new NotSupportedException();
            public Credentials Credentials => throw new NotSupportedException();
            public Guid GetId() => ForestId;
            public IEnumerable<Computer> GetExchangeServers() => new Computer[0];
            public IEnumerable<Computer> GetDomainControllers(string domainName) => throw new NotSupportedException();
        }
    }
}
