extern alias SCMLib;
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib::SCMLib.DatabaseManagement;
using SCMLib::SCMLib.EventLogManagement;
using SCMLib::SCMLib.Impl;
using SCMLib::SCMLib.ServerSessions;
using SCMLib::SCMLib.WMIObjects;
using Xunit;
using ServerSession = SCMLib::SCMLib.ServerSessions.Version4.ServerSession;

namespace Security.Tests.SCMLib
{
    public class TaskEventAnalysisTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "scm-tasks-" + Guid.NewGuid().ToString("N"));

        public TaskEventAnalysisTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        static string Record(int id, string task, string user, DateTime time) =>
            "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System>" +
            "<Provider Name=\"Microsoft-Windows-Security-Auditing\"/><EventID>" + id + "</EventID>" +
            "<TimeCreated SystemTime=\"" + time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"/></System><EventData>" +
            "<Data Name=\"SubjectUserName\">" + user + "</Data><Data Name=\"SubjectDomainName\">CORP</Data>" +
            "<Data Name=\"TaskName\">" + task + "</Data></EventData></Event>";

        [Fact]
        public void TaskChangesTakeWhoAndWhenFromThePeriodsSecurityLogRecords()
        {
            var created = new DateTime(2024, 3, 1, 10, 0, 0);
            // The period's records as the event trace session collector leaves them.
            var writer = new EtwXmlWriter(Path.Combine(dir, "ets"));
            foreach (string record in new[] { Record(4698, @"\Backup", "alice", created), Record(4699, @"\Cleanup", "bob", created),
                Record(4698, @"\Other", "carol", created) })
            {
                writer.Write(record);
                writer.Write(Environment.NewLine);
            }
            writer.Close();
            var session = new ServerSession();
            session.EventLogs.Add(new EventLogFile("ets", "srv1", "lorvera-wsa-ets", 1));
            session.EventLogs.Add(new EventLogFile("System~1", "srv1", "System", 0));

            // The task changes the snapshot comparison found.
            ScEvent Change(ChangeType type, string task)
            {
                var change = new ScEvent { ChangeType = type, ObjectType = "ScheduledTask", ObjectPath = @"ScheduledTask\" + task };
                change.Details.Add(new PropertyChange { Name = "Command", NewValue = task + ".exe" });
                return change;
            }
            ScEvent backup = Change(ChangeType.Create, "Backup"), cleanup = Change(ChangeType.Delete, "Cleanup"),
                other = Change(ChangeType.Delete, "Other");

            SnapshotAnalysis.AnalyseTaskEvents(dir, session, new List<ExtChange>
            {
                new ExtChange { Change = backup }, new ExtChange { Change = cleanup }, new ExtChange { Change = other }
            });

            SubjectData who = Assert.Single(backup.WhoData);
            Assert.Equal(@"CORP\alice", who.Who);
            Assert.Equal(created, who.When);
            Assert.Equal("Backup.exe", Assert.IsType<PropertyChange>(Assert.Single(backup.Details)).NewValue);
            Assert.Equal(@"CORP\bob", Assert.Single(cleanup.WhoData).Who);
            Assert.Empty(other.WhoData);   // a creation record says nothing of a deletion
        }
    }
}
