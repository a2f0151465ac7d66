using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.PEA.Library;
using sessioninterfaces;
using Xunit;

namespace Security.Tests.PEA
{
    public class ReportCreatorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pea-report-" + Guid.NewGuid().ToString("N"));

        public ReportCreatorTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void WithoutItsEngineTheRunnerReportsRunningThenFailed()
        {
            string report = Path.Combine(dir, "report.html");
            File.WriteAllText(report, "old report");
            var creator = new ReportCreator();
            IChangeReporterSessionReportRunner runner = creator;
            var statuses = new List<SessionReportRunnerStatus>();
            creator.OnChangeStatus += statuses.Add;

            runner.Initialize(null, null, report, DateTime.Today.AddDays(-1), DateTime.Today, "-all");
            runner.Run();

            Assert.Equal(new[] { SessionReportRunnerStatus.rsRunning, SessionReportRunnerStatus.rsFailed }, statuses.ToArray());
            Assert.Equal(SessionReportRunnerStatus.rsFailed, runner.Status);
            // The engine-missing message is a hidden string, run as its id.
            Assert.Equal("Failed to run PEA engine: 1030579496", runner.errorText);
            Assert.False(File.Exists(report));

            runner.Stop();
            Assert.Equal(SessionReportRunnerStatus.rsStopped, statuses[2]);
        }
    }
}
