using System;
using System.IO;
using System.Linq;
using Castle.MicroKernel.Registration;
using Ellavan.ALE;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API.Network;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Security.Tests.AleInfrastructure
{
    // Logger, the log4net appender and its configuration are process-wide.
    [CollectionDefinition("ALE logging")]
    public class AleLoggingCollection { }

    [Collection("ALE logging")]
    public class BootstrapperTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-" + Guid.NewGuid().ToString("N"));

        public BootstrapperTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private static void CopyAssemblyOf<T>(string folder)
        {
            Directory.CreateDirectory(folder);
            var location = typeof(T).Assembly.Location;
            File.Copy(location, Path.Combine(folder, Path.GetFileName(location)));
        }

        [Fact]
        public void BootstrapInstallsTheInstallersOfTheThreeFoldersAndAttachesTheLogAppenders()
        {
            var directory = new TempApplicationDirectory(dir);
            CopyAssemblyOf<Bootstrapper>(directory.ApplicationFolder);
            CopyAssemblyOf<Ellavan.ALE.Infrastructure.InfrastructureInstaller>(directory.LibrariesFolder);
            CopyAssemblyOf<IComputerManagerCreator>(directory.ExaminersFolder);

            using (var bootstrapper = new Bootstrapper(directory))
            {
                bootstrapper.Container.Register(Component.For<ISettings>().Instance(new TestSettings { LogVerbosity = VerbosityLevel.Info }));
                bootstrapper.Bootstrap();
                var memory = new MemoryAppender();
                BasicConfigurator.Configure(memory);

                var container = bootstrapper.Container;
                Assert.NotNull(container.Resolve<IComponentReaderFactory>());
                Assert.NotNull(container.Resolve<ISerializer>());
                Assert.NotNull(container.Resolve<IWorkItemsExecutor>());
                Assert.NotNull(container.Resolve<IComputerManagerCreator>());
                Assert.Same(directory, container.Resolve<IApplicationDirectory>());

                Logger.Info("bootstrap-info-{0}", dir);
                Logger.Debug("bootstrap-debug-" + dir);
                var messages = memory.GetEvents().Select(e => e.RenderedMessage).ToList();
                Assert.Contains("bootstrap-info-" + dir, messages);
                Assert.DoesNotContain("bootstrap-debug-" + dir, messages);
            }
        }

        [Fact]
        public void AFolderThatCannotBeWrittenIsRefused()
        {
            var directory = new TempApplicationDirectory(Path.Combine(dir, "missing"));

            Assert.Throws<AleException>(() => new Bootstrapper(directory));
        }

        [Fact]
        public void ErrorReporterAppendsEachExceptionToTheLogFile()
        {
            var logs = Path.Combine(dir, "Logs");

            Assert.True(ErrorReporter.Report(new InvalidOperationException("first failure"), logs));
            Assert.True(ErrorReporter.Report(new InvalidOperationException("second failure"), logs));

            var text = File.ReadAllText(Path.Combine(logs, Constants.LogFileName));
            Assert.Contains("first failure", text);
            Assert.Contains("second failure", text);
        }
    }
}
