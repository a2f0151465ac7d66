using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.Common.Compression;
using IEventLogWriter = Ellavan.Spa.Common.IEventLogWriter;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using VCenterStub;
using Xunit;

namespace Security.Tests.VmaCommon
{
    public class EventCollectionTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "vma-" + Guid.NewGuid().ToString("N"));
        readonly List<string[]> written = new List<string[]>();

        public EventCollectionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        sealed class EventLog : IEventLogWriter
        {
            public readonly List<string[]> Entries = new List<string[]>();

            public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
            {
                Entries.Add(parameters);
            }

            public void Dispose()
            {
            }
        }

        VCenterServer StartVCenter(int events)
        {
            var sb = new StringBuilder("<vcenter><user name='admin' password='secret'/><events>");
            for (int k = 1; k <= events; k++)
            {
                sb.AppendFormat("<event type='{0}' key='{1}' createdTime='2026-03-01T10:{2:00}:00Z' userName='{3}' {4}/>",
                    k == 3 ? "EventEx" : "Event", k, k, k == 2 ? "" : "VSPHERE\\admin", k == 3 ? "eventTypeId='com.vmware.VimLicenseEvent'" : "");
            }
            sb.Append("</events></vcenter>");
            string file = Path.Combine(dir, "vcenter.xml");
            File.WriteAllText(file, sb.ToString());
            return new VCenterServer(file);
        }

        string[] ReadEventsFile(string file)
        {
            using (var zip = new ZipArchiveStream(file, CompressionMode.Decompress, true))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                zip.GetNextEntry();
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void CollectsEventsPageByPageFromVCenter()
        {
            using (VCenterServer vcenter = StartVCenter(5))
            using (var connection = new ConnectionHelper(new[] { "--url", vcenter.Url, "--username", "admin", "--password", "secret" }))
            {
                connection.Connect(10000);
                var statistics = new CrvmUsageStatistics("mo", "item", false);
                var snapshot = new VI3Snapshot(statistics, new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc));
                string snapshotFile = Path.Combine(dir, "2026-03-02-00-00-00.crvm");

                VI3EventsCollector.CollectEvents(snapshotFile, connection.Connection.Service, connection.Connection.ServiceContent,
                    snapshot, new EventLogWriter(new EventLog()), false, "127.0.0.1", null, CancellationToken.None);
                connection.Disconnect();

                string eventsFile = Directory.GetFiles(dir, "*.evt").Single();
                // The name ends with the last event's ticks and key.
                Assert.EndsWith("." + new DateTime(2026, 3, 1, 10, 5, 0, DateTimeKind.Utc).Ticks + ".5.evt", eventsFile);
                string[] lines = ReadEventsFile(eventsFile);
                // Event 2 has no user; the licence EventEx stays. The latest page brings the events and
                // the backward read after the reset goes on before it, so each is written once.
                Assert.Equal(new[] { "[Event;", "[EventEx;", "[Event;", "[Event;" },
                    lines.Select(l => l.Substring(0, l.IndexOf(';') + 1)));
                Assert.Contains("userName=VSPHERE\\admin", lines[0]);
                Assert.Equal(new[] { "RetrieveServiceContent", "Login", "CreateCollectorForEvents", "SetCollectorPageSize", "RetrieveProperties",
                    "ResetCollector", "ReadPreviousEvents", "DestroyCollector", "Logout" }, vcenter.Calls);
            }
        }
    }
}
