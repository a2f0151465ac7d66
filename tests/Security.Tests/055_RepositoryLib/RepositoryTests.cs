using System;
using System.IO;
using RepositoryLib;
using Xunit;

namespace Security.Tests.RepositoryLib
{
    public class RepositoryTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime End = new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Utc);

        // The archive keeps the files in \computer\log\ folders; AdevtFile reads the file name alone,
        // in the flat form computer-log-range (the program runs with MONO_IOMAP=all, as on Windows).
        [Fact]
        public void ArchiveFileNameParsesIntoItsFieldsAndIsMadeBackFromThem()
        {
            string name = AdevtFile.CreateFileName("PC1", "Security", 100, Start, 250, End);
            string range = "100-" + Repository.TimeToDWORD(Start) + "-250-" + Repository.TimeToDWORD(End);
            Assert.Equal("\\PC1\\Security\\" + range + AdevtFile.AUDIT_FILE_EXT, name);

            var file = new AdevtFile("PC1-Security-" + range + AdevtFile.AUDIT_FILE_EXT);
            Assert.Equal("PC1", file.ComputerName);
            Assert.Equal("Security", file.EventLogName);
            Assert.Equal(100u, file.StartRecordNumber);
            Assert.Equal(250u, file.EndRecordNumber);
            Assert.Equal(Start, file.StartDateTime);
            Assert.Equal(End, file.EndDateTime);
            Assert.Equal(name, file.ToString());
        }

        [Fact]
        public void OutputFolderOfTheLogIsCollapsedForParsingAndRestored()
        {
            var file = new AdevtFile("PC1-ADEVT\\OUT\\Security-1-" + Repository.TimeToDWORD(Start) + "-2-" + Repository.TimeToDWORD(End) + AdevtFile.AUDIT_FILE_EXT);
            Assert.Equal("PC1", file.ComputerName);
            Assert.Equal("ADEVT\\OUT\\Security", file.EventLogName);
        }

        [Fact]
        public void FlatNameAsSafeRepositoryRebuildsItGivesServerLogAndRange()
        {
            string computer, log;
            uint startRn, endRn;
            DateTime startDt, endDt;
            Repository.ParseEventFileName("111111111-Directory-Service-7-" + Repository.TimeToDWORD(Start) + "-9-" + Repository.TimeToDWORD(End) + ".adevt",
                out computer, out log, out startRn, out startDt, out endRn, out endDt);
            Assert.Equal("111111111", computer);
            Assert.Equal("Directory-Service", log);
            Assert.Equal(7u, startRn);
            Assert.Equal(9u, endRn);
            Assert.Equal(End, endDt);
            Assert.Throws<FormatException>(() => Repository.GetComputerNameFromLogName("notes.txt"));
        }

        [Fact]
        public void ManageOldEventsRemovesFilesPastTheirRetention()
        {
            string server = Path.Combine(Path.GetTempPath(), "i16repo-" + Guid.NewGuid().ToString("N"), "PC1");
            string security = Path.Combine(server, "Security");
            string system = Path.Combine(server, "System");
            Directory.CreateDirectory(security);
            Directory.CreateDirectory(system);
            try
            {
                string old = Path.Combine(security, "1-" + Repository.TimeToDWORD(Start.AddDays(-40)) + "-5-" + Repository.TimeToDWORD(Start.AddDays(-39)) + AdevtFile.AUDIT_FILE_EXT);
                string recent = Path.Combine(security, "6-" + Repository.TimeToDWORD(Start) + "-9-" + Repository.TimeToDWORD(End) + AdevtFile.AUDIT_FILE_EXT);
                string oldOnly = Path.Combine(system, "1-" + Repository.TimeToDWORD(Start.AddDays(-40)) + "-2-" + Repository.TimeToDWORD(Start.AddDays(-40)) + AdevtFile.AUDIT_FILE_EXT);
                File.WriteAllText(old, "x");
                File.WriteAllText(recent, "x");
                File.WriteAllText(oldOnly, "x");

                var remaining = Repository.ManageOldEvents(server, Start.AddDays(-30), true);

                Assert.Equal(new[] { "Security" }, remaining.ToArray());
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
                Assert.False(Directory.Exists(system));
                Assert.Equal(new[] { "PC1" }, Repository.GetComputers(Path.GetDirectoryName(server)).ToArray());

                uint lowest, highest;
                Repository.GetLastStoredEvent(security, "PC1", "Security", out lowest, out highest, false,
                    new System.Collections.Generic.List<string> { "\\PC1\\Security\\" + Path.GetFileName(recent), "\\PC2\\Security\\1-1-99-1.evt" });
                Assert.Equal(6u, lowest);
                Assert.Equal(9u, highest);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(server), true);
            }
        }
    }
}
