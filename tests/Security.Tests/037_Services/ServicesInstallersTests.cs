using System;
using System.IO;
using System.Linq;
using Castle.MicroKernel.Registration;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Examiners.Servicing;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.Network;
using Security.Tests.AleInfrastructure;
using Xunit;

namespace Security.Tests.AleServices
{
    [Collection("ALE logging")]
    public class ServicesInstallersTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-services-" + Guid.NewGuid().ToString("N"));

        private readonly AttachedAppenders appenders = new AttachedAppenders();

        public void Dispose()
        {
            appenders.Dispose();
            Directory.Delete(dir, true);
        }

        private sealed class Progress : IProgressIndicator
        {
            public bool IsIndeterminate { get; set; }
            public double ProgressValue => 0;
            public void AddProgress(double addition) { }
            public void Complete() { }
            public void Clear() { }
        }

        [Fact]
        public void TheBootstrapperWiresTheEngineAndFindsEveryExaminerPlugIn()
        {
            // The program folder as installed: the engine in Libraries, the plug-ins in Examiners.
            var directory = new TempApplicationDirectory(dir);
            Directory.CreateDirectory(directory.LibrariesFolder);
            Directory.CreateDirectory(directory.ExaminersFolder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.ALE.*.dll"))
            {
                var folder = Path.GetFileName(file).StartsWith("Ellavan.ALE.Examiners") ? directory.ExaminersFolder : directory.LibrariesFolder;
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            using (var bootstrapper = new Bootstrapper(directory))
            {
                var container = bootstrapper.Container;
                container.Register(Component.For<ISettings>().Instance(new TestSettings()), Component.For<IProgressIndicator>().Instance(new Progress()));
                bootstrapper.Bootstrap();

                var examiners = container.ResolveAll<IExaminer>().Select(e => e.GetType().Name).OrderBy(n => n);
                Assert.Equal(new[] { "DeviceLogFilter", "FailedLogonExaminer", "ServiceExaminer", "SuspiciousLogonExaminer", "TerminalSessionExaminer", "UserAgentLogFilter" }, examiners);

                var context = TestDomain.NewContext();
                var creator = container.Resolve<IAccountLockoutExaminerCreator>();
                var lockoutExaminer = creator.CreateExaminer(context);
                Assert.Equal("AccountLockoutExaminer", lockoutExaminer.GetType().Name);
                creator.Release(lockoutExaminer);
                // The domain factory builds a Domain for the name and credentials passed; here it
                // stops where the Domain opens the directory (Mono has no DirectoryContext).
                var domains = container.Resolve<IDomainProvider>();
                var credentials = new Credentials(new User("corp.local", "admin", null, User.NobodySid), "secret");
                var domainError = Record.Exception(() => domains.GetDomain("corp.local", credentials)).GetBaseException();
                Assert.IsType<NotImplementedException>(domainError);
                Assert.Contains("Domain.CreateForest (System.String domainName, Ellavan.ALE.DomainModel.Security.Credentials credentials)", domainError.StackTrace);

                // A computer's services are read through the engine's computer manager and the
                // plug-in's reader; here the path stops at the Service Control Manager (advapi32).
                var managers = container.Resolve<IComputerManagerCreator>();
                var manager = managers.Create(context, new Computer("ws1"));
                Assert.Equal("ComputerManager", manager.GetType().Name);
                using (var query = manager.QueryItems<Service>())
                {
                    var error = Record.Exception(() => query.Execute());
                    Assert.Contains("advapi32", error.ToString());
                }
                managers.Release(manager);
            }
        }
    }
}
