using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Registry;
using Ellavan.ALE.Infrastructure.API.Remoting;
using Ellavan.ALE.Infrastructure.API.Services;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Security.Tests.AleInfrastructure;
using Xunit;

namespace Security.Tests.AleServices
{
    // The services as the program gets them: from the container the installer fills.
    public class InfrastructureInstallerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ale-" + Guid.NewGuid().ToString("N"));
        private readonly TestSettings settings = new TestSettings();
        private readonly WindsorContainer container = new WindsorContainer();

        public InfrastructureInstallerTests()
        {
            Directory.CreateDirectory(dir);
            container.Register(Component.For<ISettings>().Instance(settings));
            container.Install(new InfrastructureInstaller());
        }

        public void Dispose()
        {
            container.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SerializerRoundTripsATransferObjectAndWrapsBadXml()
        {
            var serializer = container.Resolve<ISerializer>();
            var sent = new ComponentsTransferObject<string> { Components = new[] { "a", "b" }, Error = "none" };

            var received = serializer.Deserialize<ComponentsTransferObject<string>>(serializer.Serialize(sent));

            Assert.Equal(new[] { "a", "b" }, received.Components);
            Assert.Equal("none", received.Error);
            Assert.Throws<ServiceException>(() => serializer.Deserialize<ComponentsTransferObject<string>>("<not-closed>"));
        }

        [Fact]
        public void FileManagerCopiesMovesWritesReadsAndDeletes()
        {
            var files = container.Resolve<IFileManager>();
            var source = Path.Combine(dir, "src");
            files.CreateDirectory(Path.Combine(source, "sub"));
            files.WriteFileLines(Path.Combine(source, "sub", "a.txt"), new[] { "one", "two" });

            var copy = Path.Combine(dir, "copy");
            files.Copy(source, copy);
            var moved = Path.Combine(dir, "moved.txt");
            files.Move(Path.Combine(copy, "sub", "a.txt"), moved);

            Assert.Equal(new[] { "one", "two" }, files.ReadFileLines(moved).ToArray());
            Assert.True(files.IsFileExists(Path.Combine(source, "sub", "a.txt")));
            Assert.Empty(files.GetFiles(Path.Combine(copy, "sub")));

            files.Delete(source);
            files.Delete(Path.Combine(dir, "never-there"));
            Assert.False(files.IsDirectoryExists(source));
        }

        [Fact]
        public void FileManagerReportsAMissingSourceWithItsPath()
        {
            var files = container.Resolve<IFileManager>();
            var missing = Path.Combine(dir, "missing.txt");

            var error = Assert.Throws<ServiceException>(() => files.Move(missing, Path.Combine(dir, "x.txt")));

            Assert.Contains(missing, error.Message);
        }

        [Fact]
        public void RegistryCreatesAKeyAndKeepsItsValues()
        {
            var registry = container.Resolve<IRegistry>();
            var name = "AleTests" + Guid.NewGuid().ToString("N");
            var sep = Path.DirectorySeparatorChar;
            var path = "HKEY_CURRENT_USER" + sep + "Software" + sep + name + sep + "Settings";
            try
            {
                var key = registry.CreateKey(path);
                key.SetValue("Days", 7);

                Assert.True(registry.IsKeyExists(path));
                Assert.Equal(7, registry.GetKey(path, true).GetValue<int>("Days"));
                Assert.Throws<ArgumentException>(() => registry.CreateKey(path));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + name, false);
            }
        }

        [Fact]
        public void WorkItemsRunInParallelOrInSequenceAndKeepTheirOrder()
        {
            var executor = container.Resolve<IWorkItemsExecutor>();
            var items = Enumerable.Range(1, 4).Select(i => (Func<int>)(() => { Thread.Sleep(10 * (5 - i)); return i * i; })).ToList();

            settings.FastExamine = true;
            Assert.Equal(new[] { 1, 4, 9, 16 }, executor.ExecuteWorkItems(items, CancellationToken.None));

            settings.FastExamine = false;
            var threads = new List<int>();
            var sequential = Enumerable.Range(1, 3).Select(i => (Func<int>)(() => { lock (threads) threads.Add(Thread.CurrentThread.ManagedThreadId); return i; }));
            Assert.Equal(new[] { 1, 2, 3 }, executor.ExecuteWorkItems(sequential, CancellationToken.None));
            Assert.Single(threads.Distinct());
        }

        [Fact]
        public void OneFailureIsUnwrappedAndMixedFailuresStayAggregated()
        {
            var executor = container.Resolve<IWorkItemsExecutor>();
            settings.FastExamine = true;
            Func<int> ok = () => 1;
            Func<int> failA = () => throw new ServiceException("host A is down");
            Func<int> failB = () => throw new ServiceException("host B is down");

            var single = Assert.Throws<ServiceException>(() => executor.ExecuteWorkItems(new[] { ok, failA }, CancellationToken.None));
            Assert.Equal("host A is down", single.Message);
            Assert.Throws<AggregateException>(() => executor.ExecuteWorkItems(new[] { failA, failB }, CancellationToken.None));
        }
    }

    [Collection("ALE logging")]
    public class LogAppenderTests
    {
        [Fact]
        public void TheAppenderWritesOnlyLevelsUpToTheConfiguredVerbosity()
        {
            using (var container = new WindsorContainer())
            {
                container.Register(Component.For<ISettings>().Instance(new TestSettings { LogVerbosity = VerbosityLevel.Warning }));
                container.Install(new InfrastructureInstaller());
                var appender = container.Resolve<ILogAppender>();
                var memory = new MemoryAppender();
                BasicConfigurator.Configure(memory);
                var tag = Guid.NewGuid().ToString("N");

                appender.Debug("debug " + tag);
                appender.Info("info " + tag);
                appender.Warning("warning " + tag);
                appender.Error("error " + tag);

                var messages = memory.GetEvents().Select(e => e.RenderedMessage).Where(m => m.EndsWith(tag)).ToList();
                Assert.Equal(new[] { "warning " + tag, "error " + tag }, messages);
            }
        }
    }
}
