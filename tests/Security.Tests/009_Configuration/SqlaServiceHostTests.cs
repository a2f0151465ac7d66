using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.Interop.PublicTypes;
using Ellavan.SQLA.Helper.CS.Configuration;
using Security.Tests.AuditCore;
using Xunit;
using Helpers = Ellavan.SQLA.Helper.CS.Helpers;

namespace Security.Tests.SqlaServiceHost
{
    [Collection("AuditCore store")]
    public class SqlaServiceHostTests : StoreFolderTest
    {
        sealed class FixedCalculator : IStatusCalculator
        {
            public StatusState State;
            public StatusState CalculateCurrentStatus() => State;
        }

        static string StateFile(string folder, Guid id) =>
            Path.Combine(folder, "common" + id, "state" + id + ".xml");

        [Fact]
        public void ServiceUnderMonoServiceLogsItsStartAndStopAndWritesTheContainersState()
        {
            var id = Guid.NewGuid();
            using (IACNode mos = ACNodeFactory.CreateNode("monitoringobjects"))
            {
                IACNode mo = mos.AddChild(id.ToString());
                mo.SetAttribute("Name", "Finance SQL");
                mo.AddChild("scope").AddChild("item1", "sqlserver").SetAttribute("Name", "SQL01");
                ConfigServerFactory.GetInstance().Store(mos, EnumStoreMode.esmUpdate);
            }
            using (IACNode state = ACNodeFactory.CreateNode(StateManagerDefinitions.ROOT_STATE_NODE_NAME))
            {
                IACNode agent = state.AddChild(id.ToString()).AddChild("Daily");
                agent.SetAttribute(StateManagerDefinitions.ATTR_CUSTOM_STATE, StateManagerDefinitions.STATUS_OK);
                agent.AddChild(StateManagerDefinitions.NODE_TARGETS).AddChild("SQL01")
                    .SetAttribute(StateManagerDefinitions.ATTR_CUSTOM_STATE, StateManagerDefinitions.STATUS_ERROR);
                ConfigServerFactory.GetInstance().Store(state, EnumStoreMode.esmUpdate);
            }
            string data = Path.Combine(Dir, "data"), events = Path.Combine(Dir, "eventlog"), lockFile = Path.Combine(Dir, "lock");
            var start = new ProcessStartInfo("mono-service",
                $"-l:\"{lockFile}\" -d:\"{Dir}\" -m:SqlaHostTest \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlaServiceHost.exe")}\"")
            { UseShellExecute = false };
            start.EnvironmentVariables["ALLUSERSPROFILE"] = data;
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + events;
            using (var process = Process.Start(start))
                Assert.True(process.WaitForExit(30000));
            string stateFile = StateFile(Path.Combine(data, "Ellavan Auditor", "Data360Dsp", "ShortTerm"), id);
            for (int i = 0; i < 300 && !File.Exists(stateFile); i++)
                Thread.Sleep(100);
            Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            for (int i = 0; i < 100 && File.Exists(lockFile); i++)
                Thread.Sleep(100);

            var target = XDocument.Load(stateFile).Descendants("TargetState").Single();
            Assert.Equal("SQL01", target.Element("Name").Value);
            Assert.NotEqual("None", target.Element("State").Value);
            string log = string.Join("\n", Directory.GetFiles(events, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("ServiceStarted", log);
            Assert.Contains("ServiceStopped", log);
        }

        [Fact]
        public void StatusMonitorWritesTheWorseLevelAndLeavesNormalTargetsOut()
        {
            var id = Guid.NewGuid();
            var container = new ContainerKey(id, "Finance SQL");
            var calculator = new FixedCalculator { State = new StatusState() };
            calculator.State.ContainersStatusesLevels[container] = StatusLevel.Information;
            calculator.State.ItemsStatusesLevels[new ItemKey(container, "SQL01")] = StatusLevel.Error;
            calculator.State.ItemsStatusesLevels[new ItemKey(container, "SQL02")] = StatusLevel.Warning;
            calculator.State.ItemsStatusesLevels[new ItemKey(container, "SQL03")] = StatusLevel.Information;
            string folder = Helpers.ConfigurationHelper.GetCommonPath(ShortTermArchive.GetShortTermArchiveSettings(), id.ToString());
            try
            {
                var monitor = new StatusMonitor(calculator);
                monitor.Start2();
                monitor.Stop();

                var storage = new Ellavan.SQLA.Common.StateProvider.CollectorStateStorage(folder, id.ToString());
                var task = storage.ReadStates().Single();
                Assert.Equal(Ellavan.SQLA.Common.StateProvider.State.Normal, task.State);
                var targets = task.Targets.ToDictionary(t => t.Name, t => t.State);
                Assert.Equal(2, targets.Count);
                Assert.Equal(Ellavan.SQLA.Common.StateProvider.State.Critical, targets["SQL01"]);
                Assert.Equal(Ellavan.SQLA.Common.StateProvider.State.Warning, targets["SQL02"]);
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        sealed class EventWriterSpy : Ellavan.Common.Sit.Status.EventViewer.ISitEventWriter
        {
            public readonly System.Collections.Generic.List<string> Events = new System.Collections.Generic.List<string>();

            public void WriteStatusChanged(string containerName, string itemName, StatusLevel level, string message) =>
                Events.Add(containerName + "/" + itemName + ":" + level);
        }

        [Fact]
        public void AChangedLevelIsReportedAfterTheDelayOrAtOnceWhenForced()
        {
            var writer = new EventWriterSpy();
            var manager = new Ellavan.SQLA.Sit.Manager.SqlaSitManagerService(new Ellavan.Common.Sit.Tracer.TracerStub(), null,
                FunctionCreationPolicy.Create<Ellavan.Common.Sit.Status.EventViewer.ISitEventWriter>(() => writer), type => true,
                false, TimeSpan.FromHours(1), new Ellavan.Common.Sit.Cancellation.SitCancellationTokenSource());
            var id = Guid.NewGuid();
            var container = new ContainerKey(id, "Finance SQL");
            var state = new StatusState();
            state.ContainersStatusesLevels[container] = StatusLevel.Information;
            state.ItemsStatusesLevels[new ItemKey(container, "SQL01")] = StatusLevel.Error;

            manager.Report(state, new Guid[0]);
            Assert.Empty(writer.Events);
            manager.Report(state, new[] { id });
            Assert.Equal(new[] { "Finance SQL/SQL01:Error" }, writer.Events);
            manager.Report(state, new[] { id });
            Assert.Single(writer.Events);
        }

        [Fact]
        public void SitServiceRefusesItsCalculatorBeforeStart()
        {
            var service = new SitService(new FunctionCreationPolicy<SitServiceProducts>(() => new SitServiceProducts()));
            Assert.Throws<InvalidOperationException>(() => service.GetStatusCalculator());
        }
    }
}
