using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Network.Configurations;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Network;
using Ellavan.ALE.Services.API.Queries;
using Ellavan.ALE.Services.API.Queries.Common;
using Ellavan.ALE.Services.API.Remoting;

namespace Security.Tests.AleServices
{
    // A domain "corp.local" (CORP) whose forest knows computers by name, address and IIS record.
    internal sealed class TestDomain : IDomain, IForest, IComputerProvider
    {
        public static readonly User Alice = new User("corp.local", "alice", "alice@corp.local", new SecurityIdentifier("S-1-5-21-1-2-3-1104"));

        private readonly List<Computer> computers = new List<Computer>();

        public ActiveDirectoryContext Context { get; } =
            new ActiveDirectoryContext("corp.local", "CORP", new Credentials(new User("corp.local", "admin", null, User.NobodySid) { IsCurrent = true }, string.Empty));

        public IForest Forest => this;
        public Credentials Credentials => Context.AdminCredentials;

        public static ExaminingContext NewContext() => new ExaminingContext(new TestDomain(), Alice, CancellationToken.None);

        public Computer GetComputerByName(string name) => Find(c => c.HostName == name, () => new Computer(name));
        public Computer GetComputerByIP(IPAddress address) => Find(c => c.Addresses.Contains(address), () => new Computer(address));
        public Computer GetComputerByIISLogRecord(IISLogRecord record) =>
            Find(c => c.Addresses.Contains(record.Address), () => new Computer(new CommonConfiguration(record.UriQuery.DeviceId, new[] { record.Address })));
        public Computer GetComputerByConfiguration(IConfiguration configuration) => throw new NotSupportedException();
        public IEnumerable<Computer> GetDomainControllers() => throw new NotSupportedException();
        public IEnumerable<Computer> GetDomainControllers(string domainName) => throw new NotSupportedException();
        public IEnumerable<Computer> GetExchangeServers() => throw new NotSupportedException();
        public Computer GetLockoutOriginatingServer(User user) => throw new NotSupportedException();
        public Guid GetId() => Guid.Empty;

        private Computer Find(Func<Computer, bool> match, Func<Computer> create)
        {
            var computer = computers.FirstOrDefault(match);
            if (computer == null)
                computers.Add(computer = create());
            return computer;
        }
    }

    internal sealed class ListReader<T> : IItemsReader<T>
    {
        private readonly IEnumerable<T> items;
        public ListReader(IEnumerable<T> items) { this.items = items; }
        public IEnumerable<T> GetAllItems() => items;
    }

    // A computer whose items are lists the test gives, queried through the engine's own ItemsQuery.
    internal sealed class TestComputerManager : IComputerManager
    {
        private readonly Dictionary<Type, object> items = new Dictionary<Type, object>();

        public TestComputerManager With<T>(params T[] list) { items[typeof(T)] = list; return this; }

        public IAuditPolicy AuditPolicy { get; set; } = new AuditPolicy { Logon = AuditEventOption.Success | AuditEventOption.Failure };
        public TimeZoneInfo TimeZone => TimeZoneInfo.Utc;
        public string OSDrive { get; set; } = @"C:\";
        public int UserSessionId => throw new NotSupportedException();
        public IComponentProvider ComponentProvider => throw new NotSupportedException();

        public int Queries { get; private set; }

        public IQuery<T> QueryItems<T>()
        {
            Queries++;
            return new ItemsQuery<T>(new ListReader<T>(items.TryGetValue(typeof(T), out var list) ? (T[])list : new T[0]));
        }
    }

    internal sealed class TestComputerContext : IExaminingComputerContext
    {
        public Computer TargetComputer { get; set; }
        public IReadOnlyList<AccountEvent> ServerEvents { get; set; } = new AccountEvent[0];
        public IReadOnlyList<FailedLogonEvent> FailedLogons { get; set; } = new FailedLogonEvent[0];
        public ExaminingContext ExaminingContext { get; set; } = TestDomain.NewContext();
        public IComputerManager Manager { get; set; } = new TestComputerManager();
    }

    internal static class AleEvents
    {
        public static EventLogItem Item(int id, int minute) =>
            new EventLogItem { Id = id, TimeCreated = new DateTime(2026, 12, 1, 10, minute, 0, DateTimeKind.Utc), AdditionalProperties = new string[0] };

        public static FailedLogonEvent FailedLogon(Computer source, string processPath, LogonType logonType,
            CommonErrorCode status = CommonErrorCode.UserPasswordIsWrong, int minute = 0) =>
            new FailedLogonEvent(source, Item(FailedLogonEvent.EventId, minute), "CORP", processPath, status, status, logonType);

        public static LockoutEvent Lockout(Computer source) => new LockoutEvent(source, TestDomain.Alice.Sid.Value, Item(LockoutEvent.EventId, 5));

        // The examiners a plug-in's own installer registers, resolved as the engine resolves them.
        public static IExaminer[] ExaminersOf(IWindsorInstaller installer, Action<IWindsorContainer> register = null)
        {
            var container = new WindsorContainer();
            register?.Invoke(container);
            container.Install(installer);
            return container.ResolveAll<IExaminer>();
        }
    }

    // Bootstrapping attaches the container's log appenders to the process-wide Logger for good; a
    // test that bootstraps detaches them again, so later tests see the Logger as it was.
    internal sealed class AttachedAppenders : IDisposable
    {
        private static readonly FieldInfo Appenders = typeof(Logger).GetField("loggerAppenders", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly List<ILogAppender> before = Current();

        private static List<ILogAppender> Current() => new List<ILogAppender>((IEnumerable<ILogAppender>)Appenders.GetValue(null));

        public void Dispose()
        {
            foreach (var appender in Current().Except(before))
                Logger.RemoveAppender(appender);
        }
    }
}
