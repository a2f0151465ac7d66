extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib::SCMLib.DataCollecting;
using SCMLib::SCMLib.DataCollectors.EventLog;
using SCMLib::SCMLib.DatabaseManagement;
using SCMLib::SCMLib.EventLogManagement;
using SCMLib::SCMLib.Impl;
using SCMLib::SCMLib.ServerSessions;
using SCMLib::SCMLib.Streams.Util;
using SCMLib::SCMLib.Streams.Util.Writers;
using SCMLib::SCMLib.TaskInfo.Version3;
using Xunit;
using ServerSession = SCMLib::SCMLib.ServerSessions.Version4.ServerSession;

namespace Security.Tests.SCMLib
{
    public class TaskEventAnalysisTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "scm-tasks-" + Guid.NewGuid().ToString("N"));

        public TaskEventAnalysisTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        static readonly SCMLib::SCMLib.TaskInfo.Version3.Configuration Plan = new SCMLib::SCMLib.TaskInfo.Version3.Configuration { Audit = ReportFlags.ScheduledTasks };

        class Sink : List<ScEvent>, IOutputConveyer<ScEvent>
        {
            void IOutputConveyer<ScEvent>.Write(ScEvent e) => Add(e);
            public void Flush() { }
        }

        // A session of the plan holding a snapshot of the server's scheduled tasks, written as the
        // snapshot writer writes the task collector's records: name, command, enabled.
        ServerSession Session(string file, params (string Name, string Command, bool Enabled)[] tasks)
        {
            using (var writer = new ZipWriter<string>(Path.Combine(dir, file), new StringBinaryProvider()))
            {
                writer.PutEntry(file);
                writer.Write("<snapshot>");
                foreach (var task in tasks)
                {
                    var record = new RecordBuilder("srv1", @"root\cimv2", ScheduledTaskCollector.ClassName);
                    record.SetKeyProperty(ScheduledTaskCollector.Name, task.Name);
                    record.AddProperty(ScheduledTaskCollector.Name, task.Name);
                    record.AddProperty(ScheduledTaskCollector.ApplicationName, task.Command);
                    record.AddProperty(ScheduledTaskCollector.Enabled, task.Enabled.ToString());
                    writer.Write(record.ToString());
                }
            }
            var session = new ServerSession { LastConfiguration = Plan };
            session.SystemSnapshots.Add(new SystemSnapshotFile(file, SnapshotFileType.Archive, tasks.Length));
            return session;
        }

        static string Record(int id, string task, string user, DateTime time) =>
            "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System>" +
            "<Provider Name=\"Microsoft-Windows-Security-Auditing\"/><EventID>" + id + "</EventID>" +
            "<TimeCreated SystemTime=\"" + time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"/></System><EventData>" +
            "<Data Name=\"SubjectUserName\">" + user + "</Data><Data Name=\"SubjectDomainName\">CORP</Data>" +
            "<Data Name=\"TaskName\">" + task + "</Data></EventData></Event>";

        [Fact]
        public void SnapshotTaskChangesTakeWhoAndWhenFromThePeriodsSecurityLogRecords()
        {
            var when = new DateTime(2024, 3, 1, 10, 0, 0);
            ServerSession previous = Session("1.zip", ("Cleanup", "cleanup.exe", true), ("Report", "report.exe", true));
            ServerSession current = Session("2.zip", ("Backup", "backup.exe", true), ("Report", "report.exe", false));
            // The period's Security log records as the event trace session collector leaves them.
            var log = new EtwXmlWriter(Path.Combine(dir, "ets"));
            foreach (string record in new[] { Record(4698, @"\Backup", "alice", when), Record(4699, @"\Cleanup", "bob", when),
                Record(4701, @"\Report", "carol", when), Record(4698, @"\Other", "dave", when) })
            {
                log.Write(record);
                log.Write(Environment.NewLine);
            }
            log.Close();
            current.EventLogs.Add(new EventLogFile("ets", "srv1", EcRunnerForEventTraceSession.LogName, 1));

            var events = new Sink();
            new SnapshotAnalysis("srv1", Plan, null, null, null, false)
                .AnalyseData(previous, current, dir, events, null, TimeSpan.FromMinutes(1), null, null);

            ScEvent Single(string path, string property)
            {
                ScEvent e = Assert.Single(events, x => x.ObjectPath == path && x.Details.OfType<PropertyChange>().Any(d => d.Name == property));
                Assert.Equal("ScheduledTask", e.ObjectType);
                return e;
            }
            ScEvent backup = Single(@"ScheduledTask\Backup", "ApplicationName"), cleanup = Single(@"ScheduledTask\Cleanup", "ApplicationName"),
                report = Single(@"ScheduledTask\Report", "Enabled");
            Assert.Equal(ChangeType.Create, backup.ChangeType);
            Assert.Equal("backup.exe", ((PropertyChange)backup.Details[0]).NewValue);
            SubjectData who = Assert.Single(backup.WhoData);
            Assert.Equal(@"CORP\alice", who.Who);
            Assert.Equal(when, who.When);
            Assert.Equal(ChangeType.Delete, cleanup.ChangeType);
            Assert.Equal("cleanup.exe", ((PropertyChange)cleanup.Details[0]).OldValue);
            Assert.Equal(@"CORP\bob", Assert.Single(cleanup.WhoData).Who);
            Assert.Equal(ChangeType.Modify, report.ChangeType);
            Assert.Equal(new[] { "True", "False" }, new[] { ((PropertyChange)report.Details[0]).OldValue, ((PropertyChange)report.Details[0]).NewValue });
            Assert.Equal(@"CORP\carol", Assert.Single(report.WhoData).Who);
            Assert.DoesNotContain(events, e => e.ObjectPath.Contains("Other"));
        }
    }
}
