using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Security.Tests.AleInfrastructure;
using Security.Tests.AleServices;
using Xunit;

namespace Security.Tests.AleDesktop
{
    // The desktop program's command-line run (IShellContext.Run, as Main calls it) over the program's
    // own installer, with the account manager, the domain and the examination engine given by the test.
    [Collection("ALE logging")]
    public class ApplicationRunnerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-gui-" + Guid.NewGuid().ToString("N"));
        private readonly AttachedAppenders appenders = new AttachedAppenders();
        private readonly TestEngine engine = new TestEngine();
        private readonly TestSettings settings = new TestSettings { UpdateVersion = "99.0" };

        public ApplicationRunnerTests() => Directory.CreateDirectory(dir);

        public void Dispose()
        {
            appenders.Dispose();
            Directory.Delete(dir, true);
        }

        private RunResult Run(int licenceDays, params string[] args)
        {
            using (var container = new WindsorContainer())
            {
                container.Kernel.Resolver.AddSubResolver(new CollectionResolver(container.Kernel, true));
                container.Register(
                    Component.For<IAccountState>().Instance(new TestLicence(licenceDays)),
                    Component.For<ISettings>().Instance(settings),
                    Component.For<IApplicationDirectory>().Instance(new TempApplicationDirectory(dir)),
                    Component.For<IUserManager>().Instance(new TestUserManager()),
                    Component.For<IDomainProvider, IAccountLockoutExaminerCreator>().Instance(engine),
                    Component.For<IEnvironment>().Instance(new TestEnvironment()));
                container.Install(new InfrastructureInstaller(), new UIInstallers());
                return container.Resolve<IShellContext>().Run(args);
            }
        }

        [Fact]
        public void ARunExaminesTheNamedUserAndWritesItsResultsFile()
        {
            Assert.Equal(RunResult.NoError, Run(1, @"/user:CORP\alice", "/days:3"));

            Assert.Equal(3, settings.ExaminingDaysRange);
            Assert.Equal("alice", engine.Examined.Single().Client.Name);
            var report = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, ApplicationDirectory.ResultsFolderName)).Single());
            Assert.Contains(@"corp.local\alice - Locked", report);
            Assert.Contains("ws01", report);
            Assert.Contains("Mapped drive", report);
            Assert.Contains("] Saved password", report);
        }

        [Fact]
        public void ALicenceWithNoDaysLeftStopsTheRunBeforeItsArguments()
        {
            Assert.Equal(RunResult.LicenseError, Run(0, @"/user:CORP\alice"));
            Assert.Empty(engine.Examined);
        }

        [Theory]
        [InlineData("alice")]            // not a switch: no user at all
        [InlineData("/user:alice")]      // no domain
        [InlineData(@"/user:CORP\bob")]  // no such account
        public void ArgumentsThatNameNoUserOfTheDomainAreAUserInputError(string arg)
        {
            Assert.Equal(RunResult.UserInputError, Run(1, arg));
            Assert.Empty(engine.Examined);
        }

        [Fact]
        public void AnExaminationThatFailsIsAnExaminingError()
        {
            engine.Fail = true;
            Assert.Equal(RunResult.ExaminingError, Run(1, @"/user:CORP\alice"));
        }

        [Fact]
        public void TheProgramGivesTheRunResultAsItsExitCode()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.ALE.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" stray") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = dir };
            using (var process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal((int)RunResult.UserInputError, process.ExitCode);
            }
        }

        private sealed class TestLicence : IAccountState
        {
            private readonly int days;
            public TestLicence(int days) { this.days = days; }
            public bool IsTrial() => true;
            public bool IsActivated() => true;
            public bool IsSuspended() => false;
            public int GetFailureCount() => days;
        }

        private sealed class TestEnvironment : IEnvironment
        {
            public DateTime NowDateTime => DateTime.Now;
            public Version AleVersion => new Version(1, 0);
            public string AccountName => throw new NotSupportedException();
            public string DomainName => throw new NotSupportedException();
            public string UserName => throw new NotSupportedException();
            public string MachineName => throw new NotSupportedException();
            public string HostName => throw new NotSupportedException();
            public IReadOnlyCollection<System.Net.IPAddress> AddressList => throw new NotSupportedException();
            public string OSVersion => throw new NotSupportedException();
            public string OSDrive => throw new NotSupportedException();
            public string ClrVersion => throw new NotSupportedException();
            public TimeZoneInfo TimeZone => TimeZoneInfo.Local;
        }

        private sealed class TestUserManager : IUserManager
        {
            public Credentials GetCurrentCredentials() => new Credentials(new User("corp.local", "admin", null, User.NobodySid) { IsCurrent = true }, string.Empty);

            public User GetDomainUser(ActiveDirectoryContext domain, UserName userName) =>
                userName.AccountName == @"CORP\alice" ? new User("corp.local", "alice", null, TestDomain.Alice.Sid) { IsLockedOut = true } : throw new AccountException(AccountError.AccountIsNotExist);

            public IDisposable Impersonate(Credentials userCredentials) => throw new NotSupportedException();
            public Credentials Authentificate(string userDomain, UserName userName, string password) => throw new NotSupportedException();
            public object GetUserEntry(User user, Credentials userCredentials, out IDisposable disposable) => throw new NotSupportedException();
        }

        // The domain provider and the engine: each examination finds one origin on ws01.
        private sealed class TestEngine : IDomainProvider, IAccountLockoutExaminerCreator, IAccountLockoutExaminer
        {
            public readonly List<ExaminingContext> Examined = new List<ExaminingContext>();
            public bool Fail;

            public IDomain GetDomain(string domainName, Credentials credentials) => new TestDomain();

            public IAccountLockoutExaminer CreateExaminer(ExaminingContext context)
            {
                Examined.Add(context);
                return this;
            }

            public LockoutExaminingResult InvestigateLockout()
            {
                if (Fail)
                    throw new InvalidOperationException("engine failed");
                var result = new LockoutExaminingResult();
                result.AddReason(new OriginReason("Mapped drive", new Computer("ws01"), new[] { new PotentialProblem("Saved password", ProblemSeverity.High) }, ProblemSeverity.High));
                return result;
            }

            public void Release(object objectForRelease)
            {
            }
        }
    }
}
